/*
 * Uses xUnit to check how AsunshineTools.calJsonString turns buildings added with the Cad helper
 * into json, and how a Polyline with bulges reports its area. Each json test opens a fresh drawing
 * first, then checks the return code, the shift and grid corner written back into
 * ASunshineParameters, and the points, roof triangles and grid size in the json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json.Linq;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>楼块到 json：返回码、移动坐标、方向、屋顶三角形和网格；多段线的面积</summary>
    public class CalJsonStringTests
    {
        /// <summary>
        /// Each row gives a footprint width and depth, a grid span and the return code expected for
        /// them; a refused call must leave json as an empty string, not null.
        /// </summary>
        [Theory]
        [InlineData(3100, 10, 1, 1)]
        [InlineData(10, 3100, 1, 2)]
        [InlineData(10, 10, 29, 3)]
        [InlineData(40, 10, 30, 4)]
        public void RefusesSitesOver3KmAndGridsTooCoarseForTheSite(double width, double depth, int span, int code)
        {
            Cad.NewDocument();
            ObjectId id = Cad.AddBuilding(0, 10, 0, 0, width, 0, width, depth, 0, depth);

            Assert.Equal(code, AsunshineTools.calJsonString(new ASunshineParameters { least_span = span }, new List<ObjectId> { id }, out string json));
            Assert.Equal("", json);
        }

        [Fact]
        public void MovesReversesAndTriangulatesAClockwiseBuilding()
        {
            Cad.NewDocument();
            // 顺时针的 L 形，最后一个点重复第一个点
            ObjectId id = Cad.AddBuilding(5, 20, 1000, 2000, 1000, 2010, 1006, 2010, 1006, 2004, 1012, 2004, 1012, 2000, 1000, 2000);
            ASunshineParameters asp = new ASunshineParameters { least_span = 1, least_time = 1, ss_mode = "真太阳时" };

            Assert.Equal(0, AsunshineTools.calJsonString(asp, new List<ObjectId> { id }, out string json));

            // After the shift by (1000, 2000) the footprint is 12 by 10, and the grid corner is at
            // -9. With span 1 the grid then has 12 + 18 + 1 = 31 columns and 10 + 18 + 1 = 29
            // rows.
            Assert.Equal(new[] { 1000, 2000, -9, -9 }, new[] { asp.totalMoveX, asp.totalMoveY, asp.left_down_x, asp.left_down_y });
            JObject root = JObject.Parse(json);
            JToken building = root["buildings"][0];
            // The points come back counter-clockwise, with the repeated closing point dropped,
            // which leaves six. Replace strips the ".0" that the doubles print with.
            Assert.Equal("[[12,0],[12,4],[6,4],[6,10],[0,10],[0,0]]",
                building["points"].ToString(Newtonsoft.Json.Formatting.None).Replace(".0", ""));
            // Six points split into 6 - 2 = 4 triangles, and each triangle indexes into those six
            // points.
            Assert.Equal(4, building["roofindexes"].Count());
            Assert.All(building["roofindexes"].SelectMany(t => t), i => Assert.InRange((int)i, 0, 5));
            Assert.Equal(5.0, (double)building["bh"]);
            Assert.Equal(20.0, (double)building["lh"]);
            Assert.Equal(31, (int)root["site_info"]["site_grid_x_num"]);
            Assert.Equal(29, (int)root["site_info"]["site_grid_y_num"]);
        }

        [Fact]
        public void ABuildingThatCannotBeTriangulatedGetsNoRoofAndAMessage()
        {
            Cad.NewDocument();
            // The three points lie on one line, so there is no area to split into triangles.
            ObjectId id = Cad.AddBuilding(0, 10, 0, 0, 5, 0, 10, 0);
            string json = null;

            string output = Cad.Output(() => AsunshineTools.calJsonString(new ASunshineParameters { least_span = 1 }, new List<ObjectId> { id }, out json));

            Assert.Contains("三角形化失败", output);
            Assert.Empty(JObject.Parse(json)["buildings"][0]["roofindexes"]);
        }

        [Fact]
        public void AreaCountsTheArcsOfBulgesAndTheClosingArcOnlyWhenClosed()
        {
            // 边长 2 的正方形，第 0、1 段和封口段是向外的半圆
            Polyline pl = new Polyline { Closed = true };
            double[] bulges = { 1, 1, 0, 1 };
            Point2d[] corners = { new Point2d(0, 0), new Point2d(2, 0), new Point2d(2, 2), new Point2d(0, 2) };
            for (int i = 0; i < 4; i++)
            {
                pl.AddVertexAt(i, corners[i], bulges[i], 0, 0);
            }

            // A bulge of 1 on a side of length 2 adds a half circle of radius 1, which is π/2.
            // When closed, sides 0, 1 and 3 add 1.5π to the square's 4; when open, the closing
            // side 3 is dropped, which leaves π.
            Assert.Equal(4 + 1.5 * Math.PI, pl.GetArea(), 9);
            pl.Closed = false;
            Assert.Equal(4 + Math.PI, pl.GetArea(), 9);
        }
    }
}
