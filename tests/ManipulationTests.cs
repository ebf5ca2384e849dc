using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NortaRel;
using Tekla.BIM.DirectManipulation.Features;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace NortaRel.Tests
{
    public class ManipulationTests
    {
        private static readonly Dictionary<string, object> Long = new Dictionary<string, object> { { "ClampingLength", 800.0 } };

        /// <summary>
        /// The slab and the clamp component the host makes of a run: with its treatments as children (made behind the
        /// licence with ClampingLength 800, the component keeping no attributes), or without children and with
        /// ClampingLength 800 among its attributes.
        /// </summary>
        private static Component NewClampComponent(double x1, double x2, bool withTreatments)
        {
            Beam slab = ClampTests.NewSlab();
            var plugin = ClampTests.NewPlugin(slab, new Point(x1, 0, 100), new Point(x2, 0, 100), Long, out var input);
            MethodInfo create = typeof(CSClampingtoolNetm118Plugin).GetMethod("CreateClampingTool", BindingFlags.Instance | BindingFlags.NonPublic);
            Component component = Component.Run(plugin, input, withTreatments ? null : Long, () => { if (withTreatments) create.Invoke(plugin, null); });
            return (Component)new Model().SelectModelObject(component.Identifier);
        }

        /// <summary>The user selects the component and runs the modify command.</summary>
        private static ClampsManipulator Activate(Component component)
        {
            var e = new FeatureActivationEventArgs(new object[] { component });
            new ClampsModifyFeature().Activate(e);
            return (ClampsManipulator)e.Connection.ManipulatorManager.Manipulators.Single();
        }

        private static IFaceHandle Face(Manipulator m, int tag) => m.HandleInteractor.Handles.OfType<IFaceHandle>().Single(h => (int)h.Tag == tag);
        private static double CentreX(IFaceHandle f) => (f.Face.Vertices.Min(v => v.X) + f.Face.Vertices.Max(v => v.X)) / 2;
        private static double LengthX(IFaceHandle f) => f.Face.Vertices.Max(v => v.X) - f.Face.Vertices.Min(v => v.X);

        /// <summary>The user holds the Ctrl key down, or lets it go: the key state that Mono's X11 keyboard keeps.</summary>
        private static void HoldControl(bool down)
        {
            _ = Control.ModifierKeys;
            object keyboard = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var keyStates = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            keyStates[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        /// <summary>The two points of the component's input, as the model holds them.</summary>
        private static List<Point> InputPoints(Component component)
        {
            var stored = (Component)new Model().SelectModelObject(component.Identifier);
            List<object> items = stored.GetComponentInput().Cast<InputItem>().Select(i => i.GetData()).ToList();
            Assert.IsAssignableFrom<Part>(items[0]);
            return ((ArrayList)items[1]).Cast<Point>().ToList();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void J7_ActivationMakesOneManipulatorWithTwoFaceHandlesAndFourMeasures(bool withTreatments)
        {
            Component component = NewClampComponent(1500, 4500, withTreatments);
            Assert.Equal(withTreatments ? 2 : 0, component.GetChildren().GetSize());

            ClampsManipulator manipulator = Activate(component);

            Assert.Equal(2, manipulator.HandleInteractor.Handles.OfType<IFaceHandle>().Count());
            Assert.Equal(4, manipulator.ManipulatorManager.Manipulators.OfType<DimensionManipulator>().Count());
            foreach (var (tag, x) in new[] { (1, 1500.0), (2, 4500.0) })
            {
                IFaceHandle face = Face(manipulator, tag);
                Assert.Equal(12, face.Face.Vertices.Count);
                Assert.All(face.Face.Vertices, v => Assert.Equal(100, v.Z, 3));
                Assert.Equal(x, CentreX(face), 3);
                // the treatments made with 800 are taken; else the clamps are built with the component's 800
                Assert.Equal(800, LengthX(face), 3);
            }
        }

        [Theory]
        [InlineData(1, 500, 2000, 4000)]     // the first clamp dragged, the second moves the opposite way
        [InlineData(2, 500, 1000, 5000)]     // the second dragged
        [InlineData(1, 5000, 1500, 4500)]    // beyond the slab's top face: the limiter refuses the drag
        [InlineData(1, 500, 2000, 4500, true)] // Ctrl held: only the dragged clamp moves
        public void J8_DragMovesBothClampsOpposite_InputFollowsAndModelIsCommitted(int tag, double dx, double x1, double x2, bool control = false)
        {
            Component component = NewClampComponent(1500, 4500, true);
            ClampsManipulator manipulator = Activate(component);
            int commits = Model.Commits;

            HoldControl(control);
            try { Face(manipulator, tag).Drag(new Vector3(dx, 0, 0)); }
            finally { HoldControl(false); }

            Assert.Equal(x1, CentreX(Face(manipulator, 1)), 3);
            Assert.Equal(x2, CentreX(Face(manipulator, 2)), 3);
            List<Point> points = InputPoints(component);
            Assert.Equal(x1, points[0].X, 3);
            Assert.Equal(x2, points[1].X, 3);
            Assert.Equal(0, points[0].Y, 3);
            Assert.Equal(100, points[1].Z, 3);
            Assert.Equal(x1 == 1500 ? commits : commits + 1, Model.Commits);
            // the measures are drawn anew for the moved clamps
            Assert.Equal(4, manipulator.ManipulatorManager.Manipulators.Count);
        }

        [Theory]
        [InlineData(1500, 4500, 0, 1000, 2000, 4500)] // first clamp from the centre of gravity (3000)
        [InlineData(1500, 4500, 3, 1000, 1500, 5000)] // second clamp from the slab's end (6000)
        [InlineData(4500, 1500, 2, 1000, 4500, 1000)] // reversed: the measure from the start edge is the second clamp's
        [InlineData(4500, 1500, 3, 1000, 5000, 1500)] // reversed: the measure to the end edge is the first clamp's
        public void J9_ChangedMeasureRebuildsThatClampAndUpdatesTheInput(double a, double b, int measure, double value, double x1, double x2)
        {
            Component component = NewClampComponent(a, b, false);
            ClampsManipulator manipulator = Activate(component);
            var dimension = (DimensionManipulator)manipulator.ManipulatorManager.Manipulators[measure];

            dimension.ChangeMeasure(value);

            List<Point> points = InputPoints(component);
            Assert.Equal(x1, points[0].X, 3);
            Assert.Equal(x2, points[1].X, 3);
        }

        [Theory]
        [InlineData(3000, 300, true)]
        [InlineData(5990, -590, true)]
        [InlineData(6500, 0, false)]
        [InlineData(3000, 700, false)]
        public void J10_LimiterKeepsThePositionOnTheSlabsTopFace(double x, double y, bool inside)
        {
            Beam slab = ClampTests.NewSlab();
            List<List<Point>> clamps = ClampTests.CreateClamps(slab, new Point(1500, 0, 100), new Point(4500, 0, 100), null)
                .Select(t => t.Polygon.ContourPoints.Cast<Point>().ToList()).ToList();
            var limiter = new ClampsLimiter(slab, clamps[0], clamps[1]);
            var last = new Vector3(2000, 0, 100);

            bool inBounds = limiter.IsInBounds(new Vector3(1500, 0, 100), last, new Vector3(x, y, 100), out Vector3 limited);

            Assert.Equal(inside, inBounds);
            Assert.Equal(inside ? x : last.X, limited.X);
            Assert.Equal(inside ? y : last.Y, limited.Y);
        }
    }
}
