// Poly2Tri 库的小型替代品（NuGet 上没有这个包）：只有插件调用的成员。
// P2T.Triangulate 用切耳法把简单多边形剖分成 n-2 个三角形，顺时针、逆时针都可以。
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
    public class TriangulationPoint
    {
        public double X { get; }
        public double Y { get; }

        public TriangulationPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y) : base(x, y) { }
    }

    public class DelaunayTriangle
    {
        public TriangulationPoint[] Points { get; }

        public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            Points = new[] { a, b, c };
        }
    }

    public class Polygon
    {
        internal readonly PolygonPoint[] points;

        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public Polygon(PolygonPoint[] points)
        {
            this.points = points;
        }
    }

    public class PointOnEdgeException : Exception
    {
        public PointOnEdgeException(string message) : base(message) { }
    }

    public static class P2T
    {
        /// <summary>
        /// Triangulates by ear clipping, so the triangles are not Delaunay despite the class name,
        /// unlike Poly2Tri's constrained Delaunay sweep. PointOnEdgeException is thrown for any
        /// polygon where no ear can be found or the last triangle is degenerate, not only for
        /// points lying on edges.
        /// </summary>
        public static void Triangulate(Polygon polygon)
        {
            List<PolygonPoint> rest = new List<PolygonPoint>(polygon.points);
            double area = 0;
            for (int i = 0; i < rest.Count; i++)
            {
                area += Cross(rest[i], rest[(i + 1) % rest.Count], rest[0]);
            }
            double orientation = Math.Sign(area);
            polygon.Triangles.Clear();
            while (rest.Count > 3)
            {
                int ear = FindEar(rest, orientation);
                if (ear < 0)
                {
                    throw new PointOnEdgeException("找不到可以切下的耳朵，多边形有重合点或自相交");
                }
                int n = rest.Count;
                polygon.Triangles.Add(new DelaunayTriangle(rest[(ear + n - 1) % n], rest[ear], rest[(ear + 1) % n]));
                rest.RemoveAt(ear);
            }
            if (rest.Count < 3 || Cross(rest[0], rest[1], rest[2]) * orientation <= 0)
            {
                throw new PointOnEdgeException("多边形退化，无法三角形化");
            }
            polygon.Triangles.Add(new DelaunayTriangle(rest[0], rest[1], rest[2]));
        }

        // 顶点 i 是凸的，且其它顶点都不在三角形 (i-1, i, i+1) 之内（含边上）时就是耳朵
        private static int FindEar(List<PolygonPoint> pts, double orientation)
        {
            int n = pts.Count;
            for (int i = 0; i < n; i++)
            {
                PolygonPoint a = pts[(i + n - 1) % n], b = pts[i], c = pts[(i + 1) % n];
                if (Cross(a, b, c) * orientation <= 0)
                {
                    continue;
                }
                bool empty = true;
                foreach (PolygonPoint p in pts)
                {
                    if (p != a && p != b && p != c && Cross(a, b, p) * orientation >= 0
                        && Cross(b, c, p) * orientation >= 0 && Cross(c, a, p) * orientation >= 0)
                    {
                        empty = false;
                        break;
                    }
                }
                if (empty)
                {
                    return i;
                }
            }
            return -1;
        }

        private static double Cross(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
        }
    }
}
