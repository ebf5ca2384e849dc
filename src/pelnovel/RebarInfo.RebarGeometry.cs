using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;

namespace pelnovel
{
  public partial class RebarInfo
  {
    public partial class RebarGeometry
    {
      /// <summary>
      /// Removes the shape points where the bar runs on straight (no bending there), with their bending radiuses.
      /// </summary>
      /// <param name="reinforcement"></param>
      private void RemoveStraightBendings(Reinforcement reinforcement)
      {
        // Runs backward from the second-to-last point so each removal leaves the lower indices
        // untouched. The end points are never removed.
        for (int i = this.Shape.Points.Count - 2; i > 0; i--)
        {
          var before = new Vector((Point)this.Shape.Points[i] - (Point)this.Shape.Points[i - 1]);
          var after = new Vector((Point)this.Shape.Points[i + 1] - (Point)this.Shape.Points[i]);
          // A zero angle between the incoming and outgoing legs means the point lies on a straight
          // run.
          if (Compare.ZR(before.GetAngleBetween(after) * Constants.RAD_TO_DEG))
          {
            this.Shape.Points.RemoveAt(i);
            // Radius i - 1 belongs to point i. The radius is kept when fewer radii exist.
            if (this.BendingRadiuses.Count > i - 1)
              this.BendingRadiuses.RemoveAt(i - 1);
          }
        }
      }
    }
  }
}
