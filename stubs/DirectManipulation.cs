// Stand-in for Tekla Structures: the direct-manipulation framework that NortaRel calls. The user's part
// (activating a feature on the selection, dragging a handle, editing a measure) comes from the host
// (example or test) through plain entry points; the stand-in only hands it on and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.BIM.DirectManipulation.Services.Graphics;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.State;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Model;

namespace Tekla.Common.Geometry
{
    public partial class Vector3
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 a, double d) => new Vector3(a.X * d, a.Y * d, a.Z * d);
        public static double Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
    }

    /// <summary>A vector of unit length (the given one normalised).</summary>
    public partial class UnitVector3 : Vector3
    {
        public UnitVector3(double x, double y, double z) : base(x / Len(x, y, z), y / Len(x, y, z), z / Len(x, y, z)) { }
        private static double Len(double x, double y, double z) => Math.Sqrt(x * x + y * y + z * z);
    }

    public partial class Line3
    {
        public Vector3 Origin { get; }
        public UnitVector3 Direction { get; }
        public Line3(Vector3 origin, UnitVector3 direction) { Origin = origin; Direction = direction; }
    }
}

namespace Tekla.BIM.Geometry
{
    public partial class Face3
    {
        public IList<Vector3> Vertices { get; }
        public Face3(IEnumerable<Vector3> vertices) { Vertices = vertices.ToList(); }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Toleration
{
    /// <summary>The line a dragged handle is kept on.</summary>
    public partial class TolerationBehavior
    {
        public Line3 Line { get; }
        public TolerationBehavior(Line3 line) { Line = line; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Snapping
{
    public enum SnapStepType { NoStep }

    public abstract partial class TolerationLimiter
    {
        public abstract bool IsInBounds(Vector3 originalPosition, Vector3 lastLegalToleratedPosition, Vector3 toleratedPosition, out Vector3 limitedPosition);
    }

    public partial class SnappingConfiguration
    {
        public TolerationBehavior TolerationBehavior { get; private set; }
        public TolerationLimiter Limiter { get; set; }
        public SnapStepType SnapStep { get; set; }
        public void SetTolerationBehavior(Line3 line) { TolerationBehavior = new TolerationBehavior(line); }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Graphics
{
    public partial class GraphicsContext
    {
        /// <summary>
        /// Clear does nothing in this stub; in Tekla, a graphics context's Clear removes what was
        /// drawn through it.
        /// </summary>
        public void Clear() { }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Interaction
{
    public enum HandleLocationType { MiddleCenter }
    public enum HandleTargetType { Root }

    public partial class HandleDragEventArgs : EventArgs
    {
        public Vector3 StartLocation { get; }
        public Vector3 Translation { get; }
        public HandleDragEventArgs(Vector3 startLocation, Vector3 translation) { StartLocation = startLocation; Translation = translation; }
    }

    public partial class HandleDragEndedEventArgs : HandleDragEventArgs
    {
        public bool Interrupted { get; }
        public HandleDragEndedEventArgs(Vector3 startLocation, Vector3 translation, bool interrupted) : base(startLocation, translation) { Interrupted = interrupted; }
    }

    public partial class DragConfiguration
    {
        public SnappingConfiguration Snapping { get; } = new SnappingConfiguration();
        public bool DrawDragDistance { get; set; }
        public bool DrawTolerationBehavior { get; set; }
    }

    public partial class HandleEvents
    {
        public event Action<ITranslationHandle, HandleDragEventArgs> DragOngoing;
        public event Action<ITranslationHandle, HandleDragEndedEventArgs> DragEnded;
        internal void RaiseDragOngoing(ITranslationHandle sender, HandleDragEventArgs e) => DragOngoing?.Invoke(sender, e);
        internal void RaiseDragEnded(ITranslationHandle sender, HandleDragEndedEventArgs e) => DragEnded?.Invoke(sender, e);
    }

    public interface ITranslationHandle
    {
        object Tag { get; set; }
        bool KeepsSelection { get; set; }
        DragConfiguration DragConfiguration { get; }
        HandleEvents Events { get; }
        Vector3 Location { get; }
        /// <summary>
        /// The host's part: the user drags the handle by <paramref name="translation"/>. The host keeps it on the
        /// toleration line, asks the limiter, then raises DragOngoing and DragEnded.
        /// </summary>
        void Drag(Vector3 translation);
    }

    public interface IFaceHandle : ITranslationHandle
    {
        Face3 Face { get; set; }
    }

    public interface IPointHandle : ITranslationHandle
    {
    }

    internal abstract class TranslationHandle : ITranslationHandle
    {
        public object Tag { get; set; }
        public bool KeepsSelection { get; set; }
        public DragConfiguration DragConfiguration { get; } = new DragConfiguration();
        public HandleEvents Events { get; } = new HandleEvents();
        public abstract Vector3 Location { get; }

        public void Drag(Vector3 translation)
        {
            Vector3 start = Location;
            SnappingConfiguration snapping = DragConfiguration.Snapping;
            if (snapping.TolerationBehavior != null)
                translation = snapping.TolerationBehavior.Line.Direction * Vector3.Dot(translation, snapping.TolerationBehavior.Line.Direction);
            if (snapping.Limiter != null && !snapping.Limiter.IsInBounds(start, start, start + translation, out Vector3 limited))
                translation = limited - start;
            Events.RaiseDragOngoing(this, new HandleDragEventArgs(start, translation));
            Events.RaiseDragEnded(this, new HandleDragEndedEventArgs(start, translation, false));
        }
    }

    internal class FaceHandle : TranslationHandle, IFaceHandle
    {
        public Face3 Face { get; set; }
        /// <summary>The middle of the face's vertices.</summary>
        public override Vector3 Location => Face.Vertices.Aggregate(new Vector3(0, 0, 0), (s, v) => s + v) * (1.0 / Face.Vertices.Count);
    }

    internal class PointHandle : TranslationHandle, IPointHandle
    {
        private readonly Vector3 location;
        internal PointHandle(Vector3 location) { this.location = location; }
        public override Vector3 Location => location;
    }

    public partial class HandleInteractor
    {
        private readonly List<ITranslationHandle> handles = new List<ITranslationHandle>();
        /// <summary>The handles shown (the host's view).</summary>
        public IReadOnlyList<ITranslationHandle> Handles => handles;

        public IFaceHandle CreateFaceHandle(Face3 face, HandleLocationType location, HandleTargetType target) => Add(new FaceHandle { Face = face });
        public IPointHandle CreatePointHandle(Vector3 location) => Add(new PointHandle(location));
        public void Clear() { handles.Clear(); }

        private T Add<T>(T handle) where T : ITranslationHandle { handles.Add(handle); return handle; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.Manipulators
{
    public abstract partial class Manipulator
    {
        protected Manipulator(Manipulator parent) { }
        public HandleInteractor HandleInteractor { get; } = new HandleInteractor();
        public GraphicsContext GraphicsContext { get; } = new GraphicsContext();
        /// <summary>The manipulators attached under this one.</summary>
        public ManipulatorManager ManipulatorManager { get; } = new ManipulatorManager();

        protected virtual void OnInitialize() { }
        protected virtual void UpdateView() { }

        internal void Initialize()
        {
            OnInitialize();
            UpdateView();
        }
    }

    public partial class ManipulatorManager
    {
        private readonly List<Manipulator> manipulators = new List<Manipulator>();
        /// <summary>The manipulators attached (the host's view).</summary>
        public IReadOnlyList<Manipulator> Manipulators => manipulators;

        /// <summary>Attaches the manipulator: it is initialised and its view updated.</summary>
        public void Attach(Manipulator manipulator)
        {
            manipulators.Add(manipulator);
            manipulator.Initialize();
        }

        public void Clear() { manipulators.Clear(); }
    }

    public abstract partial class DimensionManipulatorBase : Manipulator
    {
        public IPointHandle StartPoint { get; }
        public IPointHandle EndPoint { get; }
        /// <summary>The measure: the distance from the start point to the end point, or the value the user typed.</summary>
        public double Dimension { get; private set; }
        public object Tag { get; set; }
        public event Action<DimensionManipulatorBase> MeasureChanged;

        protected DimensionManipulatorBase(Vector3 startPoint, Vector3 endPoint) : base(null)
        {
            StartPoint = HandleInteractor.CreatePointHandle(startPoint);
            EndPoint = HandleInteractor.CreatePointHandle(endPoint);
            Dimension = (endPoint - startPoint).Length;
        }

        /// <summary>The host's part: the user types a new measure.</summary>
        public void ChangeMeasure(double value)
        {
            Dimension = value;
            MeasureChanged?.Invoke(this);
        }
    }

    public partial class DimensionManipulator : DimensionManipulatorBase
    {
        public UnitVector3 Direction { get; }
        public DimensionManipulator(object owner, Vector3 startPoint, Vector3 endPoint, UnitVector3 direction) : base(startPoint, endPoint) { Direction = direction; }
    }
}

namespace Tekla.BIM.DirectManipulation.Services.State
{
    /// <summary>The feature's connection to the view.</summary>
    public partial class FeatureConnection
    {
        public ManipulatorManager ManipulatorManager { get; } = new ManipulatorManager();
    }
}

namespace Tekla.BIM.DirectManipulation.Features
{
    public partial class ObjectTypeDescription
    {
        public int Number { get; }
        public string Name { get; }
        public ObjectTypeDescription(int number, string name) { Number = number; Name = name; }
    }

    public partial class FeatureActivationDefinition
    {
        public ObjectTypeDescription ObjectType { get; private set; }
        public bool ModifyCommand { get; private set; }
        public static FeatureActivationDefinition RequireModifyCommand(ObjectTypeDescription type) => new FeatureActivationDefinition { ObjectType = type, ModifyCommand = true };
    }

    public partial class ActivationDefinitionCollection<T> : List<T>
    {
        public ActivationDefinitionCollection(IEnumerable<T> definitions) : base(definitions) { }
    }

    public partial class FeatureActivationEventArgs : EventArgs
    {
        private readonly List<object> selected;
        public FeatureConnection Connection { get; } = new FeatureConnection();

        /// <summary>The host's part: the objects the user selected.</summary>
        public FeatureActivationEventArgs(IEnumerable<object> selectedObjects) { selected = selectedObjects.ToList(); }

        /// <summary>The selected objects of the type: components with its number.</summary>
        public IEnumerable<T> GetSelectedObjects<T>(ObjectTypeDescription type) =>
            selected.OfType<T>().Where(o => !(o is Component c) || c.Number == type.Number);
    }

    public abstract partial class DirectManipulationFeature
    {
        protected abstract ActivationDefinitionCollection<FeatureActivationDefinition> GetActivationDefinitions();
        protected virtual void OnActivated(FeatureActivationEventArgs e) { }
        protected virtual void OnRefreshSuggested(FeatureActivationEventArgs e) { }

        /// <summary>The host's part: the user runs the feature's command on the selection.</summary>
        public void Activate(FeatureActivationEventArgs e) => OnActivated(e);
    }
}
