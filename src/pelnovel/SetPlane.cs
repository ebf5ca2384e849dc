using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace pelnovel
{
    /// <summary>
    /// Work-plane helper: registered points (and model objects) follow the work plane, in place,
    /// from Begin to End. A later Begin nests; End restores the plane current before the first Begin.
    /// </summary>
    public class SetPlane
    {
        private readonly Model model;
        private readonly List<Point> points = new List<Point>();
        private readonly HashSet<object> registered = new HashSet<object>(new SameObject());
        private readonly List<ModelObject> modelObjects = new List<ModelObject>();
        private TransformationPlane original;

        public SetPlane(Model model)
        {
            this.model = model;
        }

        /// <summary>
        /// Registers points, point lists and arrays, ArrayLists of points, line segments, lists of contours,
        /// polygons and model objects.
        /// </summary>
        public void Add(params object[] items)
        {
            foreach (object item in items)
            {
                if (item is Point point)
                {
                    if (registered.Add(point)) points.Add(point);
                }
                else if (item is LineSegment segment)
                    Add(segment.Point1, segment.Point2);
                else if (item is Polygon polygon)
                    Add(polygon.Points);
                else if (item is ModelObject modelObject)
                {
                    if (registered.Add(modelObject)) modelObjects.Add(modelObject);
                }
                else if (item is IEnumerable list)
                    foreach (object o in list) Add(o);
            }
        }

        public void RemoveAllPoints()
        {
            points.Clear();
            modelObjects.Clear();
            registered.Clear();
        }

        /// <summary>
        /// Makes the system (given in the current plane) current and moves the registered points into it.
        /// </summary>
        public void Begin(CoordinateSystem coordinateSystem)
        {
            WorkPlaneHandler handler = model.GetWorkPlaneHandler();
            TransformationPlane current = handler.GetCurrentTransformationPlane();
            if (original == null) original = current;

            Matrix toGlobal = current.TransformationMatrixToGlobal;
            Point origin = toGlobal.Transform(coordinateSystem.Origin);
            Vector axisX = new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisX) - origin);
            Vector axisY = new Vector(toGlobal.Transform(coordinateSystem.Origin + coordinateSystem.AxisY) - origin);
            Change(new TransformationPlane(new CoordinateSystem(origin, axisX, axisY)));
        }

        public void Begin(Point origin, Vector axisX, Vector axisY)
        {
            Begin(new CoordinateSystem(origin, axisX, axisY));
        }

        /// <summary>
        /// The plane through three points: origin at the first, X towards the second, the third on its XY plane.
        /// </summary>
        public void Begin(Point point1, Point point2, Point point3)
        {
            Begin(new CoordinateSystem(new Point(point1), new Vector(point2 - point1), new Vector(point3 - point1)));
        }

        /// <summary>
        /// Restores the plane current before the first Begin and moves the registered points back.
        /// </summary>
        public void End()
        {
            if (original == null) return;
            Change(original);
            original = null;
        }

        private void Change(TransformationPlane plane)
        {
            WorkPlaneHandler handler = model.GetWorkPlaneHandler();
            Matrix toGlobal = handler.GetCurrentTransformationPlane().TransformationMatrixToGlobal;
            Matrix toLocal = plane.TransformationMatrixToLocal;
            foreach (Point p in points)
            {
                Point moved = toLocal.Transform(toGlobal.Transform(p));
                p.X = moved.X;
                p.Y = moved.Y;
                p.Z = moved.Z;
            }
            handler.SetCurrentTransformationPlane(plane);
            foreach (ModelObject modelObject in modelObjects) modelObject.Select();
        }

        private class SameObject : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }
    }
}
