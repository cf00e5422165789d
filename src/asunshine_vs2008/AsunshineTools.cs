/*
 * Bridges an AutoCAD drawing and an external sunshine calculation: building polylines go out as
 * JSON, and the returned sunshine counts come back as coloured hour:minute labels in model space.
 * calJsonString shifts all coordinates by a rounded offset and fixes the grid origin, storing both
 * in the shared ASunshineParameters object; the four drawing methods add that offset back, so they
 * need the same object after calJsonString has run. The analysis settings can be stored in, and
 * read back from, the drawing's named objects dictionary as a positional Xrecord. A base64 JSON
 * file beside the assembly keeps a user name, a password hash, daily and total calculation
 * counters, the machine's MAC address and the last date.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Poly2Tri;
using System.Reflection;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections;
using Autodesk.AutoCAD.Colors;
using System.Net.NetworkInformation;

[assembly: CommandClass(typeof(asunshine_vs2008.AsunshineTools))]
namespace asunshine_vs2008
{
    /// <summary>
    /// Holds only static members; the CommandClass attribute above registers this type so AutoCAD
    /// looks here for the deleteSunshineLayer command.
    /// </summary>
    class AsunshineTools
    {
        /// <summary>
        /// Single layer name shared by every text label drawn below and by the delete command, so
        /// renaming it here moves both.
        /// </summary>
        public static string sunshineLayerName = "_rizhao";
        /// <summary>
        /// Tolerance for treating two coordinates as equal: used to drop repeated polyline vertices
        /// and to map triangulated points back to their input index.
        /// </summary>
        public static double EPSILON = 0.0000001;
        /// <summary>
        /// Folder of the loaded plugin assembly, resolved once when the class is first used.
        /// </summary>
        public static string currentExeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Settings file read and rewritten by getUPTTM, setUP and calTimesPlusOne; it holds
        /// base64-encoded JSON text, not a loadable assembly.
        /// </summary>
        public static string base64SettingFilePath = currentExeDir + "\\local.dll";

        // 以下静态的两个函数经过了测试，适合创建图层和文字样式
        public static ObjectId CreateSunshineLayer(string layname)
        {
            // Idempotent: returns the id of the existing layer, or creates it. It starts its own
            // transaction, which nests inside any transaction the caller already has open on the
            // same database.
            ObjectId returnLayId;
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            // Opened for write even when the layer already exists, so the Add below needs no
            // reopen.
            LayerTable acLyrTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
            if (acLyrTbl.Has(layname))
            {
                returnLayId = acLyrTbl[layname];

            }
            else
            {
                // Create our new layer table record...
                LayerTableRecord acLyrTblRec = new LayerTableRecord();
                // ... and set its properties
                acLyrTblRec.Name = layname;
                // New layers get index 2 of the AutoCAD Color Index; an existing layer keeps its
                // colour.
                acLyrTblRec.Color = Color.FromColorIndex(ColorMethod.ByAci, 2);
                // Add the new layer to the layer table
                returnLayId = acLyrTbl.Add(acLyrTblRec);
                // Registers the new record with the transaction; without it the record would not
                // be tied to the transaction and its commit.
                tr.AddNewlyCreatedDBObject(acLyrTblRec, true);
            }
            // Save the changes and dispose of the transaction
            tr.Commit();
            // Disposal after Commit ends this transaction; when nested, the changes become final
            // only when the outer transaction commits.
            tr.Dispose();
            return returnLayId;

        }

        /// <summary>
        /// Command that erases every entity on the sunshine layer and then the layer itself,
        /// returning a message string that describes the outcome.
        /// </summary>
        [CommandMethod("deleteSunshineLayer")]
        public static string deleteSunshineLayer()
        {
            // The document is needed only for the Regen at the end.
            Document acdoc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;

            // Every early return leaves the using block without Commit, so the transaction is
            // aborted and nothing is erased.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable acLyrTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // Nothing to delete: reports that the layer is missing.
                if (!acLyrTbl.Has(sunshineLayerName))
                {
                    return "日照图层 '" + sunshineLayerName + "' 不存在。";
                }
                try
                {
                    ObjectId layerId = acLyrTbl[sunshineLayerName];
                    // AutoCAD cannot erase the current layer, so the command stops with a message
                    // before touching any entity.
                    if (db.Clayer == layerId)//需先设置当前图层为其它图层
                    {
                        return "日照图层是当前图层，不可删除。";
                    }
                    LayerTableRecord layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForWrite);
                    // A locked layer blocks changes to its entities, so it is unlocked before the
                    // erase loop.
                    layer.IsLocked = false;

                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Visits every block table record: model space, paper space layouts and block
                    // definitions. Entities on the layer inside block definitions are removed too.
                    foreach (ObjectId btrId in bt)
                    {
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                        foreach (ObjectId entId in btr)
                        {
                            // Opened read-only first, so only the matching entities pay for a
                            // write open.
                            Entity ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);
                            if (ent.Layer == sunshineLayerName)
                            {
                                // Switches the read-opened entity to write mode, which Erase
                                // requires.
                                ent.UpgradeOpen();
                                ent.Erase();
                            }
                        }
                    }
                    // The layer goes last, after no entity on it remains.
                    layer.Erase();
                    // Redraws the view so the erased labels disappear at once.
                    acdoc.Editor.Regen();
                    tr.Commit();
                    return "日照图层 '" + sunshineLayerName + "' 已经删除。";
                }
                catch (System.Exception ex)
                {
                    // Any failure returns the message text, and the uncommitted transaction rolls
                    // back every erase done so far.
                    return "Error: " + ex.Message;
                }
            }
        }

        public static ObjectId CreateTextStyle(string textStyleName, string shxName)
        {
            // Same create-or-return pattern as CreateSunshineLayer, applied to the text style
            // table.
            ObjectId returnTextStyleId;
            Database db = HostApplicationServices.WorkingDatabase;
            Transaction tr = db.TransactionManager.StartTransaction();
            TextStyleTable acTxtTbl = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
            if (acTxtTbl.Has(textStyleName))
            {
                returnTextStyleId = acTxtTbl[textStyleName];

            }
            else
            {
                // Create our new text style table record...
                TextStyleTableRecord acTxtTblRec = new TextStyleTableRecord();
                // ... and set its properties
                acTxtTblRec.FileName = shxName;
                acTxtTblRec.Name = textStyleName;
                // Add the new text style to the text style table
                returnTextStyleId = acTxtTbl.Add(acTxtTblRec);
                // Required so the new style record commits with the transaction.
                tr.AddNewlyCreatedDBObject(acTxtTblRec, true);
            }
            // Save the changes and dispose of the transaction
            tr.Commit();
            tr.Dispose();
            return returnTextStyleId;

        }

        /// <summary>
        /// 修改Dwg文件中的日照分析的参数
        /// </summary>
        /// <param name="asp"></param>
        public static void updateDwgASunshineParameters(ASunshineParameters asp)
        {
            // Writes all analysis settings as one Xrecord under the key "ASunshineParameters".
            // getDwgASunshineParameters reads it back by position, so the order of values here and
            // the indices there must change together.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // 设置dictionary的代码
            using (DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary dct = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                    // Twenty values in fixed order; version comes first so a reader can reject a
                    // record of another layout before indexing the rest.
                    Xrecord xRecord = new Xrecord
                    {
                        Data = new ResultBuffer(new TypedValue((int)DxfCode.Int32, asp.version),
                                                new TypedValue((int)DxfCode.Text, asp.last_set_time),
                                                new TypedValue((int)DxfCode.Bool, asp.is_user_define_site),
                                                new TypedValue((int)DxfCode.Int32, asp.province),
                                                new TypedValue((int)DxfCode.Int32, asp.city),
                                                new TypedValue((int)DxfCode.Real, asp.longitude),
                                                new TypedValue((int)DxfCode.Real, asp.latitude),
                                                new TypedValue((int)DxfCode.Int32, asp.season),
                                                new TypedValue((int)DxfCode.Text, asp.ss_mode),
                                                new TypedValue((int)DxfCode.Int32, asp.min_angle),
                                                new TypedValue((int)DxfCode.Int32, asp.min_time),
                                                new TypedValue((int)DxfCode.Int32, asp.least_span),
                                                new TypedValue((int)DxfCode.Int32, asp.least_time),
                                                new TypedValue((int)DxfCode.Real, asp.calHigh),
                                                new TypedValue((int)DxfCode.Int32, asp.planAndLine), 
                                                new TypedValue((int)DxfCode.Int32, asp.reserved_int_1),
                                                new TypedValue((int)DxfCode.Int32, asp.reserved_int_2),
                                                new TypedValue((int)DxfCode.Real, asp.reserved_float_1),
                                                new TypedValue((int)DxfCode.Real, asp.reserved_float_2),
                                                new TypedValue((int)DxfCode.Text, asp.reserved_string_1))
                    };
                    // SetAt stores the new Xrecord under the key, replacing any entry already
                    // stored there.
                    dct.SetAt("ASunshineParameters", xRecord);
                    // The new Xrecord must be registered with the transaction, or it would not be
                    // committed with the dictionary change.
                    tr.AddNewlyCreatedDBObject(xRecord, true);

                    // Committed inside the document lock, which is released by the outer using.
                    tr.Commit();
                }
            }
        }
        /// <summary>
        /// 读取Dwg文件中的日照分析的参数
        /// </summary>
        /// <returns></returns>
        public static ASunshineParameters getDwgASunshineParameters(int rightVersion)
        {
            // Returns null in two cases: no record exists, or the stored version differs from
            // rightVersion. Otherwise it returns a new object filled from positions 0–19, matching
            // the write order in updateDwgASunshineParameters.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ASunshineParameters asp = new ASunshineParameters();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Only read here; the write open mode has no effect because nothing is changed.
                DBDictionary dct = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite) as DBDictionary;
                if (dct.Contains("ASunshineParameters"))
                {
                    ObjectId ASunshineParametersId = dct.GetAt("ASunshineParameters");
                    Xrecord xRecord = tr.GetObject(ASunshineParametersId, OpenMode.ForRead) as Xrecord;
                    TypedValue[] tv = xRecord.Data.AsArray();
                    // Version check runs before any other index is read, so a record with a
                    // different layout is never parsed.
                    int ver = (int)tv[0].Value;
                    // Returning here leaves the transaction uncommitted; nothing was modified, so
                    // that is harmless.
                    if (rightVersion != ver) { return null; }

                    asp.version = ver;
                    asp.last_set_time = (string)tv[1].Value;
                    // Convert.ToBoolean accepts whichever numeric type the Bool entry comes back
                    // as.
                    asp.is_user_define_site = Convert.ToBoolean(tv[2].Value);
                    asp.province = (int)tv[3].Value;
                    asp.city = (int)tv[4].Value;
                    // Real entries come back as double and are narrowed to float here; the same
                    // applies to indices 13, 17 and 18.
                    asp.longitude = Convert.ToSingle(tv[5].Value);
                    asp.latitude = Convert.ToSingle(tv[6].Value);
                    asp.season = (int)tv[7].Value;
                    asp.ss_mode = (string)tv[8].Value;
                    asp.min_angle = (int)tv[9].Value;
                    asp.min_time = (int)tv[10].Value;
                    asp.least_span = (int)tv[11].Value;
                    asp.least_time = (int)tv[12].Value;

                    asp.calHigh = Convert.ToSingle(tv[13].Value);
                    asp.planAndLine = (int)tv[14].Value;
                    asp.reserved_int_1 = (int)tv[15].Value;

                    asp.reserved_int_2 = (int)tv[16].Value;
                    asp.reserved_float_1 = Convert.ToSingle(tv[17].Value);
                    asp.reserved_float_2 = Convert.ToSingle(tv[18].Value);
                    asp.reserved_string_1 = (string)tv[19].Value;
                }
                else
                {
                    // No stored record: callers must handle null as well as a version mismatch.
                    asp = null;
                }
            }
            // The offsets and grid origin set by calJsonString are not part of this record, so the
            // returned object carries defaults for them.
            return asp;
        }



        /// <summary>
        /// 获取数组中指定类型的对象
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static ObjectId[] OnlyOfClass(ObjectId[] ids, RXClass c)
        {
            // Compares for exact class identity, so objects of derived classes are not returned.
            return ids.Where(id => id.ObjectClass == c).ToArray();
        }



        /// <summary>
        /// 派生到json后的规则，小于命令值的x，y用令最小横坐标为最小横坐标+命令值，最小纵坐标为最小纵坐标+命令值，这样
        /// 再派生到网格时，0，0坐标可以和现实重合
        /// </summary>
        /// <param name="asp"></param>
        /// <param name="plineOIds"></param>
        /// <param name="returnJsonString"></param>
        /// <returns></returns>
        public static int calJsonString(ASunshineParameters asp, List<ObjectId> plineOIds, out string returnJsonString)
        {
            // Set first so every early return leaves an empty string in the out parameter.
            returnJsonString = "";
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = doc.Editor;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Transaction tr;
                // Bounding box of all vertices and the vertical range of all polylines; seeded
                // from the first polyline so a zero start value cannot win the comparisons.
                double rightTopXMax = 0, rightTopYMax = 0, leftDownXMin = 0, leftDownYMin = 0, lowestZMin = 0, highestZMax = 0;

                // 开始事务
                tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    // plineOIds must hold at least one id, since index 0 is read unconditionally.
                    Polyline pL = tr.GetObject(plineOIds[0], OpenMode.ForWrite) as Polyline;
                    if (pL != null)
                    {
                        Point2d pt2d = pL.GetPoint2dAt(0);
                        rightTopXMax = pt2d.X; leftDownXMin = pt2d.X;
                        rightTopYMax = pt2d.Y; leftDownYMin = pt2d.Y;
                        lowestZMin = pL.Elevation;
                        // Top of a building is its elevation plus its extrusion thickness.
                        highestZMax = pL.Elevation + pL.Thickness;
                    }
                    foreach (
                    ObjectId plineOId
                    in plineOIds)
                    {
                        Polyline polyline = tr.GetObject(plineOId, OpenMode.ForWrite) as Polyline;
                        if (lowestZMin > polyline.Elevation)
                        {
                            lowestZMin = polyline.Elevation;
                        }
                        // highestZMax ends as the highest top of all buildings and becomes the
                        // site's roofElevationHighest.
                        if (highestZMax < polyline.Elevation + polyline.Thickness)
                        {
                            highestZMax = polyline.Elevation + polyline.Thickness;
                        }
                        List<Point2d> pts = new List<Point2d>();
                        if (polyline != null)
                        {
                            // Open the Polyline vertices.
                            int n = polyline.NumberOfVertices;
                            // For each vertex in the polyline, ...
                            for (int i = 0; i < n; ++i)
                            {
                                // Retrieve its X and Y values....
                                Point2d pt2d = polyline.GetPoint2dAt(i);
                                pts.Add(pt2d);

                            }
                        }
                        // Widens the box with every vertex; the result is the raw extent in
                        // drawing units before any shift.
                        foreach (Point2d pt in pts)
                        {
                            if (leftDownXMin > pt.X)
                            {
                                leftDownXMin = pt.X;
                            }
                            if (rightTopXMax < pt.X)
                            {
                                rightTopXMax = pt.X;
                            }
                            if (leftDownYMin > pt.Y)
                            {
                                leftDownYMin = pt.Y;
                            }
                            if (rightTopYMax < pt.Y)
                            {
                                rightTopYMax = pt.Y;
                            }
                        }
                        // End of for loop
                    }
                    // End of for loop
                    tr.Commit();
                }

                //分析最大最小x，y之间差值是否大于3km，大于则返回1或2，给产生相应的相应的提示
                int totalMoveXm = ((int)((rightTopXMax + leftDownXMin) / 2.0 / 10) * 10);
                asp.totalMoveX = totalMoveXm;
                int totalMoveYm = ((int)((rightTopYMax + leftDownYMin) / 2.0 / 10) * 10);
                asp.totalMoveY = totalMoveYm;
                // Grid corners in the shifted frame, padded by 9 and rounded inward to whole
                // units. Example: xmin 1003, xmax 1057, offset 1030 gives ceil(-36) = -36 and
                // floor(36) = 36.
                double left_down_x = Math.Ceiling(leftDownXMin - totalMoveXm - 10 + 1);
                double left_down_y = Math.Ceiling(leftDownYMin - totalMoveYm - 10 + 1);
                double right_top_x = Math.Floor(rightTopXMax - totalMoveXm + 10 - 1);
                double right_top_y = Math.Floor(rightTopYMax - totalMoveYm + 10 - 1);
                // Stored on asp before the size checks, so these fields and the offsets change
                // even when a nonzero code is returned.
                asp.left_down_x = Convert.ToInt32(left_down_x);
                asp.left_down_y = Convert.ToInt32(left_down_y);

                // The 3000-unit limit applies to the raw extent without padding. Code 1 means too
                // wide and code 2 too tall; both return before any JSON is built.
                if ((rightTopXMax - leftDownXMin) > 3000)
                {
                    return 1;
                }
                if ((rightTopYMax - leftDownYMin) > 3000)
                {
                    return 2;
                }
                // Grid columns = whole spans across the padded width plus one. Example: width 72
                // with least_span 5 gives 14 + 1 = 15. least_span must be nonzero.
                int sun_x_num = (int)((right_top_x - left_down_x) / asp.least_span) + 1;

                // Codes 3 and 4 mean the grid would have fewer than two points along x or y.
                if (sun_x_num < 2)
                {
                    return 3;
                }
                int sun_y_num = (int)((right_top_y - left_down_y) / asp.least_span) + 1;
                if (sun_y_num < 2)
                {
                    return 4;
                }


                // 生成json文件的过程


                JObject mainJsonObject = new JObject();
                // Key names, including their spelling, define the JSON layout; renaming any of
                // them changes the output document.
                JProperty calToleranceTime = new JProperty("time", asp.last_set_time);
                mainJsonObject.Add(calToleranceTime);


                JObject calParameters = new JObject();
                JProperty sun_mode_cal = new JProperty("ss_mode", asp.ss_mode);
                calParameters.Add(sun_mode_cal);
                // The boolean and all numeric settings are written as strings, the boolean
                // lowercased to "true" or "false".
                JProperty is_user_define_site = new JProperty("is_user_define_site", asp.is_user_define_site.ToString().ToLower());
                calParameters.Add(is_user_define_site);
                JProperty provinceCal = new JProperty("province", asp.province.ToString());
                calParameters.Add(provinceCal);
                JProperty cityCal = new JProperty("city", asp.city.ToString());
                calParameters.Add(cityCal);
                JProperty longitudeCal = new JProperty("longtitude", asp.longitude.ToString());
                calParameters.Add(longitudeCal);
                JProperty latitudeCal = new JProperty("latitude", asp.latitude.ToString());
                calParameters.Add(latitudeCal);
                JProperty seasonCal = new JProperty("season", asp.season.ToString());
                calParameters.Add(seasonCal);
                JProperty minAngleCal = new JProperty("min_angle", asp.min_angle.ToString());
                calParameters.Add(minAngleCal);
                JProperty minTimeCal = new JProperty("min_time", asp.min_time.ToString());
                calParameters.Add(minTimeCal);
                JProperty leastSpanCal = new JProperty("least_span", asp.least_span.ToString());
                calParameters.Add(leastSpanCal);
                JProperty leastTimeCal = new JProperty("least_time", asp.least_time.ToString());
                calParameters.Add(leastTimeCal);
                JProperty calHigh = new JProperty("cal_high", asp.calHigh.ToString());
                calParameters.Add(calHigh);
                JProperty planAndLineCal = new JProperty("plan_and_line", asp.planAndLine.ToString());
                calParameters.Add(planAndLineCal);
                JProperty calParas = new JProperty("sunshinepara", calParameters);
                mainJsonObject.Add(calParas);

                JArray buildingsArray = new JArray();

                // 开始事务
                tr = db.TransactionManager.StartTransaction();
                using (tr)
                {
                    // 将楼块线条取入 DBObjectCollection 中

                    {
                        // Numbering counts only buildings actually appended, because a skipped
                        // building leaves i unchanged.
                        int i = 0;
                        foreach (ObjectId plineOId in plineOIds)
                        {
                            JObject buildingObj = new JObject();
                            JProperty numPJ = new JProperty("number", i);
                            buildingObj.Add(numPJ);

                            // 获取二维polyline  每个楼块必须是createPolyline方法得出来

                            Polyline pl = tr.GetObject(plineOId, OpenMode.ForWrite) as Polyline;

                            // 获取楼块的经纬度范围
                            List<Point2d> pts = new List<Point2d>();

                            if (pl != null)
                            {
                                // 打开Polyline顶点。

                                int n = pl.NumberOfVertices;

                                // 对于polyline中的每个顶点... 
                                for (int j = 0; j < n; ++j)
                                {
                                    // 检索它的X、Y值....。

                                    Point2d pt2d = pl.GetPoint2dAt(j);

                                    // Drops a vertex equal, within EPSILON, to the one before it,
                                    // so repeated points never reach the triangulator.
                                    if (j > 0)
                                    {
                                        Point2d prevPt2d = pl.GetPoint2dAt(j - 1);
                                        // 输出有重复点?考虑pline线中不连续的点
                                        if (!((Math.Abs(prevPt2d.X - pt2d.X) < EPSILON) && (Math.Abs(prevPt2d.Y - pt2d.Y) < EPSILON)))
                                        {
                                            pts.Add(pt2d);
                                        }
                                    }
                                    else
                                    {
                                        pts.Add(pt2d);
                                    }
                                }
                                // End of for loop
                            }
                            //如果最后一个点和第一个点重复的话就删除最后一个点
                            Point2d firstPoint = pts[0];
                            Point2d lastPoint = pts[pts.Count - 1];
                            if ((Math.Abs(lastPoint.X - firstPoint.X) < EPSILON) && (Math.Abs(lastPoint.Y - firstPoint.Y) < EPSILON))
                            {
                                pts.RemoveAt(pts.Count - 1);
                            }
                            //如果建筑物是顺时针方向，则转换

                            if (IsClockwise(pts))
                            {
                                pts.Reverse();
                            }

                            //计算建筑中心
                            double cx = 0, cy = 0;
                            // The center is the plain average of the kept vertices, not the area
                            // centroid, then shifted by the offsets.
                            foreach (Point2d pt in pts)
                            {
                                cx += pt.X; cy += pt.Y;
                            }

                            double centx = cx / pts.Count - totalMoveXm;
                            double centy = cy / pts.Count - totalMoveYm;
                            JArray centerArray = new JArray();
                            centerArray.Add(centx);
                            centerArray.Add(centy);
                            JProperty buildingCenterPoint = new JProperty("center", centerArray);
                            buildingObj.Add(buildingCenterPoint);

                            //将建筑面积放入面积属性中
                            JProperty buildingArea = new JProperty("area", Convert.ToString(pl.Area));
                            buildingObj.Add(buildingArea);




                            JArray pointsP = new JArray();
                            foreach (Point2d item in pts)
                            {


                                JArray point = new JArray();
                                // Written in the same order as pts, which is the order poly2tri
                                // indexes, so roofindexes refer to positions in this points array.
                                point.Add(item.X - totalMoveXm);
                                point.Add(item.Y - totalMoveYm);
                                pointsP.Add(point);
                            }
                            JProperty buildingBoundary = new JProperty("points", pointsP);
                            buildingObj.Add(buildingBoundary);


                            //构建三角形化

                            List<int[]> outRoofTriangles = new List<int[]>();
                            try
                            {
                                // Returns index triples into pts; on a PointOnEdgeException or
                                // IOException it returns an empty list, and the building is still
                                // written with no roof triangles.
                                outRoofTriangles = poly2tri(pts);
                            }
                            catch (NullReferenceException e)
                            { ed.WriteMessage("\npline线无法被正确解析，ObjectID: " + plineOId.ToString() + "系统信息： " + e.Message); continue; }


                            JArray outRoofIndexes = new JArray();
                            foreach (int[] arr in outRoofTriangles)
                            {
                                JArray arrInJson = new JArray();
                                arrInJson.Add(arr[0]);
                                arrInJson.Add(arr[1]);
                                arrInJson.Add(arr[2]);
                                outRoofIndexes.Add(arrInJson);
                            }
                            JProperty buildingRoofIndexes = new JProperty("roofindexes", outRoofIndexes);
                            buildingObj.Add(buildingRoofIndexes);

                            // Base height is the higher of the polyline elevation and the
                            // configured calculation height.
                            double bottomHeight = pl.Elevation;
                            if (asp.calHigh > pl.Elevation)
                            {
                                bottomHeight = asp.calHigh;
                            }
                            JProperty buildingHeight = new JProperty("bh", bottomHeight);
                            buildingObj.Add(buildingHeight);

                            // Holds the same area string as "area".
                            JProperty buildingSingleArea = new JProperty("i", Convert.ToString(pl.Area)); // 单张对外面面积信息和总建筑面积一样
                            buildingObj.Add(buildingSingleArea);


                            //放入建筑物面信息，暂为1

                            int buildingFaceSum = 1;

                            // 放入建筑物厚度

                            double buildingThickness = pl.Thickness;


                            //放入建筑物面个数、厚度

                            JProperty buildingSumOFSingleArea = new JProperty("l", buildingFaceSum);
                            // The face count is always 1 and the thickness is the polyline's
                            // extrusion height.
                            buildingObj.Add(buildingSumOFSingleArea);

                            JProperty buildingThicknessJ = new JProperty("lh", buildingThickness);
                            buildingObj.Add(buildingThicknessJ);




                            //增加path 信息
                            buildingObj.Add(new JProperty("path", "None"));


                            //单个buildingobject放入建筑物数组中
                            buildingsArray.Add(buildingObj);
                            i += 1;
                        }
                    }

                    tr.Commit();
                }


                //放入建筑物数组
                mainJsonObject.Add(new JProperty("buildings", buildingsArray));


                //放入三维红线，暂未考虑红线
                JArray siteArray = new JArray();

                // One site record: the overall bounding box padded by 10 on each side, at the
                // lowest building elevation, with the highest building top alongside.
                JObject site = new JObject();

                JProperty roofEleHighest = new JProperty("roofElevationHighest", highestZMax);
                site.Add(roofEleHighest);

                JProperty classify = new JProperty("classify", "SITE");
                site.Add(classify);

                JProperty idIT = new JProperty("id", 0);
                site.Add(idIT);

                JProperty parentIdIT = new JProperty("parentId", -1);
                site.Add(parentIdIT);

                JProperty xH = new JProperty("h", lowestZMin);
                site.Add(xH);

                JArray outer_loop = new JArray();

                // Corners run counter-clockwise from lower left, so the triangles (0,1,2) and
                // (0,2,3) below split the rectangle along its diagonal.
                JArray out_loop_1 = new JArray();
                out_loop_1.Add(leftDownXMin - 10 - totalMoveXm);
                out_loop_1.Add(leftDownYMin - 10 - totalMoveYm);
                outer_loop.Add(out_loop_1);

                JArray out_loop_2 = new JArray();
                out_loop_2.Add(rightTopXMax + 10 - totalMoveXm);
                out_loop_2.Add(leftDownYMin - 10 - totalMoveYm);
                outer_loop.Add(out_loop_2);

                JArray out_loop_3 = new JArray();
                out_loop_3.Add(rightTopXMax + 10 - totalMoveXm);
                out_loop_3.Add(rightTopYMax + 10 - totalMoveYm);
                outer_loop.Add(out_loop_3);

                JArray out_loop_4 = new JArray();
                out_loop_4.Add(leftDownXMin - 10 - totalMoveXm);
                out_loop_4.Add(rightTopYMax + 10 - totalMoveYm);
                outer_loop.Add(out_loop_4);

                site.Add(new JProperty("outer_loop", outer_loop));


                JArray siteTriangleIndexes = new JArray();
                JArray siteTriangleIndexesItem1 = new JArray();
                siteTriangleIndexesItem1.Add(0);
                siteTriangleIndexesItem1.Add(1);
                siteTriangleIndexesItem1.Add(2);
                siteTriangleIndexes.Add(siteTriangleIndexesItem1);

                JArray siteTriangleIndexesItem2 = new JArray();
                siteTriangleIndexesItem2.Add(0);
                siteTriangleIndexesItem2.Add(2);
                siteTriangleIndexesItem2.Add(3);
                siteTriangleIndexes.Add(siteTriangleIndexesItem2);

                site.Add(new JProperty("siteTriangleIndexes", siteTriangleIndexes));


                siteArray.Add(site);

                mainJsonObject.Add(new JProperty("site_boundarys", siteArray));

                JObject siteInfo = new JObject();



                // Grid point counts and integer corner coordinates in the shifted frame; the
                // drawing methods rebuild the grid from the same origin stored in asp.
                siteInfo.Add(new JProperty("site_grid_x_num", sun_x_num));
                siteInfo.Add(new JProperty("site_grid_y_num", sun_y_num));
                JArray siteLDFloor = new JArray();
                siteLDFloor.Add(Convert.ToInt32(left_down_x));
                siteLDFloor.Add(Convert.ToInt32(left_down_y));
                siteInfo.Add(new JProperty("site_ld_floor", siteLDFloor));
                JArray siteRUCeil = new JArray();
                siteRUCeil.Add(Convert.ToInt32(right_top_x));
                siteRUCeil.Add(Convert.ToInt32(right_top_y));
                siteInfo.Add(new JProperty("site_ru_ceil", siteRUCeil));
                // Half the diagonal of the padded box. Example: width 54, height 40 gives sqrt(37²
                // + 30²) = sqrt(2269) ≈ 47.6.
                double radius = Math.Sqrt(((rightTopXMax - leftDownXMin + 20) / 2) * ((rightTopXMax - leftDownXMin + 20) / 2) + ((rightTopYMax - leftDownYMin + 20) / 2) * ((rightTopYMax - leftDownYMin + 20) / 2));
                siteInfo.Add(new JProperty("site_plan_radius", radius));
                JArray siteCenterJ = new JArray();
                // Fixed at (0,0): the shifted frame puts the origin near the middle of the box,
                // within the rounding of the offsets.
                siteCenterJ.Add(0);
                siteCenterJ.Add(0);
                siteInfo.Add(new JProperty("site_ld_ru_center", siteCenterJ));





                mainJsonObject.Add(new JProperty("site_info", siteInfo));
                // Serialised only after every section is added; 0 is the success code.
                returnJsonString = mainJsonObject.ToString();

            }
            return 0;
        }

        /// <summary>
        /// TIN构建 - 三角剖分webUnity ProcessRoofs
        /// </summary>
        /// <param name="points"></param>
        public static List<int[]> poly2tri(List<Point2d> points)
        {
            // Builds one PolygonPoint per input point in input order, triangulates the polygon,
            // then turns each triangle's corners back into indices of that order by coordinate
            // lookup.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;
            PolygonPoint[] polygonPoints = new PolygonPoint[points.Count];//多边形顶点个数
            for (int i = 0; i < points.Count; i++)
            {
                polygonPoints[i] = new PolygonPoint(points[i].X, points[i].Y);
            }
            // The polygon holds the same PolygonPoint objects, so the resulting triangles
            // reference points with the input coordinates.
            Polygon polygons = new Polygon(polygonPoints);//PolygonPoint的数组
                                                          //将所有的点添加到“polygons”（PolygonPoint的数组）

            try
            {
                // A PointOnEdgeException or IOException gives an empty list and a command-line
                // message; any other exception, such as the NullReferenceException caught by
                // calJsonString, propagates.
                P2T.Triangulate(polygons);
            }
            catch (PointOnEdgeException e)
            {
                ed.WriteMessage("pline线的点重复，三角形化失败：" + e.Message);
                return new List<int[]>();
            }
            catch (IOException e)
            {
                ed.WriteMessage("三角形化失败：" + e.Message);
                return new List<int[]>();
            }


            // Each triangle's corners are looked up by coordinates instead of object identity.
            IList<DelaunayTriangle> resultRoof = polygons.Triangles;//对s进行SE三角剖分得到三角形列表
            List<int[]> triangles = new List<int[]>();
            foreach (DelaunayTriangle triangle in resultRoof)
            {

                // Index -1 is stored if a corner matches no input point within EPSILON; with
                // repeated input points the first one wins.
                int index1 = getPointIndexInArray(polygonPoints, triangle.Points[0].X, triangle.Points[0].Y);
                int index2 = getPointIndexInArray(polygonPoints, triangle.Points[1].X, triangle.Points[1].Y);
                int index3 = getPointIndexInArray(polygonPoints, triangle.Points[2].X, triangle.Points[2].Y);
                triangles.Add(new int[] { index1, index2, index3 });

            }



            return triangles;
        }
        /// <summary>
        /// 返回poly2tri 中的点的索引值，放入triangle中给服务器端使用
        /// </summary>
        /// <param name="polygonPoints"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static int getPointIndexInArray(PolygonPoint[] polygonPoints, double x, double y)
        {
            // Linear search for the first point within EPSILON on both axes; -1 when none matches.
            int index = -1;
            for (int i = 0; i < polygonPoints.Length; i++)
            {
                PolygonPoint polP = polygonPoints[i];
                if ((Math.Abs(polP.X - x) < EPSILON) && (Math.Abs(polP.Y - y) < EPSILON))
                {
                    return i;
                }
            }
            return index;

        }


        /// <summary>
        /// 判断pline线的方向

        /// </summary>
        /// <param name="vertices"></param>
        /// <returns></returns>
        public static bool IsClockwise(IList<Point2d> vertices)
        {
            // Sums (x2 - x1)(y2 + y1) over every edge, including the closing edge back to the
            // first vertex; a positive sum means clockwise with y pointing up. Example:
            // (0,0),(0,1),(1,1),(1,0) gives 0 + 2 + 0 + 0 = 2, so clockwise. An empty or collinear
            // list sums to 0 and counts as not clockwise.
            double sum = 0;
            for (var i = 0; i < vertices.Count; i++)
            {
                var v1 = vertices[i];
                var v2 = vertices[(i + 1) % vertices.Count];
                sum += (v2.X - v1.X) * (v2.Y + v1.Y);
            }
            return sum > 0;
        }

        /// <summary>
        /// 通过返回的二进制数据画出平面的阴影图
        /// </summary>
        /// <param name="binFilePath"></param>
        /// <param name="asp"></param>
        public static int readBinAndDrawSunshinePlan(string binFilePath, ASunshineParameters asp)
        {
            // Binary layout, big-endian: int32 value count, int32 columns, int32 rows, then that
            // many int32 counts in row-major order. Returns 1 if the file will not open, 2 on a
            // read error (a short file raises EndOfStreamException, an IOException), 0 after
            // drawing.
            BinaryReaderBigEndian reader;

            // Try to open the file.

            try
            {
                reader = new BinaryReaderBigEndian(File.Open(binFilePath, FileMode.Open));
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot open file.");
                return 1;
            }

            int sunTimesCount = 0;
            int ss_grid_x_count = 0;
            int ss_grid_y_count = 0;

            List<int> sunTimesArr = new List<int>();


            int theNumber;

            try
            {
                // The header's count fixes how many values are read; the grid loop below also
                // needs at least columns × rows of them.
                sunTimesCount = reader.ReadInt32();
                Console.WriteLine("Integer data: {0}", sunTimesCount);

                ss_grid_x_count = reader.ReadInt32();
                Console.WriteLine("Double data: {0}", ss_grid_x_count);

                ss_grid_y_count = reader.ReadInt32();
                Console.WriteLine("Double data: {0}", ss_grid_y_count);

                int z;
                for (z = 0; z < sunTimesCount; z++)
                {
                    theNumber = reader.ReadInt32();
                    sunTimesArr.Add(theNumber);
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot read from file.");
                reader.Close();
                return 2;
            }

            // The reader is closed before any drawing, so the file is released even if drawing
            // fails.
            reader.Close();


            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;

            // The document lock wraps the whole transaction that adds the labels.
            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                             OpenMode.ForWrite) as BlockTableRecord;



                // Create the sunshine layer and set its color
                CreateSunshineLayer(sunshineLayerName);


                // 创建数字的文字样式
                string numberTextStyleName = "_sunshine_number";
                string defaultShx = "txt.shx";
                CreateTextStyle(numberTextStyleName, defaultShx);

                // 获取textstyletable
                TextStyleTable acTxtTbl = acTrans.GetObject(acCurDb.TextStyleTableId,
                                                                OpenMode.ForRead) as TextStyleTable;



                //20210716 根据要求改为先移动坐标
                double kx = asp.left_down_x + asp.totalMoveX;
                double ky = asp.left_down_y + asp.totalMoveY;





                // All labels sit at z = 0.
                double kz = 0.0;


                for (int i = 0; i < ss_grid_y_count; i++)
                {
                    for (int j = 0; j < ss_grid_x_count; j++)
                    {
                        // Grid points are least_span apart, starting at the origin; j walks
                        // columns and i walks rows.
                        double x = kx + asp.least_span * j;
                        double y = ky + asp.least_span * i;
                        // Row-major index, matching the value order in the binary data.
                        int number = i * ss_grid_x_count + j;
                        int howManySun = sunTimesArr[number];
                        // A count of -1 marks a grid point with no result, which gets no label.
                        if (howManySun != -1)
                        {
                            // Minutes = count × least_time, shown as hours:minutes with two-digit
                            // minutes. Example: count 37, least_time 5 gives 185 minutes, so
                            // "3:05".
                            int totalSunMinutes = howManySun * asp.least_time;
                            int totalSunHours = totalSunMinutes / 60;
                            string textNumber = totalSunHours.ToString();
                            int number2 = totalSunMinutes % 60;
                            string textNumber2 = number2.ToString();
                            if (number2 < 10)
                            {
                                textNumber2 = "0" + textNumber2;
                            }
                            string textString = textNumber + ":" + textNumber2;



                            // Text height is one fifth of the grid spacing, e.g. 1 for a spacing
                            // of 5.
                            double tsy = asp.least_span * 0.2;
                            // Disposing the managed wrapper after the entity is added does not
                            // remove it from the drawing.
                            using (DBText acDBText = new DBText())
                            {
                                acDBText.Position = new Point3d(x, y, kz);
                                acDBText.Height = tsy;
                                acDBText.TextString = textString;
                                acDBText.Layer = sunshineLayerName;
                                // Resolved by name after CreateTextStyle, so the style id is valid
                                // within this transaction.
                                acDBText.TextStyleId = acTxtTbl[numberTextStyleName];

                                // Colour index equals the whole hours, so 3 hours uses ACI 3 and 0
                                // hours uses index 0.
                                acDBText.Color = Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(totalSunHours));

                                // 放到计算点的中间
                                acDBText.HorizontalMode = TextHorizontalMode.TextCenter;
                                acDBText.VerticalMode = TextVerticalMode.TextVerticalMid;
                                acDBText.AlignmentPoint = new Point3d(x, y, kz);
                                acBlkTblRec.AppendEntity(acDBText);
                                acTrans.AddNewlyCreatedDBObject(acDBText, true);
                            }
                        }

                    }
                }





                // Save the changes and dispose of the transaction
                acTrans.Commit();

            }
            return 0;
        }


        /// <summary>
        /// 读取base64编码的的bin字符串
        /// </summary>
        /// <param name="outBinJsonString64"></param>
        /// <param name="asp"></param>
        public static int readBinBase64AndDrawSunshinePlan(string outBinJsonString64, ASunshineParameters asp)
        {
            // Same layout, rules and return codes as readBinAndDrawSunshinePlan, but the data
            // arrives as a base64 string. Invalid base64 throws from FromBase64String before any
            // reading, and errors go to the command line instead of the console.
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            byte[] outBinJsonString = Convert.FromBase64String(outBinJsonString64);
            MemoryStream membin = new MemoryStream(outBinJsonString);

            BinaryReaderBigEndian reader;

            // Try to open the stream.

            try
            {
                reader = new BinaryReaderBigEndian(membin);
            }
            catch (IOException e)
            {
                ed.WriteMessage("不能打开base64的stream：" + e.Message);
                return 1;
            }

            int sunTimesCount = 0;
            int ss_grid_x_count = 0;
            int ss_grid_y_count = 0;

            List<int> sunTimesArr = new List<int>();


            int theNumber;

            try
            {
                // Values follow the same big-endian order: count, columns, rows, then the counts.
                sunTimesCount = reader.ReadInt32();
                Console.WriteLine("Integer data: {0}", sunTimesCount);

                ss_grid_x_count = reader.ReadInt32();
                Console.WriteLine("Double data: {0}", ss_grid_x_count);

                ss_grid_y_count = reader.ReadInt32();
                Console.WriteLine("Double data: {0}", ss_grid_y_count);

                int z;
                for (z = 0; z < sunTimesCount; z++)
                {
                    theNumber = reader.ReadInt32();
                    sunTimesArr.Add(theNumber);
                }
            }
            catch (IOException e)
            {
                ed.WriteMessage("stream出现问题：" + e.Message);
                return 2;
            }

            reader.Close();





            // Drawing steps match the file-based version; only the data source differs.
            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                             OpenMode.ForWrite) as BlockTableRecord;



                //Layer
                CreateSunshineLayer(sunshineLayerName);


                // 创建数字的文字样式
                string numberTextStyleName = "_sunshine_number";
                string defaultShx = "txt.shx";
                CreateTextStyle(numberTextStyleName, defaultShx);


                // 获取textstyletable
                TextStyleTable acTxtTbl = acTrans.GetObject(acCurDb.TextStyleTableId,
                                                                OpenMode.ForRead) as TextStyleTable;



                //20210716 根据要求改为先移动坐标
                int totalMoveXm = asp.totalMoveX;
                int totalMoveYm = asp.totalMoveY;

                // Example: left_down_y -20 with totalMoveY 2500 puts the first grid row at y =
                // 2480.
                double kx = asp.left_down_x + totalMoveXm;
                double ky = asp.left_down_y + totalMoveYm;





                double kz = 0.0;




                for (int i = 0; i < ss_grid_y_count; i++)
                {
                    for (int j = 0; j < ss_grid_x_count; j++)
                    {
                        double x = kx + asp.least_span * j;
                        double y = ky + asp.least_span * i;

                        // Row-major index: row i, column j maps to i × columns + j.
                        int number = i * ss_grid_x_count + j;

                        int howManySun = sunTimesArr[number];
                        // -1 cells are skipped, as in the file-based version.
                        if (howManySun != -1)
                        {
                            // Example: count 12 with least_time 10 gives 120 minutes, shown as
                            // "2:00".
                            int totalSunMinutes = howManySun * asp.least_time;
                            int totalSunHours = totalSunMinutes / 60;
                            string textNumber = totalSunHours.ToString();
                            int number2 = totalSunMinutes % 60;
                            string textNumber2 = number2.ToString();
                            if (number2 < 10)
                            {
                                textNumber2 = "0" + textNumber2;
                            }
                            string textString = textNumber + ":" + textNumber2;



                            double tsy = asp.least_span * 0.2;
                            using (DBText acDBText = new DBText())
                            {
                                acDBText.Position = new Point3d(x, y, kz);
                                acDBText.Height = tsy;
                                acDBText.TextString = textString;
                                //设置文本的图层
                                acDBText.Layer = sunshineLayerName;
                                acDBText.TextStyleId = acTxtTbl[numberTextStyleName];

                                //设置文本的颜色

                                acDBText.Color = Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(totalSunHours));

                                // 放到计算点的中间
                                acDBText.HorizontalMode = TextHorizontalMode.TextCenter;
                                acDBText.VerticalMode = TextVerticalMode.TextVerticalMid;
                                acDBText.AlignmentPoint = new Point3d(x, y, kz);
                                acBlkTblRec.AppendEntity(acDBText);
                                acTrans.AddNewlyCreatedDBObject(acDBText, true);
                            }
                        }

                    }
                }


                // Save the changes and dispose of the transaction
                acTrans.Commit();

            }
            return 0;
        }

        /// <summary>
        /// Draws labels at individual points instead of a grid. Layout, big-endian: int32 point
        /// count, then per point three doubles x, y, z and an int32 count. Return codes are the
        /// same: 1 open failure, 2 read failure, 0 drawn.
        /// </summary>
        public static int readBinAndDrawSunshinePlanLine(string lineBinFilePath, ASunshineParameters asp)
        {
            // Try to open the file.

            BinaryReaderBigEndian reader;
            try
            {
                reader = new BinaryReaderBigEndian(File.Open(lineBinFilePath, FileMode.Open));
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot open file.");
                return 1;
            }

            List<LineSunshine> sunsArr = new List<LineSunshine>();

            int oneLineCount;
            try
            {
                // Each record takes 28 bytes: three 8-byte doubles and one 4-byte int.
                oneLineCount = reader.ReadInt32();
                for (int i1 = 0; i1 < oneLineCount; i1++)
                {
                    LineSunshine perLineSunshine = new LineSunshine();
                    perLineSunshine.x = reader.ReadDouble();
                    perLineSunshine.y = reader.ReadDouble();
                    perLineSunshine.z = reader.ReadDouble();
                    perLineSunshine.howManySun = reader.ReadInt32();
                    sunsArr.Add(perLineSunshine);
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot read from file.");
                reader.Close();
                return 2;
            }

            reader.Close();

            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;



            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                             OpenMode.ForWrite) as BlockTableRecord;



                //Layer
                CreateSunshineLayer(sunshineLayerName);


                // 创建数字的文字样式
                string numberTextStyleName = "_sunshine_number";
                string defaultShx = "txt.shx";
                CreateTextStyle(numberTextStyleName, defaultShx);


                // 获取textstyletable
                TextStyleTable acTxtTbl = acTrans.GetObject(acCurDb.TextStyleTableId,
                                                                OpenMode.ForRead) as TextStyleTable;
                // Point x and y are in the shifted frame and get the offsets added back; z is used
                // as read.
                int totalMoveXm = asp.totalMoveX;
                int totalMoveYm = asp.totalMoveY;

                for (int i = 0; i < oneLineCount; i++)
                {


                    LineSunshine singleSunshine = sunsArr[i];
                    // No -1 check here: every point read gets a label.
                    int howManySun = singleSunshine.howManySun;

                    // Example: count 9 with least_time 15 gives 135 minutes, shown as "2:15".
                    int totalSunMinutes = howManySun * asp.least_time;
                    int totalSunHours = totalSunMinutes / 60;
                    string textNumber = totalSunHours.ToString();
                    int number2 = totalSunMinutes % 60;
                    string textNumber2 = number2.ToString();
                    if (number2 < 10)
                    {
                        textNumber2 = "0" + textNumber2;
                    }
                    string textString = textNumber + ":" + textNumber2;



                    // Label height still follows the grid spacing even though these points are not
                    // on the grid.
                    double tsy = asp.least_span * 0.2;
                    using (DBText acDBText = new DBText())
                    {
                        // One point serves as both Position and AlignmentPoint, so the label
                        // centres on the calculated point.
                        Point3d pt3D = new Point3d(sunsArr[i].x + totalMoveXm, sunsArr[i].y + totalMoveYm, sunsArr[i].z);
                        acDBText.Position = pt3D;
                        acDBText.Height = tsy;
                        acDBText.TextString = textString;
                        //设置文本的图层
                        acDBText.Layer = sunshineLayerName;
                        acDBText.TextStyleId = acTxtTbl[numberTextStyleName];

                        //设置文本的颜色


                        acDBText.Color = Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(totalSunHours));

                        // 放到计算点的中间
                        acDBText.HorizontalMode = TextHorizontalMode.TextCenter;
                        acDBText.VerticalMode = TextVerticalMode.TextVerticalMid;
                        acDBText.AlignmentPoint = pt3D;
                        acBlkTblRec.AppendEntity(acDBText);
                        acTrans.AddNewlyCreatedDBObject(acDBText, true);
                    }


                }


                // Save the changes and dispose of the transaction
                acTrans.Commit();

            }
            return 0;
        }


        /// <summary>
        /// Base64 counterpart of readBinAndDrawSunshinePlanLine: same 28-byte records, same
        /// offsets, same return codes.
        /// </summary>
        public static int readBinBase64AndDrawSunshinePlanLine(string outInfoJsonString64, ASunshineParameters asp)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            byte[] outLineBinJsonString = Convert.FromBase64String(outInfoJsonString64);
            MemoryStream membin = new MemoryStream(outLineBinJsonString);

            // Try to open the stream.

            BinaryReaderBigEndian reader;
            try
            {
                reader = new BinaryReaderBigEndian(membin);
            }
            catch (IOException e)
            {
                ed.WriteMessage("不能打开base64的stream:" + e.Message);
                return 1;
            }

            List<LineSunshine> sunsArr = new List<LineSunshine>();

            int oneLineCount;
            try
            {
                // Header count first, then that many x, y, z, count records.
                oneLineCount = reader.ReadInt32();
                for (int i1 = 0; i1 < oneLineCount; i1++)
                {
                    LineSunshine perLineSunshine = new LineSunshine();
                    perLineSunshine.x = reader.ReadDouble();
                    perLineSunshine.y = reader.ReadDouble();
                    perLineSunshine.z = reader.ReadDouble();
                    perLineSunshine.howManySun = reader.ReadInt32();
                    sunsArr.Add(perLineSunshine);
                }
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message + "\n Cannot read from file.");
                return 2;
            }

            reader.Close();



            using (DocumentLock acLckDoc = acDoc.LockDocument())
            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                             OpenMode.ForWrite) as BlockTableRecord;



                // Create the sunshine layer and set its color
                CreateSunshineLayer(sunshineLayerName);


                // 创建数字的文字样式
                string numberTextStyleName = "_sunshine_number";
                string defaultShx = "txt.shx";
                CreateTextStyle(numberTextStyleName, defaultShx);


                // 获取textstyletable
                TextStyleTable acTxtTbl = acTrans.GetObject(acCurDb.TextStyleTableId,
                                                                OpenMode.ForRead) as TextStyleTable;

                // Taken from asp, so calJsonString must have run on this object first.
                int totalMoveXm = asp.totalMoveX;
                int totalMoveYm = asp.totalMoveY;


                for (int i = 0; i < oneLineCount; i++)
                {


                    LineSunshine singleSunshine = sunsArr[i];
                    int howManySun = singleSunshine.howManySun;

                    // Minutes are formatted exactly as in the grid methods.
                    int totalSunMinutes = howManySun * asp.least_time;
                    int totalSunHours = totalSunMinutes / 60;
                    string textNumber = totalSunHours.ToString();
                    int number2 = totalSunMinutes % 60;
                    string textNumber2 = number2.ToString();
                    if (number2 < 10)
                    {
                        textNumber2 = "0" + textNumber2;
                    }
                    string textString = textNumber + ":" + textNumber2;



                    double tsy = asp.least_span * 0.2;
                    using (DBText acDBText = new DBText())
                    {
                        // The offsets restore drawing coordinates in x and y; z comes straight
                        // from the data.
                        Point3d pt3D = new Point3d(sunsArr[i].x + totalMoveXm, sunsArr[i].y + totalMoveYm, sunsArr[i].z);
                        acDBText.Position = pt3D;
                        acDBText.Height = tsy;
                        acDBText.TextString = textString;
                        //设置文本的图层
                        acDBText.Layer = sunshineLayerName;
                        acDBText.TextStyleId = acTxtTbl[numberTextStyleName];

                        //设置文本的颜色


                        acDBText.Color = Color.FromColorIndex(ColorMethod.ByAci, Convert.ToInt16(totalSunHours));

                        // 放到计算点的中间
                        acDBText.HorizontalMode = TextHorizontalMode.TextCenter;
                        acDBText.VerticalMode = TextVerticalMode.TextVerticalMid;
                        acDBText.AlignmentPoint = pt3D;
                        acBlkTblRec.AppendEntity(acDBText);
                        acTrans.AddNewlyCreatedDBObject(acDBText, true);
                    }



                }


                // Save the changes and dispose of the transaction
                acTrans.Commit();

            }
            return 0;
        }


        /// <summary>
        /// 获取用户的mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // Picks the interface with the highest reported speed whose physical address string is
            // at least 12 characters; on a tie the first one found is kept, and an empty string is
            // returned when no interface qualifies.
            string macAddresses = string.Empty;
            long maxSpeed = -1;
            string tmpMac;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                tmpMac = nic.GetPhysicalAddress().ToString();
                // The strict comparison against a start of -1 lets any interface with a
                // non-negative speed and a usable address be chosen.
                if (nic.Speed > maxSpeed && !string.IsNullOrEmpty(tmpMac) && tmpMac.Length >= 12)
                {
                    maxSpeed = nic.Speed;
                    macAddresses = tmpMac;
                }
            }

            return macAddresses;
        }

        /// <summary>
        /// 在本地获取序列化的用户信息，计算次数信息，mac地址等
        /// </summary>
        /// <returns></returns>
        public static string getUPTTM()
        {
            // Returns the settings JSON for this machine. With the file present it rebuilds the
            // object: today's count is reset to 0 when the stored date differs, the total is kept,
            // and the current MAC address and date are filled in, but the file is not rewritten.
            // Without the file it writes and returns an anonymous record with zero counts.
            int calTimeToday = 0;
            int totalCalTime = 0;
            string macAddress = GetMacAddress();
            // Dates are compared as two-digit-year, month, day strings, so a new day means any
            // string that differs from the stored one.
            string yyMMdd = DateTime.Now.ToString("yyMMdd");
            string jsonStringInFile = "";

            if (File.Exists(base64SettingFilePath))
            {
                string validFileData = File.ReadAllText(base64SettingFilePath);
                // The file content is base64 of JSON text; malformed content throws here or in
                // JObject.Parse.
                byte[] tempBytes = Convert.FromBase64String(validFileData);
                string readText = Encoding.UTF8.GetString(tempBytes);
                //读文件json部分到JObject
                JObject jsonInFile = JObject.Parse(readText);
                string userName = (string)jsonInFile.SelectToken("userName");
                string userPassRawMD5 = (string)jsonInFile.SelectToken("userPassRawMD5");

                calTimeToday = (int)jsonInFile.SelectToken("cadTodayCalculateTimes");
                totalCalTime = (int)jsonInFile.SelectToken("cadTotalCalculateTimes");
                string oldyyMMdd = (string)jsonInFile.SelectToken("yymmdd");
                JObject mainJsonObject = new JObject();
                JProperty userNameJ = new JProperty("userName", userName);
                mainJsonObject.Add(userNameJ);
                JProperty userPassRawMD5J = new JProperty("userPassRawMD5", userPassRawMD5);
                mainJsonObject.Add(userPassRawMD5J);

                // Same stored date: today's count carries over; any other date starts today at 0
                // without incrementing.
                if (oldyyMMdd == yyMMdd)
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", calTimeToday);
                    mainJsonObject.Add(cadTodayTimesJ);
                }
                else
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", 0);
                    mainJsonObject.Add(cadTodayTimesJ);
                }


                JProperty cadTotalTimesJ = new JProperty("cadTotalCalculateTimes", totalCalTime);
                mainJsonObject.Add(cadTotalTimesJ);

                JProperty macAddressJ = new JProperty("macAddress", macAddress);
                mainJsonObject.Add(macAddressJ);
                JProperty yyMMddJ = new JProperty("yymmdd", yyMMdd);
                mainJsonObject.Add(yyMMddJ);



                jsonStringInFile = mainJsonObject.ToString();
                // In this branch the returned JSON is not written back, so the stored date and
                // counters stay as they were.
                return jsonStringInFile;
            }
            JObject mainJsonObject2 = new JObject();
            JProperty userNameJ2 = new JProperty("userName", "anonymous");
            mainJsonObject2.Add(userNameJ2);
            JProperty userPassRawMD5J2 = new JProperty("userPassRawMD5", "anonymous");
            mainJsonObject2.Add(userPassRawMD5J2);

            JProperty cadTodayTimesJ2 = new JProperty("cadTodayCalculateTimes", 0);
            mainJsonObject2.Add(cadTodayTimesJ2);


            JProperty cadTotalTimesJ2 = new JProperty("cadTotalCalculateTimes", 0);
            mainJsonObject2.Add(cadTotalTimesJ2);

            JProperty macAddressJ2 = new JProperty("macAddress", macAddress);
            mainJsonObject2.Add(macAddressJ2);
            JProperty yyMMddJ2 = new JProperty("yymmdd", yyMMdd);
            mainJsonObject2.Add(yyMMddJ2);



            jsonStringInFile = mainJsonObject2.ToString();


            // Written as ASCII bytes and later decoded as UTF-8, which gives the same text for
            // ASCII-only content.
            byte[] jsonBytes = Encoding.ASCII.GetBytes(jsonStringInFile);

            string base64JsonString = Convert.ToBase64String(jsonBytes);


            // 没有本地文件时生成
            File.WriteAllText(base64SettingFilePath, base64JsonString);



            return jsonStringInFile;
        }

        /// <summary>
        /// 写到本地文件缓存，设置用户信息,用户名，md5密码,其它不变
        /// </summary>
        public static int setUP(string userName, string userPassRawMD5)
        {
            // Stores the given user name and hash while keeping the counters: today's count resets
            // to 0 on a new date and the total stays unchanged. The file is always rewritten, and
            // 0 is always returned.
            int calTimeToday = 0;
            int totalCalTime = 0;
            string macAddress = GetMacAddress();
            string yyMMdd = DateTime.Now.ToString("yyMMdd");
            string jsonStringInFile = "";

            if (File.Exists(base64SettingFilePath))
            {
                string validFileData = File.ReadAllText(base64SettingFilePath);
                byte[] tempBytes = Convert.FromBase64String(validFileData);
                string readText = Encoding.UTF8.GetString(tempBytes);
                //读文件json部分到JObject
                JObject jsonInFile = JObject.Parse(readText);
                // Only the counters and the date are taken from the file; the stored user fields
                // are replaced by the arguments.
                calTimeToday = (int)jsonInFile.SelectToken("cadTodayCalculateTimes");
                totalCalTime = (int)jsonInFile.SelectToken("cadTotalCalculateTimes");
                string oldyyMMdd = (string)jsonInFile.SelectToken("yymmdd");
                JObject mainJsonObject = new JObject();
                JProperty userNameJ = new JProperty("userName", userName);
                mainJsonObject.Add(userNameJ);
                JProperty userPassRawMD5J = new JProperty("userPassRawMD5", userPassRawMD5);
                mainJsonObject.Add(userPassRawMD5J);

                // Same date keeps today's count; otherwise it becomes 0.
                if (oldyyMMdd == yyMMdd)
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", calTimeToday);
                    mainJsonObject.Add(cadTodayTimesJ);
                }
                else
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", 0);
                    mainJsonObject.Add(cadTodayTimesJ);
                }


                JProperty cadTotalTimesJ = new JProperty("cadTotalCalculateTimes", totalCalTime);
                mainJsonObject.Add(cadTotalTimesJ);

                JProperty macAddressJ = new JProperty("macAddress", macAddress);
                mainJsonObject.Add(macAddressJ);
                JProperty yyMMddJ = new JProperty("yymmdd", yyMMdd);
                mainJsonObject.Add(yyMMddJ);



                jsonStringInFile = mainJsonObject.ToString();
            }
            else
            {
                // No file yet: the given credentials are stored with zero counters.
                JObject mainJsonObject2 = new JObject();
                JProperty userNameJ2 = new JProperty("userName", userName);
                mainJsonObject2.Add(userNameJ2);
                JProperty userPassRawMD5J2 = new JProperty("userPassRawMD5", userPassRawMD5);
                mainJsonObject2.Add(userPassRawMD5J2);

                JProperty cadTodayTimesJ2 = new JProperty("cadTodayCalculateTimes", 0);
                mainJsonObject2.Add(cadTodayTimesJ2);


                JProperty cadTotalTimesJ2 = new JProperty("cadTotalCalculateTimes", 0);
                mainJsonObject2.Add(cadTotalTimesJ2);

                JProperty macAddressJ2 = new JProperty("macAddress", macAddress);
                mainJsonObject2.Add(macAddressJ2);
                JProperty yyMMddJ2 = new JProperty("yymmdd", yyMMdd);
                mainJsonObject2.Add(yyMMddJ2);
                jsonStringInFile = mainJsonObject2.ToString();
            }

            // Encoded the same way getUPTTM writes the file, so all three methods can read each
            // other's output.
            byte[] jsonBytes = Encoding.ASCII.GetBytes(jsonStringInFile);

            string base64JsonString = Convert.ToBase64String(jsonBytes);


            // 写入本地文件
            File.WriteAllText(base64SettingFilePath, base64JsonString);



            return 0;
        }

        /// <summary>
        /// 计算次数自动计数

        /// </summary>
        /// <returns></returns>
        public static int calTimesPlusOne()
        {
            // Adds one to both counters and rewrites the file. On a new date today's count becomes
            // 1 and the total still grows. Example: stored today 4 and total 30 on the same date
            // becomes 5 and 31. With no file, an anonymous record with both counts at 0 is
            // written, so that call is not counted.
            int calTimeToday = 0;
            int totalCalTime = 0;
            string macAddress = GetMacAddress();
            string yyMMdd = DateTime.Now.ToString("yyMMdd");
            string jsonStringInFile = "";

            if (File.Exists(base64SettingFilePath))
            {
                string validFileData = File.ReadAllText(base64SettingFilePath);
                byte[] tempBytes = Convert.FromBase64String(validFileData);
                string readText = Encoding.UTF8.GetString(tempBytes);
                //读文件json部分到JObject
                JObject jsonInFile = JObject.Parse(readText);
                // User fields pass through unchanged; only counters, MAC address and date are
                // updated.
                string userName = (string)jsonInFile.SelectToken("userName");
                string userPassRawMD5 = (string)jsonInFile.SelectToken("userPassRawMD5");

                calTimeToday = (int)jsonInFile.SelectToken("cadTodayCalculateTimes");
                totalCalTime = (int)jsonInFile.SelectToken("cadTotalCalculateTimes");
                string oldyyMMdd = (string)jsonInFile.SelectToken("yymmdd");
                JObject mainJsonObject = new JObject();
                JProperty userNameJ = new JProperty("userName", userName);
                mainJsonObject.Add(userNameJ);
                JProperty userPassRawMD5J = new JProperty("userPassRawMD5", userPassRawMD5);
                mainJsonObject.Add(userPassRawMD5J);

                // Same stored date: today's count goes up by one; any other date restarts it at 1.
                if (oldyyMMdd == yyMMdd)
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", calTimeToday + 1);
                    mainJsonObject.Add(cadTodayTimesJ);
                }
                else
                {
                    JProperty cadTodayTimesJ = new JProperty("cadTodayCalculateTimes", 1);
                    mainJsonObject.Add(cadTodayTimesJ);
                }


                // The total grows on every call that finds the file, whatever the date.
                JProperty cadTotalTimesJ = new JProperty("cadTotalCalculateTimes", totalCalTime + 1);
                mainJsonObject.Add(cadTotalTimesJ);

                JProperty macAddressJ = new JProperty("macAddress", macAddress);
                mainJsonObject.Add(macAddressJ);
                JProperty yyMMddJ = new JProperty("yymmdd", yyMMdd);
                mainJsonObject.Add(yyMMddJ);



                jsonStringInFile = mainJsonObject.ToString();
            }
            else
            {
                // First run without a file: the record starts at zero instead of one.
                JObject mainJsonObject2 = new JObject();
                JProperty userNameJ2 = new JProperty("userName", "anonymous");
                mainJsonObject2.Add(userNameJ2);
                JProperty userPassRawMD5J2 = new JProperty("userPassRawMD5", "anonymous");
                mainJsonObject2.Add(userPassRawMD5J2);

                JProperty cadTodayTimesJ2 = new JProperty("cadTodayCalculateTimes", 0);
                mainJsonObject2.Add(cadTodayTimesJ2);


                JProperty cadTotalTimesJ2 = new JProperty("cadTotalCalculateTimes", 0);
                mainJsonObject2.Add(cadTotalTimesJ2);

                JProperty macAddressJ2 = new JProperty("macAddress", macAddress);
                mainJsonObject2.Add(macAddressJ2);
                JProperty yyMMddJ2 = new JProperty("yymmdd", yyMMdd);
                mainJsonObject2.Add(yyMMddJ2);



                jsonStringInFile = mainJsonObject2.ToString();
            }




            byte[] jsonBytes = Encoding.ASCII.GetBytes(jsonStringInFile);

            string base64JsonString = Convert.ToBase64String(jsonBytes);


            // 写入本地文件
            File.WriteAllText(base64SettingFilePath, base64JsonString);



            return 0;
        }
    }
}
