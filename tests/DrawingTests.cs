/*
 * Checks that AsunshineTools draws the big-endian plan and line results as texts, whether the
 * results come from a file or from base64, and that it refuses results that are cut short. It also
 * checks that parameters saved in the drawing come back only for their own version, and what
 * deleteSunshineLayer answers in each case. Cad.BigEndian builds the binary input, and each test
 * opens a fresh drawing.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>把服务器的结果画到图里，图里的参数，删除日照图层</summary>
    public class DrawingTests
    {
        /// <summary>
        /// With span 2, grid corner (-3, -4) and shift (100, 200), the cell in row i and column j
        /// stands at (97 + 2j, 196 + 2i).
        /// </summary>
        private readonly ASunshineParameters asp = new ASunshineParameters
        {
            least_span = 2, least_time = 1, left_down_x = -3, left_down_y = -4, totalMoveX = 100, totalMoveY = 200
        };

        /// <summary>
        /// Runs the file variant on a temp file, or the base64 variant on the same bytes, and
        /// requires code 0. Every text must sit on layer _rizhao with style _sunshine_number and an
        /// ACI colour; the texts are then listed as x,y,z=text.
        /// </summary>
        private static string Draw(byte[] bin, bool fromFile, Func<string, ASunshineParameters, int> file, Func<string, ASunshineParameters, int> base64, ASunshineParameters asp)
        {
            Cad.NewDocument();
            string path = Cad.TempFile();
            File.WriteAllBytes(path, bin);
            Assert.Equal(0, fromFile ? file(path, asp) : base64(Convert.ToBase64String(bin), asp));
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            ObjectId style = ((TextStyleTable)tr.GetObject(HostApplicationServices.WorkingDatabase.TextStyleTableId, OpenMode.ForRead))["_sunshine_number"];
            Assert.All(Cad.Texts(), t => Assert.Equal(("_rizhao", style, ColorMethod.ByAci), (t.Layer, t.TextStyleId, t.Color.ColorMethod)));
            return string.Join(" ", Cad.Texts().Select(t => t.Position.X + "," + t.Position.Y + "," + t.Position.Z + "=" + t.TextString));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlanTextsStandAtTheGridWithRowZeroAtTheBottomAndSkipBuildings(bool fromFile)
        {
            // Count 4, 2 columns and 2 rows, then the values row by row. The 75 at (97,196) prints
            // as 1:15; the -1 in row 0, column 1 is skipped; the 5 at (97,198) prints as 0:05; and
            // the 600 at (99,198) prints as 10:00.
            byte[] bin = Cad.BigEndian(4, 2, 2, 75, -1, 5, 600);

            string texts = Draw(bin, fromFile, AsunshineTools.readBinAndDrawSunshinePlan, AsunshineTools.readBinBase64AndDrawSunshinePlan, asp);

            Assert.Equal("97,196,0=1:15 97,198,0=0:05 99,198,0=10:00", texts);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LineTextsStandAtTheirPointsMovedBack(bool fromFile)
        {
            // Count 2, then for each point x, y and z as doubles followed by an int. The points
            // move by the shift (100, 200) only, not by the grid corner, and a value of 0 is still
            // drawn, as 0:00.
            byte[] bin = Cad.BigEndian(2, 1.5, 2.5, 3.0, 61, -1.0, 0.0, 0.0, 0);

            string texts = Draw(bin, fromFile, AsunshineTools.readBinAndDrawSunshinePlanLine, AsunshineTools.readBinBase64AndDrawSunshinePlanLine, asp);

            Assert.Equal("101.5,202.5,3=1:01 99,200,0=0:00", texts);
        }

        [Fact]
        public void AShortResultDrawsNothing()
        {
            Cad.NewDocument();
            // Each input stops before its last value, so both variants return 2 and draw nothing.
            Assert.Equal(2, AsunshineTools.readBinBase64AndDrawSunshinePlan(Convert.ToBase64String(Cad.BigEndian(4, 2, 2, 75)), asp));
            Assert.Equal(2, AsunshineTools.readBinBase64AndDrawSunshinePlanLine(Convert.ToBase64String(Cad.BigEndian(2, 1.5, 2.5, 3.0, 61, -1.0)), asp));
            // 读不完的文件也关上了
            string path = Cad.TempFile();
            File.WriteAllBytes(path, Cad.BigEndian(4, 2, 2, 75));
            Assert.Equal(2, AsunshineTools.readBinAndDrawSunshinePlan(path, asp));
            File.WriteAllBytes(path, Cad.BigEndian(2, 1.5, 2.5, 3.0, 61, -1.0));
            Assert.Equal(2, AsunshineTools.readBinAndDrawSunshinePlanLine(path, asp));
            // Opening with FileShare.None fails while a handle is still open, so this shows that
            // the failed reads closed the file.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            Assert.Empty(Cad.Texts());
        }

        [Fact]
        public void ParametersAreKeptInTheDrawingForTheirVersionOnly()
        {
            Cad.NewDocument();
            Assert.Null(AsunshineTools.getDwgASunshineParameters(3));
            AsunshineTools.updateDwgASunshineParameters(new ASunshineParameters
            {
                version = 3, last_set_time = "t", is_user_define_site = true, longitude = 116.5, latitude = 39.5, province = 2, city = 1,
                season = 1, ss_mode = "北京时间", min_angle = 3, min_time = 5, least_span = 2, least_time = 10, calHigh = 1.5f, planAndLine = 1
            });

            ASunshineParameters read = AsunshineTools.getDwgASunshineParameters(3);

            Assert.Equal(("t", true, 116.5, 39.5, 2, 1, 1, "北京时间"),
                (read.last_set_time, read.is_user_define_site, read.longitude, read.latitude, read.province, read.city, read.season, read.ss_mode));
            Assert.Equal((3, 5, 2, 10, 1.5f, 1), (read.min_angle, read.min_time, read.least_span, read.least_time, read.calHigh, read.planAndLine));
            // The parameters were saved under version 3, so asking for version 2 gives null.
            Assert.Null(AsunshineTools.getDwgASunshineParameters(2));
        }

        [Fact]
        public void DeleteSunshineLayerRefusesAMissingOrCurrentLayerElseErasesItsTexts()
        {
            Cad.NewDocument();
            Assert.Equal("日照图层 '_rizhao' 不存在。", AsunshineTools.deleteSunshineLayer());
            Cad.AddBuilding(0, 10, 0, 0, 1, 0, 1, 1);
            // Draws one text, which creates the _rizhao layer the later calls delete.
            AsunshineTools.readBinBase64AndDrawSunshinePlan(Convert.ToBase64String(Cad.BigEndian(1, 1, 1, 5)), asp);
            Database db = HostApplicationServices.WorkingDatabase;
            ObjectId zero = db.Clayer;
            LayerTable layers = (LayerTable)db.TransactionManager.StartTransaction().GetObject(db.LayerTableId, OpenMode.ForRead);
            db.Clayer = layers["_rizhao"];

            Assert.Equal("日照图层是当前图层，不可删除。", AsunshineTools.deleteSunshineLayer());
            Assert.Single(Cad.Texts());

            db.Clayer = zero;
            Assert.Equal("日照图层 '_rizhao' 已经删除。", AsunshineTools.deleteSunshineLayer());
            Assert.Empty(Cad.Texts());
            Assert.False(layers.Has("_rizhao"));
            // Only the building is left in model space once the layer and its text are gone.
            Assert.Single(Cad.ModelSpace());
        }
    }
}
