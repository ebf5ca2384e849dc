/*
 * Keeps a dragged position within a cut through a part and within the extents of two clamps. The
 * constructor stores the min/max points of both clamp lists. It also cuts the part with a plane at
 * its largest local Y and keeps the first contour. IsInBounds checks each tolerated position
 * against that contour and those points, and returns either the new position or the last legal
 * one.
 */
using System.Collections.Generic;
using Tekla.BIM.DirectManipulation.Services.Snapping;
using Tekla.Common.Geometry;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using pelnovel;
using Point = Tekla.Structures.Geometry3d.Point;

namespace NortaRel
{
    public class ClampsLimiter : TolerationLimiter
    {
        /// <summary>
        /// The first contour from the plane cut. It stays empty when either clamp list is empty or
        /// the cut returns nothing.
        /// </summary>
        private readonly List<Point> _solid2dList;
        private Point _minPoint1;
        private Point _maxPoint1;
        private Point _minPoint2;
        private Point _maxPoint2;

        public ClampsLimiter(Part part, List<Point> firstClamp, List<Point> secondClamp)
        {
            _solid2dList = new List<Point>();

            // Runs once. The loop only gives the breaks a place to jump to.
            while (true)
            {
                if (firstClamp.Count > 0 && secondClamp.Count > 0)
                {
                    Tools.GetMinMax(firstClamp, out _minPoint1, out _maxPoint1);
                    Tools.GetMinMax(secondClamp, out _minPoint2, out _maxPoint2);

                    var model = new Model();

                    var set = new SetPlane(model);

                    set.Add(part);
                    set.Begin(part.GetCoordinateSystem());

                    var partSolid = part.GetSolid();

                    // The three points span the local XZ plane at the solid's maximum Y: (0,Y,0),
                    // (100,Y,0) and (0,Y,100). The cut is therefore taken at the upper end of the
                    // part's Y range.
                    var p1 = new Point(0, partSolid.MaximumPoint.Y, 0);

                    var p2 = new Point(100, partSolid.MaximumPoint.Y, 0);

                    var p3 = new Point(0, partSolid.MaximumPoint.Y, 100);

                    var partIntersect = new PlaneSolidIntersect(model);

                    var intersectResult =
                        partIntersect.PlaneIntersectList(part, p1, p2, p3, Solid.SolidCreationTypeEnum.NORMAL);
                    // The cut result joins the set before End, so it goes through the same End
                    // step as the part.
                    set.Add(intersectResult);

                    set.End();

                    if (intersectResult.Count > 0)
                    {
                        _solid2dList = intersectResult[0];
                        break;
                    }
                }

                break;
            }
        }

        public override bool IsInBounds(Vector3 originalPosition, Vector3 lastLegalToleratedPosition,
            Vector3 toleratedPosition, out Vector3 limitedPosition)
        {
            var isInBounds = false;

            while (true)
            {
                var tPos = new Point(toleratedPosition.X, toleratedPosition.Y, toleratedPosition.Z);

                var coordinateSystem = Geo.GetCoordinateSystemFromPolygon(_solid2dList);

                var model = new Model();

                var set = new SetPlane(model);

                set.Add(new[] { tPos, _minPoint1, _minPoint2, _maxPoint1, _maxPoint2 });
                set.Add(_solid2dList);

                set.Begin(coordinateSystem);

                Tools.GetMinMax(_solid2dList, out var minPointPly, out var maxPointPly);

                // The position must lie inside the contour, and all four clamp extremes must fall
                // within the contour's min/max box. Otherwise the drag stays at the last legal
                // position.
                if (Geo.IsPointInsidePolygon2D(_solid2dList, tPos, true) && 
                    Tools.PartContainPoint2D(_minPoint1, minPointPly, maxPointPly) && 
                    Tools.PartContainPoint2D(_maxPoint1, minPointPly, maxPointPly) && 
                    Tools.PartContainPoint2D(_minPoint2, minPointPly, maxPointPly) && 
                    Tools.PartContainPoint2D(_maxPoint2, minPointPly, maxPointPly))
                {
                    isInBounds = true;
                    limitedPosition = toleratedPosition;
                }
                else
                    limitedPosition = lastLegalToleratedPosition;

                set.End();

                break;
            }

            return isInBounds;
        }
    }
}
