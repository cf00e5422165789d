/*
 * Runs the rizhao command end to end against a local sunshine server. The fixture picks a free
 * loopback port, writes a one-city list and launches SunshineServer.exe under mono. It then points
 * the plugin at that server through ASUNSHINE_SITE_SUNSHINE. xUnit shares this one server across
 * every test in the class and kills it in Dispose. Each test starts from a fresh drawing holding
 * two buildings and drives the dialogs through FormDriver steps. It then checks the texts drawn
 * into model space, the parameters saved in the drawing and the user file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>在空闲的本机端口上启动日照计算服务器的替代品，它只认识北京</summary>
    public sealed class SunshineServerFixture : IDisposable
    {
        private readonly Process server;

        public SunshineServerFixture()
        {
            // Binding to port 0 lets the OS pick an unused port; the listener is stopped at once
            // so the server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string cityFile = Cad.TempFile();
            File.WriteAllText(cityFile, "北京,北京,116.41,39.90\n");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AsunshineTools.currentExeDir, "SunshineServer.exe") + "\" " + port + " \"" + cityFile + "\"")
            {
                UseShellExecute = false
            });
            // Set before any test runs the command, so the plugin's requests go to this server.
            Environment.SetEnvironmentVariable("ASUNSHINE_SITE_SUNSHINE", "http://127.0.0.1:" + port + "/sunshine/");
            // Polls up to 100 times, 100 ms apart (about 10 seconds), until the server accepts a
            // connection; if it never does, the constructor still returns without error.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    /// <summary>rizhao 从头到尾：对话框、服务器、结果窗口、输出到CAD</summary>
    public class EndToEndTests : IClassFixture<SunshineServerFixture>
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets a new drawing, a new user-file
        /// path and province and city index 0, 0, which the fixture's city list knows.
        /// </summary>
        public EndToEndTests(SunshineServerFixture server)
        {
            Cad.NewDocument();
            // 高楼 0..10 x 0..10 高 30，矮楼在它的东北
            Cad.AddBuilding(0, 30, 0, 0, 10, 0, 10, 10, 0, 10);
            Cad.AddBuilding(0, 6, 20, 20, 26, 20, 26, 26, 20, 26);
            // The command's entity selection reads this line, so "ALL" picks both buildings.
            Console.SetIn(new StringReader("ALL\n"));
            AsunshineTools.base64SettingFilePath = Cad.TempFile();
            Global.IsUserDefineStatic = false;
            Global.ProvinceStatic = Global.CityStatic = 0;
        }

        /// <summary>
        /// The first step fills the dialog with a 2 m grid spacing, least time 10, the
        /// plan-and-line choice and the login, then clicks OK; the caller's steps follow, and a
        /// null step closes the next message box and adds its text to the returned list.
        /// </summary>
        private static List<string> Rizhao(bool planAndLine, params Func<bool>[] after)
        {
            List<string> messages = new List<string>();
            FormDriver.Run(new ASunshineCommands().sunshine, new[]
            {
                FormDriver.Click("SunshineForm", "buttonOK", f =>
                {
                    FormDriver.Find<TextBox>(f, "textBoxLeastSpan").Text = "2";
                    FormDriver.Find<TextBox>(f, "textBoxLeastTime").Text = "10";
                    FormDriver.Find<CheckBox>(f, "checkBoxPlanAndLine").Checked = planAndLine;
                    FormDriver.Find<TextBox>(f, "textBoxUserName").Text = "zhang";
                    FormDriver.Find<TextBox>(f, "textBoxPassword").Text = "123456";
                })
            }.Concat(after.Select(step => step ?? FormDriver.CloseMessage(messages))).ToArray());
            return messages;
        }

        /// <summary>
        /// Example: "8:00" gives 8 * 60 + 0 = 480.
        /// </summary>
        private static int Minutes(string hmm)
        {
            return int.Parse(hmm.Split(':')[0]) * 60 + int.Parse(hmm.Split(':')[1]);
        }

        /// <summary>
        /// The comparisons are strict, so a text lying exactly on a building edge counts as
        /// outside.
        /// </summary>
        private static bool Inside(DBText t, double x0, double y0, double x1, double y1)
        {
            return t.Position.X > x0 && t.Position.X < x1 && t.Position.Y > y0 && t.Position.Y < y1;
        }

        [Fact]
        public void RizhaoDrawsTheSunshineOfEveryGridPointOutsideTheBuildings()
        {
            // Creates the user file first, so after this single run its total count reads 1.
            AsunshineTools.getUPTTM();
            Form shown = null;

            Rizhao(false, FormDriver.Click("ShowSunshineForm", "buttonOK", f => shown = f));

            List<DBText> texts = Cad.Texts();
            Assert.DoesNotContain(texts, t => Inside(t, 0, 0, 10, 10) || Inside(t, 20, 20, 26, 26));
            // Both X and Y run -9, -7, …, 35: (35 - -9) / 2 + 1 = 23 values each.
            int columns = texts.Select(t => t.Position.X).Distinct().Count(), rows = texts.Select(t => t.Position.Y).Distinct().Count();
            // 网格从 -9 起每 2 米一个点，楼内各有 5x5 和 3x3 个点
            Assert.Equal((23, 23), (columns, rows));
            // 529 grid points minus 25 inside the tall block (1, 3, 5, 7, 9 on each axis) and 9
            // inside the short one (21, 23, 25).
            Assert.Equal(23 * 23 - 25 - 9, texts.Count);
            // Single also checks that exactly one text stands at each point looked up.
            Func<double, double, int> at = (x, y) => Minutes(texts.Single(t => t.Position.X == x && t.Position.Y == y).TextString);
            // The point just north of the tall block gets less sunshine than the one just south of
            // it, which gets 480 minutes.
            Assert.True(at(5, 11) < at(5, -1));
            Assert.Equal(8 * 60, at(5, -1));
            // The OK run stores its parameters in the drawing, including the grid spacing typed
            // into the dialog.
            Assert.Equal(2, AsunshineTools.getDwgASunshineParameters(ASunshineCommands.DWG_DATA_VERSION).least_span);
            Assert.True(shown.IsDisposed);
            // The user file is Base64 of UTF-8 JSON; one run raises the total to 1 and keeps the
            // typed login, with the password field compared against a fixed hex string.
            JObject user = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(AsunshineTools.base64SettingFilePath))));
            Assert.Equal((1, "zhang", "e10adc3949ba59abbe56e057f20f883e"),
                ((int)user["cadTotalCalculateTimes"], (string)user["userName"], (string)user["userPassRawMD5"]));
        }

        [Fact]
        public void LineSunshineAlsoStandsJustOutsideTheWallsAndNorthWallsGetNone()
        {
            // With planAndLine on, texts are also placed along the building walls, 0.1 outside
            // them.
            Rizhao(true, FormDriver.Click("ShowSunshineForm", "buttonOK"));

            List<DBText> texts = Cad.Texts();
            // Rows y = -0.1 and y = 10.1 lie off the odd-integer grid rows, so these filters keep
            // only the wall texts; the tolerance absorbs floating-point offsets.
            List<DBText> south = texts.Where(t => Math.Abs(t.Position.Y + 0.1) < 1e-9).ToList();
            List<DBText> north = texts.Where(t => Math.Abs(t.Position.Y - 10.1) < 1e-9).ToList();
            Assert.Equal(5, south.Count);
            Assert.Equal(5, north.Count);
            Assert.All(north, t => Assert.Equal("0:00", t.TextString));
            Assert.All(south, t => Assert.NotEqual("0:00", t.TextString));
        }

        [Fact]
        public void AnUnknownCityIsAnsweredWithTheServersMessageAndNothingIsDrawn()
        {
            // Province index 1 is not in the fixture's one-city list.
            Global.ProvinceStatic = 1;

            Form form = null;
            // The null step closes the server's message box; the dialog is still open afterwards
            // and is cancelled.
            List<string> messages = Rizhao(false, null, FormDriver.Click("SunshineForm", "buttonCancel", f => form = f));

            // The message is exactly one text, naming the province and city indices that were
            // sent.
            Assert.Equal(new[] { "未知的城市：省份 1，城市 0" }, messages);
            Assert.Empty(Cad.Texts());
            // A failed request stores no parameters in the drawing.
            Assert.Null(AsunshineTools.getDwgASunshineParameters(ASunshineCommands.DWG_DATA_VERSION));
            Assert.True(form.IsDisposed);
        }
    }
}
