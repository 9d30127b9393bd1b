// Stand-in for the PicaVoxel library: Player.cs names its namespace in a `using` line only.
namespace PicaVoxel { internal static class Namespace { } }
