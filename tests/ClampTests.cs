using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NortaRel;
using pelnovel;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;
using Xunit;

// One model store and one work plane for the whole host: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NortaRel.Tests
{
    public class ClampTests
    {
        /// <summary>
        /// Public is included so that GetField, GetMethod and GetProperty find a member whatever
        /// its access.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>A new model holding one hollow-core slab, 6000 long, 1200 wide, 200 high, top face at Z = 100.</summary>
        internal static Beam NewSlab()
        {
            // Emptying the store means GetAllObjects later returns only the objects this test
            // created.
            Model.Reset();
            var slab = new Beam(new Point(0, 0, 0), new Point(6000, 0, 0));
            // A profile in "H*W" form on a beam along X from 0 to 6000 gives Y from -600 to 600
            // and Z from -100 to 100. AssertClamp relies on these bounds.
            slab.Profile.ProfileString = "200*1200";
            slab.Insert();
            return slab;
        }

        /// <summary>The user's picks and the dialog's values, the plug-in created and its input defined as the host does.</summary>
        internal static CSClampingtoolNetm118Plugin NewPlugin(Part slab, Point start, Point end, Dictionary<string, object> values, out List<PluginBase.InputDefinition> input)
        {
            // Leftover picks from a test that did not use them all would otherwise be dequeued
            // first. The part is queued before the point list because PickObject and PickPoints
            // each dequeue in turn. J1 checks that input[0] is the slab's identifier.
            Picker.UserPicks.Clear();
            Picker.UserPicks.Enqueue(slab);
            Picker.UserPicks.Enqueue(new ArrayList { start, end });
            // With null values, CreateData gives every StructuresField its empty value, so the
            // plug-in's own defaults apply.
            var plugin = new CSClampingtoolNetm118Plugin(PluginBase.CreateData<PluginData>(values));
            input = plugin.DefineInput();
            return plugin;
        }

        /// <summary>The plug-in's ClampSettings.</summary>
        private static object SettingsOf(CSClampingtoolNetm118Plugin plugin) => typeof(CSClampingtoolNetm118Plugin).GetField("settings", Private).GetValue(plugin);

        /// <summary>Runs what lies behind the licence check: ReadInputs, then CreateClampingTool.</summary>
        internal static List<SurfaceTreatment> CreateClamps(Part slab, Point start, Point end, Dictionary<string, object> values)
        {
            CSClampingtoolNetm118Plugin plugin = NewPlugin(slab, start, end, values, out var input);
            object settings = SettingsOf(plugin);
            // ReadInputs must come first: CreateClampingTool works from the settings it fills.
            settings.GetType().GetMethod("ReadInputs").Invoke(settings, new object[] { input });
            typeof(CSClampingtoolNetm118Plugin).GetMethod("CreateClampingTool", Private).Invoke(plugin, null);
            // Because NewSlab reset the model, these are the treatments from this run only.
            return Model.GetAllObjects().OfType<SurfaceTreatment>().ToList();
        }

        private static List<Point> Contour(SurfaceTreatment treatment) => treatment.Polygon.ContourPoints.Cast<Point>().ToList();

        /// <summary>Checks one clamp: 12 points on the top face, centred on x, spanning the width, strips and middle as given.</summary>
        private static void AssertClamp(List<Point> contour, double x, double length, double width, double midLength)
        {
            // Example with the defaults at x = 1500: X runs 1200 to 1800 and Y runs ±600. The four
            // middle points sit at X 1400 and 1600, with Y ±500.
            Assert.Equal(12, contour.Count);
            Assert.All(contour, p => Assert.Equal(100, p.Z, 3));
            Assert.Equal(x - length / 2, contour.Min(p => p.X), 3);
            Assert.Equal(x + length / 2, contour.Max(p => p.X), 3);
            Assert.Equal(-600, contour.Min(p => p.Y), 3);
            Assert.Equal(600, contour.Max(p => p.Y), 3);
            // the middle joins the two strips: its points lie at the strips' inner edges
            List<Point> middle = contour.Where(p => p.X > x - length / 2 + 0.1 && p.X < x + length / 2 - 0.1).ToList();
            Assert.Equal(4, middle.Count);
            Assert.All(middle, p => Assert.Equal(midLength / 2, System.Math.Abs(p.X - x), 3));
            Assert.All(middle, p => Assert.Equal(600 - width, System.Math.Abs(p.Y), 3));
        }

        /// <summary>
        /// The centre of each clamp is the midpoint of its X range. Sorting makes the result
        /// independent of the order the clamps were created in.
        /// </summary>
        private static List<double> Centres(List<SurfaceTreatment> clamps) =>
            clamps.Select(c => (Contour(c).Min(p => p.X) + Contour(c).Max(p => p.X)) / 2).OrderBy(x => x).ToList();

        [Fact]
        public void J1_RunWithoutLicenceRefusesAndOffersTheSerialDialog()
        {
            Beam slab = NewSlab();
            CSClampingtoolNetm118Plugin plugin = NewPlugin(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), null, out var input);

            Assert.Equal(2, input.Count);
            Assert.Equal(slab.Identifier.ID, ((Tekla.Structures.Identifier)input[0].GetInput()).ID);
            // Run reports true even though no licence is found and nothing is built.
            Assert.True(plugin.Run(input));

            Form dialog = null;
            // The dialog appears asynchronously. Application.OpenForms is polled every 100 ms, for
            // up to about 10 s in all.
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
            }
            Assert.IsType<SerialNumberDialog>(dialog);
            // Invoke runs Close on the thread that owns the dialog.
            dialog.Invoke(new MethodInvoker(dialog.Close));
            for (int i = 0; i < 50 && Application.OpenForms.Count > 0; i++) Thread.Sleep(100);
            Assert.Empty(Application.OpenForms.Cast<Form>());
            // Without a licence no clamp reaches the model.
            Assert.Empty(Model.GetAllObjects().OfType<SurfaceTreatment>());
        }

        [Fact]
        public void J2_ClampsAtThePickedPoints_WithDefaultsAndWithValues()
        {
            Beam slab = NewSlab();
            List<SurfaceTreatment> clamps = CreateClamps(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), null);

            Assert.Equal(2, clamps.Count);
            // The empty values fall back to 600 long, 100 wide strips and a 200 middle.
            AssertClamp(Contour(clamps[0]), 1500, 600, 100, 200);
            AssertClamp(Contour(clamps[1]), 4500, 600, 100, 200);
            // Each clamp is attached to the slab as its father.
            Assert.All(clamps, c => Assert.Equal(slab.Identifier.ID, c.Father.Identifier.ID));
            Assert.Equal("LIFTING_CLAMP", clamps[0].Name);
            Assert.Equal(SurfaceTreatment.SurfaceTypeEnum.SPECIAL_MIX, clamps[0].Type);
            Assert.Equal(SurfaceTreatment.SurfaceColorEnum.WHITE, clamps[0].Color);

            slab = NewSlab();
            // ClampsPosition 0 puts the clamps at the picked points, so they land at 2000 and
            // 5000.
            var values = new Dictionary<string, object> { { "ClampingLength", 800.0 }, { "ClampingWidth", 150.0 }, { "ClampingMidLength", 300.0 }, { "ClampsPosition", 0 } };
            clamps = CreateClamps(slab, new Point(2000, 0, 100), new Point(5000, 0, 100), values);
            AssertClamp(Contour(clamps[0]), 2000, 800, 150, 300);
            AssertClamp(Contour(clamps[1]), 5000, 800, 150, 300);
        }

        [Fact]
        public void J3_ClampsFromTheOtherSide_SymmetricAboutTheCentreOfGravity()
        {
            Beam slab = NewSlab();
            // The picks span 3000 and the slab's centre of gravity is at 3000. The clamps keep
            // that span but centre it there: 3000 ± 1500 gives 1500 and 4500.
            List<double> centres = Centres(CreateClamps(slab, new Point(1000, 0, 100), new Point(4000, 0, 100), new Dictionary<string, object> { { "ClampsPosition", 1 } }));
            Assert.Equal(new[] { 1500.0, 4500.0 }, centres.Select(c => System.Math.Round(c, 3)));
        }

        /// <summary>An opening through the slab from x0 to x1, as a boolean cut (tagged as a side hole when asked).</summary>
        private static void CutOpening(Beam slab, double x0, double x1, bool sideHoleTag = false)
        {
            // The plate's corners lie at Y ±200 and Z -200, with a 400 profile.
            var plate = new ContourPlate();
            foreach (var p in new[] { new Point(x0, -200, -200), new Point(x1, -200, -200), new Point(x1, 200, -200), new Point(x0, 200, -200) })
                plate.AddContourPoint(new ContourPoint(p, null));
            plate.Profile.ProfileString = "400";
            plate.Position.Depth = Position.DepthEnum.FRONT;
            plate.Insert();
            // The boolean part, with the plate as its operative part, cuts the slab. Deleting the
            // plate afterwards leaves only the cut in the model.
            var cut = new BooleanPart { OperativePart = plate, Father = slab };
            cut.Insert();
            // SPR_tag = 1 is the mark that J5 finds on the plug-in's own saddle cuts.
            if (sideHoleTag) cut.SetUserProperty("SPR_tag", 1);
            plate.Delete();
        }

        [Theory]
        // an opening under the first clamp, left of the centre of gravity: both move off it, opposite ways
        [InlineData(1300, 1700, 999, 5001)]
        // an opening under the second clamp, right of the centre of gravity
        [InlineData(4300, 4700, 999, 5001)]
        // moved off the opening the first clamp would leave the top face: both back at the picked points
        [InlineData(0, 1700, 1500, 4500)]
        public void J3_ClampsFromTheOtherSide_MovedOffTheSlabsOpenings(double x0, double x1, double left, double right)
        {
            // In the first case the clamp at 1500 spans 1200 to 1800 and overlaps the opening at
            // 1300 to 1700. It moves left until its end is at 999 + 300 = 1299. The other clamp
            // moves the same 501 the other way, to 5001, keeping both symmetric about 3000.
            Beam slab = NewSlab();
            CutOpening(slab, x0, x1);
            // This hole lies under the right clamp at 4200 to 4800, yet in the third case both
            // clamps stay at the picked points.
            CutOpening(slab, 4400, 4600, sideHoleTag: true); // a side hole of the plug-in's own is no obstacle
            List<double> centres = Centres(CreateClamps(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), new Dictionary<string, object> { { "ClampsPosition", 1 } }));
            Assert.Equal(new[] { left, right }, centres.Select(c => System.Math.Round(c, 3)));
        }

        [Theory]
        [InlineData(null, 1000, 5000)] // empty distance: 4000
        [InlineData(0, 1500, 4500)]    // ClampDistance1
        [InlineData(5, 2000, 4000)]    // ClampDistance6
        public void J4_ClampsAtAFixedDistanceAboutTheCentreOfGravity(int? fixDistance, double left, double right)
        {
            // Worked cases: with no FixDistance the default 4000 gives 3000 ± 2000. Index 0 takes
            // ClampDistance1: 3000 ± 1500. Index 5 takes ClampDistance6: 3000 ± 1000. The picked
            // points at 100 and 200 play no part.
            Beam slab = NewSlab();
            var values = new Dictionary<string, object> { { "ClampsPosition", 2 }, { "ClampDistance1", 3000.0 }, { "ClampDistance6", 2000.0 } };
            if (fixDistance.HasValue) values["FixDistance"] = fixDistance.Value;
            List<double> centres = Centres(CreateClamps(slab, new Point(100, 0, 100), new Point(200, 0, 100), values));
            Assert.Equal(new[] { left, right }, centres.Select(c => System.Math.Round(c, 3)));
        }

        [Fact]
        public void J5_SideHoles_FourSaddlesCutBesideEachClamp()
        {
            Beam slab = NewSlab();
            CreateClamps(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), new Dictionary<string, object> { { "SideHoleCreate", 1 } });

            // Four saddles per clamp, two clamps.
            List<BooleanPart> saddles = Model.GetAllObjects().OfType<BooleanPart>().ToList();
            Assert.Equal(8, saddles.Count);
            // The plates used to cut the saddles do not stay in the model.
            Assert.Empty(Model.GetAllObjects().OfType<ContourPlate>());
            foreach (BooleanPart saddle in saddles)
            {
                int tag = 0;
                Assert.True(saddle.GetUserProperty("SPR_tag", ref tag));
                Assert.Equal(1, tag);
                Assert.Equal(slab.Identifier.ID, saddle.Father.Identifier.ID);
                List<Point> contour = ((ContourPlate)saddle.OperativePart).Contour.ContourPoints.Cast<Point>().ToList();
                // SideHoleLength 100 along the slab, SideHoleWidth 25 in from the edge, at the top face
                Assert.Equal(100, contour.Max(p => p.X) - contour.Min(p => p.X), 3);
                Assert.Equal(25, contour.Max(p => p.Y) - contour.Min(p => p.Y), 3);
                // The saddles reach the slab's side edge at |Y| = 600.
                Assert.Equal(600, contour.Max(p => System.Math.Abs(p.Y)), 3);
                Assert.All(contour, p => Assert.Equal(100, p.Z, 3));
            }
            // beside the clamp at 1500: 50 in from its end, then SideHoleDistance 300 further
            Assert.Equal(new[] { 1250.0, 1650.0, 4250.0, 4650.0 }, saddles.Select(s => ((ContourPlate)s.OperativePart).Contour.ContourPoints.Cast<Point>().Min(p => p.X)).Distinct().OrderBy(x => x).Select(x => System.Math.Round(x, 3)));
        }

        [Fact]
        public void InsertSideHoles_SkipsAShortContour()
        {
            Beam slab = NewSlab();
            CSClampingtoolNetm118Plugin plugin = NewPlugin(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), null, out var input);
            object settings = SettingsOf(plugin);
            // The settings are read first, so InsertSideHoles works with filled values.
            settings.GetType().GetMethod("ReadInputs").Invoke(settings, new object[] { input });
            MethodInfo insertSideHoles = typeof(CSClampingtoolNetm118Plugin).GetMethod("InsertSideHoles", Private);
            // Neither a contour of 0 points nor one of 6 points, half of a clamp's 12, produces a
            // cut.
            insertSideHoles.Invoke(plugin, new object[] { new List<Point>() });
            insertSideHoles.Invoke(plugin, new object[] { Enumerable.Range(0, 6).Select(i => new Point(i, 0, 100)).ToList() });
            Assert.Empty(Model.GetAllObjects().OfType<BooleanPart>());
        }

        [Fact]
        public void ClampSettings_EmptyFieldsGetTheDefaults_GivenOnesAreKept()
        {
            Beam slab = NewSlab();
            object Settings(Dictionary<string, object> values)
            {
                var plugin = new CSClampingtoolNetm118Plugin(PluginBase.CreateData<PluginData>(values));
                return SettingsOf(plugin);
            }
            object Get(object settings, string name) => settings.GetType().GetProperty(name).GetValue(settings);

            object empty = Settings(null);
            Assert.Equal(600.0, Get(empty, "ClampingLength"));
            Assert.Equal(100.0, Get(empty, "ClampingWidth"));
            Assert.Equal(200.0, Get(empty, "ClampingMidLength"));
            Assert.Equal(4000.0, Get(empty, "FixedDistance"));
            Assert.Equal(0, Get(empty, "ClampsPosition"));
            Assert.Equal("C50/60", Get(empty, "TreatmentMaterial"));
            // 600 - 2 × 100 - 100 = 300. With a ClampingLength of 1000 below, 1000 - 200 - 100
            // gives 700.
            Assert.Equal(300.0, Get(empty, "SideHoleDistance")); // ClampingLength - 2 SideHoleLength - 100
            Assert.Equal(false, Get(empty, "SideHoleCreate"));

            object given = Settings(new Dictionary<string, object> { { "ClampingLength", 1000.0 }, { "TreatmentType", 0 }, { "TreatmentColor", 3 }, { "TreatmentName", "CLAMP" } });
            Assert.Equal(1000.0, Get(given, "ClampingLength"));
            Assert.Equal(700.0, Get(given, "SideHoleDistance"));
            // Enum values are given as ints: type 0 maps to CONCRETE_FINISH and colour 3 to BLUE.
            Assert.Equal(SurfaceTreatment.SurfaceTypeEnum.CONCRETE_FINISH, Get(given, "TreatmentType"));
            Assert.Equal(SurfaceTreatment.SurfaceColorEnum.BLUE, Get(given, "TreatmentColor"));
            Assert.Equal("CLAMP", Get(given, "TreatmentName"));
        }

        [Fact]
        public void ReadInputs_NoInputIsInvalid()
        {
            Beam slab = NewSlab();
            CSClampingtoolNetm118Plugin plugin = NewPlugin(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), null, out var input);
            object settings = SettingsOf(plugin);
            MethodInfo read = settings.GetType().GetMethod("ReadInputs");
            PropertyInfo valid = settings.GetType().GetProperty("IsInputValid");
            // An empty list, and a list holding only the part without the picked points, both
            // leave the input invalid. Only the full two-entry input is valid.
            read.Invoke(settings, new object[] { new List<PluginBase.InputDefinition>() });
            Assert.False((bool)valid.GetValue(settings));
            read.Invoke(settings, new object[] { new List<PluginBase.InputDefinition> { input[0] } });
            Assert.False((bool)valid.GetValue(settings));
            read.Invoke(settings, new object[] { input });
            Assert.True((bool)valid.GetValue(settings));
        }

        [Fact]
        public void SetPlane_NestedBeginsMovePointsInPlace_EndRestoresThePlane()
        {
            Model.Reset();
            var model = new Model();
            var point = new Point(10, 20, 30);
            var segment = new LineSegment(new Point(0, 0, 0), new Point(1, 0, 0));
            var plane = new SetPlane(model);
            plane.Add(point, segment);

            // The plane has origin (10,0,0), X axis (0,1,0) and Y axis (-1,0,0). The point
            // (10,20,30) is (0,20,30) from the origin, which becomes local (20, 0, 30). Segment
            // Point1 (0,0,0) becomes (0,10,0) the same way.
            plane.Begin(new CoordinateSystem(new Point(10, 0, 0), new Vector(0, 1, 0), new Vector(-1, 0, 0)));
            Assert.Equal(new Point(20, 0, 30), point);
            Assert.Equal(new Point(0, 10, 0), segment.Point1);

            // The Z axis here is (1,0,0) × (0,0,1) = (0,-1,0). The point (20,0,30) is (20,0,0)
            // from the origin (0,0,30), so it maps to (20,0,0).
            plane.Begin(new Point(0, 0, 30), new Vector(1, 0, 0), new Vector(0, 0, 1)); // nested, given in the current plane
            Assert.Equal(new Point(20, 0, 0), point);
            var added = new Point(1, 2, 3);
            // Worked back: (1,2,3) in the inner plane is (0,0,30) + (1,0,0) + 2(0,0,1) + 3(0,-1,0)
            // = (1,-3,32) in the outer plane. That is (10,0,0) + (0,1,0) - 3(-1,0,0) + 32(0,0,1) =
            // (13,1,32) globally.
            plane.Add(added); // a point of the inner plane goes back too

            // A single End undoes both Begins. The points return to global values and the work
            // plane maps (5,6,7) to itself.
            plane.End();
            Assert.Equal(new Point(10, 20, 30), point);
            Assert.Equal(new Point(1, 0, 0), segment.Point2);
            Assert.Equal(new Point(13, 1, 32), added);
            Assert.Equal(new Point(5, 6, 7), model.GetWorkPlaneHandler().GetCurrentTransformationPlane().TransformationMatrixToLocal.Transform(new Point(5, 6, 7)));
        }

        [Fact]
        public void PlaneSolidIntersect_FaceInThePlaneWhole_ElseTheSection()
        {
            Beam slab = NewSlab();
            var intersect = new PlaneSolidIntersect(new Model());

            // A plane lying on the top face returns that face whole: one polygon of four points
            // spanning the slab's 6000 length.
            List<List<Point>> top = intersect.PlaneIntersectList(slab, new Point(0, 0, 100), new Point(1, 0, 100), new Point(0, 1, 100), Solid.SolidCreationTypeEnum.NORMAL);
            Assert.Single(top);
            Assert.Equal(4, top[0].Count);
            Assert.All(top[0], p => Assert.Equal(100, p.Z, 3));
            Assert.Equal(6000, top[0].Max(p => p.X) - top[0].Min(p => p.X), 3);

            // A plane across the slab at X = 1000 returns the 1200 by 200 section.
            List<List<Point>> section = intersect.PlaneIntersectList(slab, new Point(1000, 0, 0), new Point(1000, 1, 0), new Point(1000, 0, 1), Solid.SolidCreationTypeEnum.NORMAL);
            Assert.Single(section);
            Assert.Equal(4, section[0].Count);
            Assert.All(section[0], p => Assert.Equal(1000, p.X, 3));
            Assert.Equal(1200, section[0].Max(p => p.Y) - section[0].Min(p => p.Y), 3);
            Assert.Equal(200, section[0].Max(p => p.Z) - section[0].Min(p => p.Z), 3);

            // A plane at Z = 500 misses the slab, whose top is at 100, so the list is empty.
            Assert.Empty(intersect.PlaneIntersectList(slab, new Point(0, 0, 500), new Point(1, 0, 500), new Point(0, 1, 500), Solid.SolidCreationTypeEnum.NORMAL));
        }
    }
}
