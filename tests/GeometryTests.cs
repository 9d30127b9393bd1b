using Geometry;
using Xunit;

public class GeometryTests
{
    static Polygon Square()
    {
        return new Polygon(new System.Collections.Generic.List<Vect2f> { new Vect2f(0, 0), new Vect2f(1, 0), new Vect2f(1, 1), new Vect2f(0, 1) });
    }

    [Fact]
    public void placeholder() { }
}
