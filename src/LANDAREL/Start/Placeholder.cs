namespace LANDAREL.UI { class P1 {} }
namespace LANDAREL.Core { class P2 {} }
namespace Meteor.Voxel { class P3 {} }
