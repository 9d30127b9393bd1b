// Stand-in for the Smooth.Foundations library: the credits files name its namespaces in `using` lines only.
namespace Smooth.Collections { internal static class Namespace { } }
namespace Smooth.Pools { internal static class Namespace { } }
namespace Smooth.Kind { internal static class Namespace { } }
