// Stand-in for Tekla Structures: the Tekla.Structures.Geometry3d types that NortaRel calls, with their math done for real.
using System;
using System.Collections;

namespace Tekla.Structures.Geometry3d
{
    public partial class Point
    {
        public const double EPSILON_SQUARED = 1e-6;
        public double X, Y, Z;

        public Point() { }
        public Point(double x, double y) : this(x, y, 0) { }
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point(Point p) : this(p.X, p.Y, p.Z) { }

        public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point operator *(Point a, double d) => new Point(a.X * d, a.Y * d, a.Z * d);

        public static bool AreEqual(Point a, Point b) =>
            ReferenceEquals(a, b) || (!(a is null) && !(b is null) && Distance.PointToPoint(a, b) * Distance.PointToPoint(a, b) < EPSILON_SQUARED);

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
        public override bool Equals(object obj) => obj is Point p && AreEqual(this, p);
        public override int GetHashCode() => 0;
    }

    public partial class Vector : Point
    {
        public Vector() { }
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(Point p) : base(p) { }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double Normalize() => Normalize(1.0);
        public double Normalize(double length)
        {
            double l = GetLength();
            if (l == 0) return 0;
            X *= length / l; Y *= length / l; Z *= length / l;
            return length;
        }
        public Vector GetNormal() { var v = new Vector(this); v.Normalize(); return v; }
        public Vector Cross(Vector v) => Cross(this, v);
        public static Vector Cross(Vector a, Vector b) => new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public double Dot(Vector v) => Dot(this, v);
        public static double Dot(Vector a, Vector b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public double GetAngleBetween(Vector v)
        {
            double l = GetLength() * v.GetLength();
            if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, Dot(v) / l)));
        }
        public static Vector operator *(Vector a, double d) => new Vector(a.X * d, a.Y * d, a.Z * d);
        public static Vector operator *(double d, Vector a) => a * d;
        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public partial class LineSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public LineSegment() { Point1 = new Point(); Point2 = new Point(); }
        public LineSegment(Point p1, Point p2) { Point1 = p1; Point2 = p2; }
        public double Length() => Distance.PointToPoint(Point1, Point2);
        public override string ToString() => Point1 + " - " + Point2;
    }

    public partial class Line
    {
        public Point Origin { get; set; }
        public Vector Direction { get; set; }
        public Line(Point p1, Point p2) { Origin = new Point(p1); Direction = new Vector(p2 - p1); }
        public Line(Point origin, Vector direction) { Origin = new Point(origin); Direction = new Vector(direction); }
        public Line(LineSegment segment) : this(segment.Point1, segment.Point2) { }
    }

    public partial class CoordinateSystem
    {
        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }
        public CoordinateSystem() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }
    }

    public partial class GeometricPlane
    {
        public Point Origin { get; set; }
        public Vector Normal { get; set; }
        public GeometricPlane() : this(new Point(), new Vector(0, 0, 1)) { }
        public GeometricPlane(Point origin, Vector normal) { Origin = origin; Normal = normal; }
        public GeometricPlane(Point origin, Vector axisX, Vector axisY) : this(origin, Vector.Cross(axisX, axisY)) { }
        public GeometricPlane(CoordinateSystem cs) : this(cs.Origin, cs.AxisX, cs.AxisY) { }
        public Vector GetNormal() => Normal.GetNormal();
    }

    public partial class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    /// <summary>A 4x3 transformation: rows 0..2 the images of the axes, row 3 the translation.</summary>
    public partial class Matrix
    {
        private readonly double[,] m = new double[4, 3];
        public Matrix() { m[0, 0] = m[1, 1] = m[2, 2] = 1; }
        public double this[int row, int column] { get => m[row, column]; set => m[row, column] = value; }

        public Point Transform(Point p) => new Point(
            p.X * m[0, 0] + p.Y * m[1, 0] + p.Z * m[2, 0] + m[3, 0],
            p.X * m[0, 1] + p.Y * m[1, 1] + p.Z * m[2, 1] + m[3, 1],
            p.X * m[0, 2] + p.Y * m[1, 2] + p.Z * m[2, 2] + m[3, 2]);

        public Matrix GetTranspose()
        {
            var r = new Matrix();
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) r[i, j] = m[j, i];
            return r;
        }
    }

    public static partial class MatrixFactory
    {
        /// <summary>Local coordinates of the system given to global ones.</summary>
        public static Matrix FromCoordinateSystem(CoordinateSystem cs)
        {
            Vector x = cs.AxisX.GetNormal();
            Vector z = Vector.Cross(cs.AxisX, cs.AxisY).GetNormal();
            Vector y = Vector.Cross(z, x);
            var r = new Matrix();
            Vector[] axes = { x, y, z };
            for (int i = 0; i < 3; i++) { r[i, 0] = axes[i].X; r[i, 1] = axes[i].Y; r[i, 2] = axes[i].Z; }
            r[3, 0] = cs.Origin.X; r[3, 1] = cs.Origin.Y; r[3, 2] = cs.Origin.Z;
            return r;
        }

        /// <summary>Global coordinates to the local ones of the system given.</summary>
        public static Matrix ToCoordinateSystem(CoordinateSystem cs)
        {
            Matrix from = FromCoordinateSystem(cs);
            Matrix r = from.GetTranspose();
            Point t = r.Transform(cs.Origin);
            r[3, 0] = -t.X; r[3, 1] = -t.Y; r[3, 2] = -t.Z;
            return r;
        }

        /// <summary>Turns clockwise about the axis, seen from its tip (the sense RebarInfo's frames rely on).</summary>
        public static Matrix Rotate(double angle, Vector axis)
        {
            Vector u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix();
            double[,] rot =
            {
                { t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y },
                { t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X },
                { t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c }
            };
            for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) r[i, j] = rot[i, j];
            return r;
        }
    }

    public static partial class Distance
    {
        public static double PointToPoint(Point a, Point b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        public static double PointToLineSegment(Point p, LineSegment s)
        {
            Vector d = new Vector(s.Point2 - s.Point1);
            double l2 = Vector.Dot(d, d);
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, Vector.Dot(new Vector(p - s.Point1), d) / l2));
            return PointToPoint(p, s.Point1 + d * t);
        }
        public static double PointToPlane(Point p, GeometricPlane plane) => Math.Abs(Vector.Dot(new Vector(p - plane.Origin), plane.GetNormal()));
    }

    public static partial class Projection
    {
        public static Point PointToPlane(Point p, GeometricPlane plane)
        {
            Vector n = plane.GetNormal();
            return p - n * Vector.Dot(new Vector(p - plane.Origin), n);
        }
    }

    public static partial class Parallel
    {
        private const double AngleTolerance = 1e-6;
        public static bool VectorToVector(Vector a, Vector b) => VectorToVector(a, b, AngleTolerance);
        public static bool VectorToVector(Vector a, Vector b, double tolerance)
        {
            double angle = a.GetAngleBetween(b);
            return angle <= tolerance || Math.PI - angle <= tolerance;
        }
        public static bool VectorToPlane(Vector v, GeometricPlane plane) => Math.Abs(Math.PI / 2 - v.GetAngleBetween(plane.Normal)) <= AngleTolerance;
        public static bool LineToPlane(Line line, GeometricPlane plane) => VectorToPlane(line.Direction, plane);
        public static bool PlaneToPlane(GeometricPlane a, GeometricPlane b) => VectorToVector(a.Normal, b.Normal);
    }

    public static partial class Intersection
    {
        /// <summary>The shortest segment between two lines; null when they are parallel.</summary>
        public static LineSegment LineToLine(Line a, Line b)
        {
            Vector u = a.Direction, v = b.Direction, w = new Vector(a.Origin - b.Origin);
            double aa = Vector.Dot(u, u), bb = Vector.Dot(u, v), cc = Vector.Dot(v, v), d = Vector.Dot(u, w), e = Vector.Dot(v, w);
            double den = aa * cc - bb * bb;
            if (Math.Abs(den) <= 1e-12 * aa * cc) return null;
            double s = (bb * e - cc * d) / den, t = (aa * e - bb * d) / den;
            return new LineSegment(a.Origin + u * s, b.Origin + v * t);
        }

        public static Point LineToPlane(Line line, GeometricPlane plane)
        {
            double den = Vector.Dot(line.Direction, plane.Normal);
            if (Math.Abs(den) < 1e-12) return null;
            double t = Vector.Dot(new Vector(plane.Origin - line.Origin), plane.Normal) / den;
            return line.Origin + line.Direction * t;
        }

        public static Point LineSegmentToPlane(LineSegment s, GeometricPlane plane)
        {
            Vector d = new Vector(s.Point2 - s.Point1);
            double den = Vector.Dot(d, plane.Normal);
            if (Math.Abs(den) < 1e-12) return null;
            double t = Vector.Dot(new Vector(plane.Origin - s.Point1), plane.Normal) / den;
            return t < -1e-9 || t > 1 + 1e-9 ? null : s.Point1 + d * t;
        }

        public static Line PlaneToPlane(GeometricPlane a, GeometricPlane b)
        {
            Vector dir = Vector.Cross(a.Normal, b.Normal);
            if (dir.GetLength() < 1e-12) return null;
            Vector inA = Vector.Cross(dir, a.Normal);
            Point p = LineToPlane(new Line(a.Origin, inA), b);
            return new Line(p, dir);
        }
    }
}
