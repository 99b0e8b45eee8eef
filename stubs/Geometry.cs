// Stand-in for the AlveFen framework's geometry (AlveFen.Common.Geometry), written from the product's calls;
// not the maker's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    public struct DoublePoint : IEquatable<DoublePoint>
    {
        public DoublePoint(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public bool Equals(DoublePoint other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is DoublePoint p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public static bool operator ==(DoublePoint a, DoublePoint b) => a.Equals(b);
        public static bool operator !=(DoublePoint a, DoublePoint b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0};{1}", X, Y);
        public static DoublePoint Parse(string s)
        {
            var parts = s.Split(';').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new DoublePoint(parts[0], parts[1]);
        }
    }

    public class DoubleLine
    {
        readonly DoublePoint start, end;
        public DoubleLine(DoublePoint start, DoublePoint end) { this.start = start; this.end = end; }
        public DoublePoint Centroid => new DoublePoint((start.X + end.X) / 2, (start.Y + end.Y) / 2);
    }

    public enum SizeUnitId { Millimeter, Centimeter, Decimeter, Meter, Kilometer }

    public class SizeUnit
    {
        static readonly double[] meters = { 0.001, 0.01, 0.1, 1, 1000 };
        SizeUnit(SizeUnitId id) { Id = id; }
        public SizeUnitId Id { get; }
        /// <summary>The length of one unit in meters.</summary>
        public double Meters => meters[(int)Id];
        public static SizeUnit GetSizeUnitById(SizeUnitId id) => new SizeUnit(id);
        public override string ToString() => Id.ToString();
    }

    public static class GeometryExtensions
    {
        static double Factor(SizeUnitId from, SizeUnitId to) => SizeUnit.GetSizeUnitById(from).Meters / SizeUnit.GetSizeUnitById(to).Meters;

        static IEnumerable<(DoublePoint a, DoublePoint b)> Edges(IList<DoublePoint> p) => p.Select((a, i) => (a, p[(i + 1) % p.Count]));

        static double SignedArea(IList<DoublePoint> p) => Edges(p).Sum(e => e.a.X * e.b.Y - e.b.X * e.a.Y) / 2;

        public static double GetArea(this IEnumerable<DoublePoint> points, SizeUnitId from, SizeUnitId to) =>
            Math.Abs(SignedArea(points.ToList())) * Math.Pow(Factor(from, to), 2);

        public static double GetVolume(this IEnumerable<DoublePoint> points, double depth, SizeUnitId from, SizeUnitId to) =>
            Math.Abs(SignedArea(points.ToList())) * depth * Math.Pow(Factor(from, to), 3);

        public static double GetPerimeter(this IEnumerable<DoublePoint> points, SizeUnitId from, SizeUnitId to)
        {
            var p = points.ToList();
            return p.Count < 2 ? 0 : Edges(p).Sum(e => Math.Sqrt(Math.Pow(e.b.X - e.a.X, 2) + Math.Pow(e.b.Y - e.a.Y, 2))) * Factor(from, to);
        }

        /// <summary>At least 3 distinct points (rounded to decimals), and no two edges crossing.</summary>
        public static bool IsValid(this IEnumerable<DoublePoint> points, int decimals)
        {
            var p = points.Select(q => new DoublePoint(Math.Round(q.X, decimals), Math.Round(q.Y, decimals))).ToList();
            if (p.Distinct().Count() < 3) return false;
            var e = Edges(p).ToList();
            for (int i = 0; i < e.Count; i++)
                for (int j = i + 2; j < e.Count; j++)
                    if (!(i == 0 && j == e.Count - 1) && Cross(e[i].a, e[i].b, e[j].a, e[j].b)) return false;
            return true;
        }

        static double Side(DoublePoint a, DoublePoint b, DoublePoint c) => Math.Sign((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X));

        static bool Cross(DoublePoint a, DoublePoint b, DoublePoint c, DoublePoint d) =>
            Side(a, b, c) * Side(a, b, d) < 0 && Side(c, d, a) * Side(c, d, b) < 0;

        public static DoublePoint GetCentroid(this IEnumerable<DoublePoint> points)
        {
            var p = points.ToList();
            if (p.Count == 0) return default;
            double a = SignedArea(p);
            if (a == 0) return new DoublePoint(p.Average(q => q.X), p.Average(q => q.Y));
            return new DoublePoint(Edges(p).Sum(e => (e.a.X + e.b.X) * (e.a.X * e.b.Y - e.b.X * e.a.Y)) / (6 * a),
                                   Edges(p).Sum(e => (e.a.Y + e.b.Y) * (e.a.X * e.b.Y - e.b.X * e.a.Y)) / (6 * a));
        }

        public static DoublePoint ApplyRaster(this DoublePoint point, double raster) =>
            raster > 0 ? new DoublePoint(Math.Round(point.X / raster, MidpointRounding.AwayFromZero) * raster, Math.Round(point.Y / raster, MidpointRounding.AwayFromZero) * raster) : point;
    }
}
