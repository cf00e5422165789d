/*
 * Drives the rizhao dialog with the server address set to an unreachable port. This tests only the
 * dialog's defaults, the parameters it restores from the drawing and its checks before a request.
 * Shown reads the controls and then cancels. Calculate clicks OK, records the single message box
 * and then cancels the dialog, which is still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>rizhao 的对话框：打开时的参数和它的检查</summary>
    public class SunshineFormTests
    {
        public SunshineFormTests()
        {
            // 检查不通过时什么都不发送：发送的话会得到“无法连接”的消息
            Environment.SetEnvironmentVariable("ASUNSHINE_SITE_SUNSHINE", "http://127.0.0.1:1/sunshine/");
            // Each test instance gets its own user-file path.
            AsunshineTools.base64SettingFilePath = Cad.TempFile();
        }

        private static string[] Shown()
        {
            // The control values are read in the Cancel step's callback, while the dialog is still
            // shown.
            string[] shown = null;
            FormDriver.Run(new ASunshineCommands().sunshine, FormDriver.Click("SunshineForm", "buttonCancel", f => shown = new[]
            {
                FormDriver.Find<ComboBox>(f, "comboBoxProvince").Text, FormDriver.Find<ComboBox>(f, "comboBoxCity").Text,
                FormDriver.Find<ComboBox>(f, "comboBoxSeason").Text, FormDriver.Find<ComboBox>(f, "comboBoxMode").Text,
                FormDriver.Find<TextBox>(f, "textBoxMinTime").Text, FormDriver.Find<TextBox>(f, "textBoxLeastSpan").Text,
                FormDriver.Find<CheckBox>(f, "checkBoxPlanAndLine").Checked.ToString()
            }));
            return shown;
        }

        [Fact]
        public void RizhaoOpensWithDefaultsOrWithTheParametersSavedInTheDrawing()
        {
            Cad.NewDocument();
            // Indices of -1 make the dialog open with its defaults.
            Global.ProvinceStatic = Global.CityStatic = -1;
            Assert.Equal(new[] { "北京", "北京", "大寒日", "真太阳时", "5", "1", "False" }, Shown());

            // Parameters saved in the drawing take over: province 2 and city 1 show as 广东 and 深圳,
            // season 1 as 冬至日, and planAndLine 1 as a checked box.
            AsunshineTools.updateDwgASunshineParameters(new ASunshineParameters
            {
                version = ASunshineCommands.DWG_DATA_VERSION, last_set_time = "", province = 2, city = 1, season = 1, ss_mode = "北京时间",
                min_time = 10, least_span = 3, least_time = 2, planAndLine = 1, reserved_string_1 = ""
            });
            Assert.Equal(new[] { "广东", "深圳", "冬至日", "北京时间", "10", "3", "True" }, Shown());
        }

        private static List<string> Calculate(Action<Form> fill)
        {
            List<string> messages = new List<string>();
            // The order is OK, then the message box, then Cancel, so the dialog is still open
            // after the message.
            FormDriver.Run(new ASunshineCommands().sunshine,
                FormDriver.Click("SunshineForm", "buttonOK", fill),
                FormDriver.CloseMessage(messages),
                FormDriver.Click("SunshineForm", "buttonCancel"));
            return messages;
        }

        [Theory]
        [InlineData("a", "请输入数字。")]
        [InlineData("0", "网格间距和时间间隔不能小于1。")]
        public void ABadGridSpacingIsRefusedBeforeAnythingIsPicked(string span, string message)
        {
            Cad.NewDocument();
            Cad.AddBuilding(0, 10, 0, 0, 10, 0, 10, 10, 0, 10);
            Console.SetIn(new StringReader("ALL\n"));

            Assert.Equal(new[] { message }, Calculate(f => FormDriver.Find<TextBox>(f, "textBoxLeastSpan").Text = span));
            // The "ALL" line is still unread, so the check fails before any entities are selected.
            Assert.Equal("ALL", Console.In.ReadLine());
        }

        [Fact]
        public void NoServerToConnectToIsSaid()
        {
            Cad.NewDocument();
            Cad.AddBuilding(0, 10, 0, 0, 10, 0, 10, 10, 0, 10);
            Console.SetIn(new StringReader("ALL\n"));

            Assert.StartsWith("无法连接日照计算服务器：", Calculate(f => { }).Single());
            // A failed connection leaves no parameters stored in the drawing.
            Assert.Null(AsunshineTools.getDwgASunshineParameters(ASunshineCommands.DWG_DATA_VERSION));
        }

        [Fact]
        public void ASelectionWithoutPolylinesIsRefused()
        {
            Cad.NewDocument();
            // Draws a one-cell result into the empty drawing, so "ALL" finds entities but no
            // polyline.
            AsunshineTools.readBinBase64AndDrawSunshinePlan(Convert.ToBase64String(Cad.BigEndian(1, 1, 1, 5)), new ASunshineParameters());
            Console.SetIn(new StringReader("ALL\n"));

            Assert.Equal(new[] { "没有选择楼块（多段线）。" }, Calculate(f => { }));
            Assert.Null(AsunshineTools.getDwgASunshineParameters(ASunshineCommands.DWG_DATA_VERSION));
        }
    }
}
