/*
 * Lets the user move the two lifting-clamp surface treatments of a component on its base part,
 * either by dragging face handles or by editing dimension values, and writes the result back as
 * the component's input. The constructor reads the base part and two input points from the
 * component and takes the clamp contours from its SurfaceTreatment children, regenerating any
 * contour that does not have exactly 12 points. UpdateView builds two tagged face handles that
 * share one limiter, plus four dimension manipulators. Drag ends and measure changes reassign
 * _contourPoints1 and _contourPoints2 and then call UpdateAttributes, which sets the middle points
 * of both contours as the component's two input positions, modifies it and commits the model.
 * While a drag is ongoing only a preview is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using pelnovel;
using Tekla.BIM.DirectManipulation.Services.Interaction;
using Tekla.BIM.DirectManipulation.Services.Manipulators;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.BIM.DirectManipulation.Services.Toleration;
using Tekla.BIM.Geometry;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Vector = Tekla.Structures.Geometry3d.Vector;
namespace NortaRel
{
/// <summary>
/// Class for modifying Lifting clamps in direct manipulation mode.
/// </summary>
    public class ClampsManipulator : Manipulator
    {
        /// <summary>
        /// Component whose input and attributes are read here and rewritten by UpdateAttributes.
        /// </summary>
        private readonly Component _component;
        /// <summary>
        /// Shared by UpdateAttributes for CommitChanges and by DrawMeasures for its SetPlane
        /// session.
        /// </summary>
        private readonly Model _model;
        /// <summary>
        /// Contours of clamp 1 and clamp 2. Each comes from a SurfaceTreatment child or is
        /// generated, and is replaced as a whole after a drag or a measure change, so the handles
        /// and limiter read the current list only when they are rebuilt.
        /// </summary>
        private List<Point> _contourPoints1;
        private List<Point> _contourPoints2;
        /// <summary>
        /// First input item of the component. Its coordinate system frames every SetPlane session,
        /// and its top face bounds the clamps and the measures.
        /// </summary>
        private readonly Part _base;
        private readonly List<Point> _baseContour;
        /// <summary>
        /// Kept so the ongoing-drag handler can replace the face geometry of both handles,
        /// including the one not being dragged.
        /// </summary>
        private IFaceHandle _face1;
        private IFaceHandle _face2;
        /// <summary>
        /// Constructor for the manipulator.
        /// </summary>
        /// <param name="component">The component modified by this manipulator</param>
        public ClampsManipulator(Component component) : base(null)
        {
            // With a null component the constructor returns before anything is read, so every
            // field keeps its default value.
            if (component == null)
                return;
            _component = component;
            _model=new Model();
            _contourPoints1=new List<Point>();
            _contourPoints2=new List<Point>();

            // Expects input item 0 to be the base part and item 1 to hold the two clamp positions.
            GetValuesFromComponent(out Part basePart, out Point manipulatorPoint1, out Point manipulatorPoint2);
            _base = basePart;
            // Get the required inputs for the lifting manipulator preview. Default values are used if not specified.
            double clampingLength = 0, clampingWidth = 0, clampingMidLength = 0;
            // Both locals start at 0, so an attribute that is not set on the component ends up at
            // its default.
            GetAttributes(ref clampingLength, ref clampingWidth, ref clampingMidLength);

            // Get top face of the Base Part
            _baseContour = Tools.GetTopFace(_base);

            // Get the pour back SurfaceTreatment from component
            foreach (ModelObject o in _component.GetChildren())
            {
                // Children that are not SurfaceTreatment objects are skipped.
                if (!(o is SurfaceTreatment treatment))
                    continue;

                // The first treatment with a non-empty polygon fills list 1, and every later
                // treatment is appended to list 2. For example, three 12-point treatments give 12
                // and 24 points, so list 2 fails the count check below and is regenerated.
                if (_contourPoints1.Count == 0)
                {
                    foreach (Point p in treatment.Polygon.ContourPoints)
                        _contourPoints1.Add(p);
                }
                else
                {
                    foreach (Point p in treatment.Polygon.ContourPoints)
                        _contourPoints2.Add(p);
                }
            }

            // Use setPlane to create the lifting clamps only if missing 
            SetPlane setPlane=new SetPlane(new Model());
            // The base, its contour and both input points are registered before Begin, and any
            // contour generated afterwards is added before End, so all of them share one session
            // bound to the base part's coordinate system.
            setPlane.Add( _base);
            setPlane.Add(_baseContour);
            setPlane.Add(manipulatorPoint1,manipulatorPoint2);
            setPlane.Begin(_base.GetCoordinateSystem());

            // The code treats exactly 12 points as a usable clamp contour; a missing treatment (0
            // points) or any other count is rebuilt around the matching input point with the
            // current attributes.
            if (_contourPoints1.Count != 12)
            {
                // Create lifting clamps
                _contourPoints1 = Tools.GetClampContour(_baseContour, manipulatorPoint1, 0, clampingLength, clampingWidth,
                                                        clampingMidLength);
                // The new list is registered before End so it takes part in the same session as
                // the points it was computed from.
                setPlane.Add(_contourPoints1);
            }

            if (_contourPoints2.Count != 12)
            {
                _contourPoints2 = Tools.GetClampContour(_baseContour, manipulatorPoint2, 0, clampingLength, clampingWidth, clampingMidLength);
                setPlane.Add(_contourPoints2);
            }

            setPlane.End();
        }

        /// <summary>
        /// Actions required when the manipulator is initialized.
        /// </summary>
        protected override void OnInitialize()
        {
        }

        /// <summary>
        /// Updates the graphics.
        /// </summary>
        protected override void UpdateView()
        {
            // create handles.
            HandleInteractor.Clear();
            // Everything drawn before is cleared so a repeated UpdateView does not stack duplicate
            // handles or measures.
            GraphicsContext.Clear();
            ManipulatorManager.Clear();

            CreateHandles();
        }

        private void GetAttributes(ref double clampingLength, ref double clampingWidth, ref double clampingMidLength)
        {
            // Attributes that are not set leave the caller's value unchanged.
            _component.GetAttribute(@"ClampingLength", ref clampingLength);
            _component.GetAttribute(@"ClampingWidth", ref clampingWidth);
            _component.GetAttribute(@"ClampingMidLength", ref clampingMidLength);

            // Values that fail the LE(0) check are replaced by the defaults 600 (length), 200 (mid
            // length) and 100 (width).
            if (clampingLength.LE(0))
                clampingLength = 600;
            if (clampingMidLength.LE(0))
                clampingMidLength = 200.0; // Default clamping mid length
            if (clampingWidth.LE(0))
                clampingWidth = 100.0; // Default clamping width
        }

        private void CreateHandles()
        {
            // One limiter, built from both contours as they are at this moment, is shared by both
            // face handles.
            ClampsLimiter limiter = new ClampsLimiter(_base, _contourPoints1, _contourPoints2);

            // Create face handles to manipulate the lifting clamps.
            _face1=CreateFaceHandle(_contourPoints1,limiter,1);
            // The tags 1 and 2 let the drag handlers tell which contour list the dragged face
            // belongs to.
            _face2 = CreateFaceHandle(_contourPoints2, limiter, 2);

            // Handles for modifying dimensions.
            DrawMeasures(_contourPoints1,_contourPoints2);
        }

        private void UpdateAttributes()
        {
            // Get point of each loop and sets back into component.

            Point point1 = Tools.GetMiddlePoint(_contourPoints1);
            while (true)
            {
                Point point2 = Tools.GetMiddlePoint(_contourPoints2);

                // The input is rebuilt in the same order GetValuesFromComponent reads it: item 0
                // the base part, item 1 the two positions.
                ComponentInput input = new ComponentInput();
                input.AddInputObject(_base);
                input.AddTwoInputPositions(point1, point2);
                _component.SetComponentInput(input);
                // Modify applies the new input to the component, and CommitChanges on the shared
                // model then pushes the change to the model.
                _component.Modify();

                break;
            }

            _model.CommitChanges();
        }

        private void GetValuesFromComponent(out Part part, out Point point1, out Point point2)
        {
            part = null;
            ArrayList pointList = new ArrayList();
            int i = 0;
            // Input items are matched by position only; any items after the second are ignored.
            foreach (InputItem input in _component.GetComponentInput())
            {
                Object o = input.GetData();
                switch (i)
                {
                    case 0:
                        // Becomes null if item 0 is not a Part.
                        part = o as Part;
                        break;
                    case 1:
                        // The direct cast throws InvalidCastException if item 1 is not an
                        // ArrayList.
                        pointList = (ArrayList)o;
                        break;
                }

                i++;
            }

            // If the component has fewer than two input items, pointList stays empty and this
            // index throws ArgumentOutOfRangeException.
            point1 = pointList[0] as Point;
            point2 = pointList[1] as Point;

        }

        private IFaceHandle CreateFaceHandle(List<Point> points, ClampsLimiter limiter, int tag)
        {
            IFaceHandle handle;
            SetPlane setPlane = new SetPlane(new Model());
            {
                setPlane.Add(_base);
                // The three unit points are defined in the base part's coordinate system and are
                // registered with the session, so after End they lie where that system's origin, Z
                // and X points fall.
                setPlane.Begin(_base.GetCoordinateSystem());
                {
                    Point origin = new Point();
                    Point point1 = new Point(0, 0, 1);
                    Point point2 = new Point(1, 0, 0);

                    setPlane.Add(origin, point1, point2);
                    setPlane.End();

                    // Create a line between the origin and point 2.
                    Vector axis = new Vector(point2 - origin);
                    // The axis is the direction from the origin to the X point after End, which is
                    // used as the drag line for the handle.
                    axis.Normalize();


                    // Create a vector representing the current center point.
                    Vector3 startPoint = new Vector3(points[0].X, points[0].Y, points[0].Z);

                    // Faces are used to show the lifting clamps that are modified.
                    Face3 face3 = Create3Face(points);
                    // The face is built from the contour, and the handle is placed at its middle
                    // centre.
                    handle = HandleInteractor.CreateFaceHandle(face3, HandleLocationType.MiddleCenter, HandleTargetType.Root);

                    // The snapping line is set only when the axis passes the NZ check; otherwise
                    // the drag keeps no toleration line.
                    if (axis.GetLength().NZ())
                    {
                        UnitVector3 unitAxis = new UnitVector3(axis.X, axis.Y, axis.Z);
                        // The line passes through the first contour point and runs along the axis,
                        // so the face slides along the base's X direction.
                        handle.DragConfiguration.Snapping.SetTolerationBehavior(new Line3(startPoint, unitAxis));
                    }

                    handle.DragConfiguration.DrawDragDistance = true;
                    handle.DragConfiguration.DrawTolerationBehavior = true;
                    // The shared limiter bounds the drag, and NoStep lets it move continuously
                    // instead of in fixed increments.
                    handle.DragConfiguration.Snapping.Limiter = limiter;
                    handle.DragConfiguration.Snapping.SnapStep = SnapStepType.NoStep;
                    handle.Events.DragEnded += HandleDragEnded;
                    handle.Events.DragOngoing += Handle_DragOngoing;
                    handle.Tag = tag;
                }

                handle.KeepsSelection = true;
            }

            return handle;
        }

        private void Handle_DragOngoing(ITranslationHandle sender, HandleDragEventArgs e)
        {
            // We need at least some translation before starting recalculation here. Otherwise the face will
            // disappear if resulting thickness is zero for example.
            bool recalculate = (e.Translation.Length > 1);

            // Calculate translation
            if (recalculate)
            {
                // Only temporary lists are built here; the contour fields stay unchanged until the
                // drag ends, so an interrupted drag leaves nothing behind.
                Vector3 translation = e.Translation;
                // calculate the new position and send it to manipulator.
                Vector moveV = new Vector(translation.X, translation.Y, translation.Z);
                
                // New positions of the clamps are calculated here based on the drag event.

                List<Point> temp1;
                List<Point> temp2;

                // If "ctrl" key is pressed only the points of the dragged surface treatment are moved 

                if ((Control.ModifierKeys==Keys.Control)||(Control.ModifierKeys==(Keys.Control|Keys.Shift)))
                {
                    // Only exactly Ctrl or Ctrl+Shift count; any other tag value than 1 is treated
                    // as clamp 2.
                    if ((int) sender.Tag == 1)
                    {
                        temp1 = Tools.MovePolygon(_contourPoints1, moveV);
                        temp2 = _contourPoints2;
                    }
                    else
                    {
                        temp2 = Tools.MovePolygon(_contourPoints2, moveV);
                        temp1 = _contourPoints1;
                    }
                }
                else
                {
                    // Without Ctrl the other clamp moves the opposite way. Dragging clamp 1 by +50
                    // in X moves clamp 2 by −50, so the gap between them changes by 100 and its
                    // midpoint stays fixed.
                    if ((int) sender.Tag == 1)
                    {
                        temp1 = Tools.MovePolygon(_contourPoints1, moveV);
                        temp2 = Tools.MovePolygon(_contourPoints2, moveV*-1);
                    }
                    else
                    {
                        temp2 = Tools.MovePolygon(_contourPoints2, moveV);
                        temp1 = Tools.MovePolygon(_contourPoints1, moveV*-1);

                    }

                }

                // Both faces are replaced because the mirrored mode moves both clamps.
                _face1.Face = Create3Face(temp1);
                _face2.Face = Create3Face(temp2);

                           

                // The measures are redrawn from the preview contours; DrawMeasures clears the
                // manipulator manager first, so the frequent drag updates do not pile up
                // dimensions.
                DrawMeasures(temp1,temp2);
            }
        }

        private Face3 Create3Face(List<Point> points)
        {
            List<Vector3> vectors = new List<Vector3>();
            foreach (Point point in points)
            {
                // The contour points become face vertices in list order.
                vectors.Add(new Vector3(point.X, point.Y, point.Z));
            }

            return new Face3(vectors);
        }

        private void HandleDragEnded(ITranslationHandle sender, HandleDragEndedEventArgs e)
        {
            {
                // An interrupted drag changes nothing, which matches the preview, since the
                // preview never touched the fields.
                if (!e.Interrupted)
                {
                    Vector3 translation = e.Translation;
                    // The same threshold of 1 as in the preview, so a drag too short to show a
                    // preview commits nothing either.
                    bool recalculate = (translation.Length > 1);
                    if (!recalculate)
                        return;

                    // Calculate translation
                    Vector vector = new Vector(translation.X, translation.Y, translation.Z);

                    // new positions of the clamps are calculated here based on the drag event.

                    if ((Control.ModifierKeys == Keys.Control) || (Control.ModifierKeys == (Keys.Control | Keys.Shift)))
                    {
                        // This branch has to stay in step with the modifier and tag rules in
                        // Handle_DragOngoing, otherwise the committed positions would differ from
                        // the preview.
                        if ((int) sender.Tag == 1)
                        {
                            _contourPoints1 = Tools.MovePolygon(_contourPoints1, vector);
                        }
                        else
                        {
                            _contourPoints2 = Tools.MovePolygon(_contourPoints2, vector);
                        }
                    }
                    else
                    {
                        if ((int)sender.Tag == 1)
                        {
                            _contourPoints1 = Tools.MovePolygon(_contourPoints1, vector);
                            _contourPoints2 = Tools.MovePolygon(_contourPoints2, vector*-1);
                        }
                        else
                        {
                            _contourPoints2 = Tools.MovePolygon(_contourPoints2, vector);
                            _contourPoints1 = Tools.MovePolygon(_contourPoints1, vector*-1);

                        }
                    }

                    UpdateAttributes(); //update all the points of the surface treatment to base plate
                }
            }
        }

        private void DrawMeasures(List<Point> points1, List<Point> points2)
        {
            // The flag is set when clamp 1 lies nearer the high-X edge of the base than the low-X
            // edge.
            bool reverseXDirection = false; // Flag for reversed x-direction.

            // Clear all the handles in the manipulator manager
            ManipulatorManager.Clear();

            // Update points.
            Point DrawPoint1 = Tools.GetMiddlePoint(points1);
            // The middle points of the two contours are the ends of the clamp measures.
            Point DrawPoint2 = Tools.GetMiddlePoint(points2);

            // Get center of gravity.
            Point cog = Tools.GetCOG(_base);

            // Use the coordinate system of the base part for creating measures.
            SetPlane setPlane = new SetPlane(_model);
            setPlane.Add(_base);
            setPlane.Add(DrawPoint1, DrawPoint2, cog); // Points used for new measures.
            setPlane.Add(_baseContour); // Points used for plate direction.
            // All measure points below are computed in this session and are added before End.
            setPlane.Begin(_base.GetCoordinateSystem());

            // Plate direction
            Point plateDirectionPoint1 = new Point(); // Origin.
            Point plateDirectionPoint2 = new Point(0, 0, 1);

            // The centre of gravity is projected onto the plane of the base's top face so that all
            // measures lie on that face.
            Point cogOnTopFace = Projection.PointToPlane(cog, new GeometricPlane(Geo.GetCoordinateSystemFromPolygon(_baseContour)));

            // The segment through the two clamp centres is extended by BigDistance past each
            // centre in X, so cutting it with the top-face contour yields the base's edges along
            // that line.
            LineSegment line = new LineSegment(new Point(DrawPoint1.X - Tools.BigDistance, DrawPoint1.Y, DrawPoint1.Z), new Point(DrawPoint2.X + Tools.BigDistance, DrawPoint2.Y, DrawPoint2.Z));
            LineSegment baseLine = Tools.GetExtremePoints(Tools.CutLineByPolygon(line, _baseContour, true));

            Point startPoint;
            Point endPoint;

            // Order points by position
            if (baseLine.Point1.X.LT(baseLine.Point2.X))
            {
                // After this ordering, startPoint is the edge with the smaller X.
                startPoint = baseLine.Point1;
                endPoint = baseLine.Point2;
            }
            else
            {
                startPoint = baseLine.Point2;
                endPoint = baseLine.Point1;
            }

            // Check the direction in X
            if (Math.Abs(endPoint.X-DrawPoint1.X).LT(Math.Abs(startPoint.X-DrawPoint1.X)))
            {
                // Example: start X=0, end X=3000, clamp 1 at X=2500; |3000−2500|=500 is less than
                // 2500, so the flag is set.
                reverseXDirection = true;
            }

            Vector lineVector = new Vector(endPoint - startPoint);
            // The plane is normal to X. Moving its origin to each point and intersecting it with
            // the line through the projected centre of gravity keeps each point's X but moves it
            // onto that single line.
            GeometricPlane plane = new GeometricPlane(startPoint, new Vector(100.0, 0.0, 0.0));
            Line line1 = new Line(cogOnTopFace, lineVector);
            startPoint = Intersection.LineToPlane(line1, plane);
            plane.Origin = DrawPoint1;
            DrawPoint1 = Intersection.LineToPlane(line1, plane);
            plane.Origin = DrawPoint2;
            DrawPoint2 = Intersection.LineToPlane(line1, plane);
            plane.Origin = endPoint;
            endPoint = Intersection.LineToPlane(line1, plane);


            // Points used for the measures.
            setPlane.Add(plateDirectionPoint1, plateDirectionPoint2, cogOnTopFace, startPoint, endPoint, DrawPoint1, DrawPoint2);
            setPlane.End();

            // Position and points
            Vector3 startPosition = new Vector3(startPoint.X, startPoint.Y, startPoint.Z);
            Vector3 endPosition = new Vector3(endPoint.X, endPoint.Y, endPoint.Z);
            Vector3 dimPosition1 = new Vector3(DrawPoint1.X, DrawPoint1.Y, DrawPoint1.Z);
            Vector3 dimPosition2 = new Vector3(DrawPoint2.X, DrawPoint2.Y, DrawPoint2.Z);
            Vector3 Position = new Vector3(cogOnTopFace.X, cogOnTopFace.Y, cogOnTopFace.Z);
            Vector plateDirectionV = new Vector(plateDirectionPoint2 - plateDirectionPoint1);
            // The direction is taken from the base's local Z after End, so the dimensions are
            // drawn relative to the plate's normal.
            UnitVector3 direction = new UnitVector3(plateDirectionV.X, plateDirectionV.Y, plateDirectionV.Z);
            DimensionManipulator dimensionManipulator1 = new DimensionManipulator(_component, dimPosition1, Position, direction); //from edge
            DimensionManipulator dimensionManipulator2 = new DimensionManipulator(_component, dimPosition2, Position, direction); //to edge
            DimensionManipulator dimensionManipulator3;
            DimensionManipulator dimensionManipulator4;

            // The swap keeps each clamp paired with its nearer edge: clamp 1 with the end edge and
            // clamp 2 with the start edge when the flag is set.
            if (reverseXDirection)
            {
                dimensionManipulator3 = new DimensionManipulator(_component, dimPosition2, startPosition, direction);  //face direction
                dimensionManipulator4 = new DimensionManipulator(_component, dimPosition1, endPosition, direction);
            }
            else
            {
                dimensionManipulator3 = new DimensionManipulator(_component, dimPosition1, startPosition, direction);
                dimensionManipulator4 = new DimensionManipulator(_component, dimPosition2, endPosition, direction);
            }
           

            // Create a point handle at the center.
            IPointHandle handle = HandleInteractor.CreatePointHandle(Position);

            // Item1 identifies the measure and Item2 is its fixed reference point. Tags 0 and 2
            // always measure clamp 1 (to the centre of gravity and to an edge), while tags 1 and 3
            // always measure clamp 2; Manipulator_MeasureChanged relies on this mapping.
            dimensionManipulator1.Tag=new Tuple<int, Vector3>(0,Position);
            dimensionManipulator2.Tag=new Tuple<int, Vector3>(1,Position);
            dimensionManipulator3.Tag=new Tuple<int, Vector3>(reverseXDirection ? 3 : 2,startPosition);
            dimensionManipulator4.Tag=new Tuple<int, Vector3>(reverseXDirection ? 2 : 3,endPosition);

            dimensionManipulator1.MeasureChanged += Manipulator_MeasureChanged;
            dimensionManipulator2.MeasureChanged += Manipulator_MeasureChanged;
            dimensionManipulator3.MeasureChanged += Manipulator_MeasureChanged;
            dimensionManipulator4.MeasureChanged += Manipulator_MeasureChanged;

            // The four dimensions are attached last so they appear only after they are fully
            // wired.
            ManipulatorManager.Attach(dimensionManipulator1);
            ManipulatorManager.Attach(dimensionManipulator2);
            ManipulatorManager.Attach(dimensionManipulator3);
            ManipulatorManager.Attach(dimensionManipulator4);

        }

        private void Manipulator_MeasureChanged(DimensionManipulatorBase manipulator)
        {
            // Get attributes from the lifting clamps.
            double clampingLength = 0, clampingWidth = 0, clampingMidLength = 0;
            // The edited distance between the reference point and the new clamp centre.
            double dimension = manipulator.Dimension;        
            GetAttributes(ref clampingLength, ref clampingWidth, ref clampingMidLength);

            // The cast relies on the tuples set in DrawMeasures.
            Tuple<int, Vector3> tag = (Tuple<int, Vector3>) manipulator.Tag;
            Point point = new Point(tag.Item2.X, tag.Item2.Y, tag.Item2.Z);
            // The moving end is read from the manipulator's start point, and the reference comes
            // from the tag.
            Point point2 = new Point(manipulator.StartPoint.Location.X, manipulator.StartPoint.Location.Y, manipulator.StartPoint.Location.Z);

            SetPlane setPlane=new SetPlane(new Model());
            setPlane.Add(_base);
            setPlane.Add(_baseContour);
            setPlane.Add(point, point2);
            setPlane.Begin(_base.GetCoordinateSystem());

            Vector vector = new Vector(point2 - point);
            // The unit direction is scaled to the new distance. For example, with the reference at
            // X=0, the start at X=800 and a dimension of 1000, the new centre is at X=1000.
            vector.Normalize(dimension);

            // Only the clamp that the tag refers to is regenerated; the other contour keeps its
            // points.
            if (tag.Item1 == 0 || tag.Item1 == 2)
            {
                // The contour is rebuilt from the current attributes around the new centre, so its
                // shape comes from the attributes and not from the old contour.
                _contourPoints1 = Tools.GetClampContour(_baseContour, point+vector, 0, clampingLength, clampingWidth, clampingMidLength);
                setPlane.Add(_contourPoints1);
            }
            else if (tag.Item1 == 1 || tag.Item1 == 3)
            {
                _contourPoints2 = Tools.GetClampContour(_baseContour, point + vector, 0, clampingLength, clampingWidth, clampingMidLength);
                setPlane.Add(_contourPoints2);
            }

            // After End the new contour is committed by UpdateAttributes, which also resends the
            // other clamp's unchanged middle point.
            setPlane.End();

            // Set attributes back to the lifting clamps.

            UpdateAttributes();
        }
    }
}
