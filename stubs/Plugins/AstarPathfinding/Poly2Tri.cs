// Stand-in for the A* Pathfinding Project's Poly2Tri and ClipperLib namespaces: src names them in `using`
// lines only, so each holds just its point type.
namespace Pathfinding.Poly2Tri
{
    public class TriangulationPoint
    {
        public double X, Y;
        public TriangulationPoint(double x, double y) { X = x; Y = y; }
    }
}

namespace Pathfinding.ClipperLib
{
    public struct IntPoint
    {
        public long X, Y;
        public IntPoint(long x, long y) { X = x; Y = y; }
    }
}
