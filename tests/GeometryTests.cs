using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using pelnovel;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace NortaRel.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Non-public static members, reached by reflection.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.Static | BindingFlags.NonPublic;

        private static ContourPlate NewPlate(params double[] xy)
        {
            var plate = new ContourPlate();
            plate.Profile.ProfileString = "PL20";
            for (int i = 0; i < xy.Length; i += 2)
                plate.AddContourPoint(new ContourPoint(new Point(xy[i], xy[i + 1], 0), new Chamfer()));
            plate.Insert();
            return plate;
        }

        private static string Text(IEnumerable<Point> points) => string.Join(" ", points.Select(p => p.ToString()));
        private static string Text(List<Polygon> polygons) => string.Join(" | ", polygons.Select(p => Text(p.Points.Cast<Point>())));
        private static List<Point> Points(params double[] xy) => Enumerable.Range(0, xy.Length / 2).Select(i => new Point(xy[2 * i], xy[2 * i + 1], 0)).ToList();

        private static Dictionary<string, double> Angles(Part part)
        {
            var cutAngles = new CutAngles();
            cutAngles.GetAllPartCutAngles(part);
            // Angles are rounded to 2 decimals so they compare exactly.
            return typeof(CutAngles).GetProperties().ToDictionary(p => p.Name, p => Math.Round((double)p.GetValue(cutAngles), 2));
        }

        [Fact]
        public void J15_CutAngles_SquareEndsAre90_SlantedEndGivesItsBevel()
        {
            Model.Reset();
            var beam = new Beam(new Point(0, 0, 0), new Point(3000, 0, 0));
            beam.Profile.ProfileString = "400*200";
            beam.Insert();
            Assert.All(Angles(beam), a => Assert.Equal(90, a.Value));

            // Plate 1000 x 200 whose end runs from (1000, 0) to (900, 200): the cut leans atan(200 / 100) = 63.43 degrees
            // against the part's X axis in the plate's own plane (local Y), square through the thickness (local Z).
            var angles = Angles(NewPlate(0, 0, 1000, 0, 900, 200, 0, 200));
            foreach (string side in new[] { "Top", "Bottom" })
                foreach (string n in new[] { "1", "2" })
                {
                    // atan(200 / 100) = 63.43 on the top side. The bottom side measures the same
                    // cut from the other side: 180 - 63.43 = 116.57.
                    Assert.Equal(side == "Top" ? 63.43 : 116.57, angles["Start" + side + "Bevel" + n]);
                    Assert.Equal(90, angles["Start" + side + "Saw" + n]);
                    Assert.Equal(90, angles["End" + side + "Bevel" + n]);
                    Assert.Equal(90, angles["End" + side + "Saw" + n]);
                }
        }

        [Fact]
        public void J16_GetShape_OutlinesOfBoxLPlateAndPolyBeam()
        {
            Model.Reset();
            var beam = new Beam(new Point(0, 0, 0), new Point(3000, 0, 0));
            beam.Profile.ProfileString = "400*200";
            beam.Insert();
            var polygons = new List<Polygon>();
            Assert.True(GetProjectedShape.GetShape(beam, ref polygons));
            // The 200 width spans Y ±100 when the beam is seen from above.
            Assert.Equal("(0, -100, 0) (0, 100, 0) (3000, 100, 0) (3000, -100, 0)", Text(polygons));

            var plate = NewPlate(0, 0, 2000, 0, 2000, 1000, 1000, 1000, 1000, 2000, 0, 2000);
            Assert.True(GetProjectedShape.GetShape(plate.Identifier, ref polygons));
            // The outline runs round the L the opposite way to the order its contour was entered
            // in.
            Assert.Equal("(0, 0, 0) (0, 2000, 0) (1000, 2000, 0) (1000, 1000, 0) (2000, 1000, 0) (2000, 0, 0)", Text(polygons));

            // A column seen along the Y of a system whose XY plane is the global XZ: its side, given back in global coordinates.
            var column = new Beam(new Point(0, 0, 0), new Point(0, 0, 3000));
            column.Profile.ProfileString = "400*200";
            column.Insert();
            var side = new CoordinateSystem(new Point(), new Vector(1, 0, 0), new Vector(0, 0, 1));
            Assert.True(GetProjectedShape.GetShape(column.Identifier, side, ref polygons));
            // The column's 400 side spans global X ±200, and its 3000 height shows as global Z.
            Assert.Equal("(-200, 0, 0) (-200, 0, 3000) (200, 0, 3000) (200, 0, 0)", Text(polygons));

            // A poly beam of no section has no outline: its centre line is given.
            var polyBeam = new PolyBeam();
            polyBeam.Profile.ProfileString = "0*0";
            foreach (Point p in Points(0, 0, 1000, 0, 1000, 1000)) polyBeam.Contour.AddContourPoint(new ContourPoint(p, new Chamfer()));
            polyBeam.Insert();
            Assert.True(GetProjectedShape.GetShape(polyBeam, ref polygons));
            Assert.Equal("(0, 0, 0) (1000, 0, 0) (1000, 1000, 0)", Text(polygons));

            var treatment = new SurfaceTreatment { Father = beam };
            treatment.Insert();
            // A surface treatment has no outline: GetShape reports false.
            Assert.False(GetProjectedShape.GetShape(treatment.Identifier, ref polygons));
        }

        [Fact]
        public void GetShape_UnbuildableOutlineIsReportedNotThrown()
        {
            // A segment drawn there and back: no segment leads on from its end (ShapeException inside).
            var there = new Polygon();
            there.Points.AddRange(Points(0, 0, 1000, 0));
            object[] args = { new List<Polygon> { there }, null };
            // The second argument is the output list, left null.
            Assert.False((bool)typeof(GetProjectedShape).GetMethod("processingProjectedShapePolygonList", Hidden).Invoke(null, args));
        }

        [Fact]
        public void RemoveDuplicateSegments_DropsReversedCopiesAndPointSegments()
        {
            // Segments are compared in XY. The second is the first reversed at another Z, and the
            // third shrinks to a point in XY; both are dropped.
            var remove = typeof(GetProjectedShape).GetNestedType("PolygonBuilder", BindingFlags.NonPublic).GetMethod("RemoveDuplicateSegments");
            var segments = new List<LineSegment>
            {
                new LineSegment(new Point(0, 0, 0), new Point(100, 0, 0)),
                new LineSegment(new Point(100, 0, 50), new Point(0, 0, 50)),
                new LineSegment(new Point(100, 0, 0), new Point(100, 0, 80)),
                new LineSegment(new Point(100, 0, 0), new Point(100, 100, 0)),
            };
            var left = (List<LineSegment>)remove.Invoke(null, new object[] { segments });
            Assert.Equal("(0, 0, 0) - (100, 0, 0)|(100, 0, 0) - (100, 100, 0)", string.Join("|", left));
        }

        [Theory]
        [InlineData(false, "(0, 0, 0) (0, 100, 0) (100, 100, 0) (100, 0, 0)")]
        [InlineData(true, "(0, 0, 0) (100, 0, 0) (100, 100, 0) (0, 100, 0)")]
        public void ConvexHull_KeepsCornersOnly_InTheAskedTurn(bool counterClockwise, string expected)
        {
            // Only the four corners stay. The centre (50, 50) and the edge midpoints (50, 0) and
            // (100, 50) go, and the hull starts at (0, 0).
            var points = Points(50, 50, 100, 100, 0, 100, 100, 0, 50, 0, 0, 0, 100, 50);
            Geo.ConvexHull(ref points, counterClockwise);
            Assert.Equal(expected, Text(points));
        }

        [Theory]
        [InlineData(0, 0, 100, 100, 0, 100, 100, 0, true, "(50, 50, 0)")]          // crossing
        [InlineData(0, 0, 100, 0, 100, 0, 100, 100, true, "(100, 0, 0)")]          // touching end to end
        [InlineData(0, 0, 100, 0, 100, 0, 100, 100, false, null)]                  // ... not counted without ends
        [InlineData(0, 0, 100, 0, 150, 0, 50, 0, true, "(50, 0, 0) (100, 0, 0)")] // overlap, along the first
        [InlineData(0, 0, 100, 0, 0, 10, 100, 10, true, null)]                    // parallel apart
        [InlineData(0, 0, 100, 0, 50, 10, 50, 100, true, null)]                   // would cross beyond an end
        public void IntersectLineSegmentToLineSegment2D_Cases(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, bool ends, string expected)
        {
            var points = new List<Point>();
            bool hit = Intersect.IntersectLineSegmentToLineSegment2D(new LineSegment(new Point(x1, y1), new Point(x2, y2)), new LineSegment(new Point(x3, y3), new Point(x4, y4)), ref points, ends);
            Assert.Equal(expected != null, hit);
            if (hit) Assert.Equal(expected, Text(points));
        }

        [Fact]
        public void CutLineByPolygon2D_GivesThePiecesInsideOrOutsideTheL()
        {
            var l = Points(0, 0, 200, 0, 200, 100, 100, 100, 100, 200, 0, 200);
            var line = new LineSegment(new Point(-50, 150, 7), new Point(250, 150, 7));
            // The line at Y = 150 is inside the L only for X from 0 to 100, and its Z of 7 is kept
            // on the pieces.
            Assert.Equal("(0, 150, 7) - (100, 150, 7)", string.Join("|", Geo.CutLineByPolygon2D(line, l, true, false)));
            Assert.Equal("(-50, 150, 7) - (0, 150, 7)|(100, 150, 7) - (250, 150, 7)", string.Join("|", Geo.CutLineByPolygon2D(line, l, false, false)));
            Assert.True(Geo.IsPointInsidePolygon2D(l, new Point(150, 50)));
            Assert.False(Geo.IsPointInsidePolygon2D(l, new Point(150, 150)));
            // A point on the edge counts as inside only when the third argument is true.
            Assert.False(Geo.IsPointInsidePolygon2D(l, new Point(100, 150)));
            Assert.True(Geo.IsPointInsidePolygon2D(l, new Point(100, 150), true));
        }

        [Theory]
        [InlineData(100, 100, 200, 200, PolygonOperation.ComparePolygonTypeEnum.POL_INSIDE)]
        [InlineData(300, 100, 500, 200, PolygonOperation.ComparePolygonTypeEnum.POL_OVERLAP)]
        [InlineData(-100, -100, 500, 500, PolygonOperation.ComparePolygonTypeEnum.POL_OVERLAP)]
        [InlineData(400, 0, 600, 400, PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE)]
        [InlineData(500, 100, 600, 200, PolygonOperation.ComparePolygonTypeEnum.POL_OUTSIDE)]
        public void CsCmpTwoPolygons_WhereTheSecondLiesInTheFirstsPlane(double x1, double z1, double x2, double z2, PolygonOperation.ComparePolygonTypeEnum expected)
        {
            // Both on a part's top face (the XZ plane at Y = 100), as the clamp contours are.
            List<Point> Rectangle(double ax, double az, double bx, double bz) =>
                new List<Point> { new Point(ax, 100, az), new Point(bx, 100, az), new Point(bx, 100, bz), new Point(ax, 100, bz) };
            // Touching along the shared edge X = 400 counts as outside. A second rectangle that
            // holds the whole first counts as an overlap.
            Assert.Equal(expected, new PolygonOperation().CsCmpTwoPolygons(Rectangle(0, 0, 400, 400), Rectangle(x1, z1, x2, z2)));
        }

        [Fact]
        public void RemoveUnnecessaryPolygonPoints_DropsRepeatedAndStraightPoints()
        {
            var polygon = new Polygon();
            // (50, 0) and (0, 50) lie on straight runs, and (100, 0) is repeated.
            polygon.Points.AddRange(Points(0, 0, 50, 0, 100, 0, 100, 0, 100, 100, 0, 100, 0, 50));
            PolygonOperation.RemoveUnnecessaryPolygonPoints(polygon);
            Assert.Equal("(0, 0, 0) (100, 0, 0) (100, 100, 0) (0, 100, 0)", Text(polygon.Points.Cast<Point>()));
            // False for this counterclockwise turn, true for the clockwise one below.
            Assert.False(PolygonOperation.GetPolygonOrientation(Points(0, 0, 100, 0, 100, 100)));
            Assert.True(PolygonOperation.GetPolygonOrientation(Points(0, 0, 100, 100, 100, 0)));
        }

        [Theory]
        [InlineData(1.0, 1.0009, true, false, false)]
        [InlineData(1.0, 1.002, false, true, false)]
        [InlineData(1.002, 1.0, false, false, true)]
        public void Compare_WithinTolerance(double a, double b, bool eq, bool lt, bool gt)
        {
            // A difference of 0.0009 counts as equal and 0.002 does not, so the tolerance lies
            // between them.
            Assert.Equal(eq, a.EQ(b));
            Assert.Equal(!eq, Compare.NE(a, b));
            Assert.Equal(lt, a.LT(b));
            Assert.Equal(gt, a.GT(b));
            Assert.Equal(!gt, a.LE(b));
            Assert.Equal(!lt, a.GE(b));
            Assert.Equal(eq, (a - b).ZR());
            Assert.Equal(!eq, (a - b).NZ());
        }
    }
}
