/*
 * Checks the plugin's loading and its menu commands in a running AutoCAD session. Each test starts
 * with the asunshine_2008.cuix menu file deleted and MENUNAME pointing at a fresh temp path. It
 * then checks printed messages, the menu files written, system variables and the strings queued on
 * the document for execution.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Runtime;
using Xunit;

namespace asunshine_vs2008.Tests
{
    /// <summary>加载插件（菜单和可信路径）、ssmenu、smenu 和模板命令</summary>
    public class PluginTests
    {
        private readonly string customFile = AsunshineTools.currentExeDir + "\\asunshine_2008.cuix";

        /// <summary>
        /// Deleting the file makes Initialize and ssmenu take their create path unless a test
        /// writes the file; the new MENUNAME has no main CUIX until a test saves one.
        /// </summary>
        public PluginTests()
        {
            File.Delete(customFile);
            Application.SetSystemVariable("MENUNAME", Cad.TempFile());
        }

        [Fact]
        public void LoadingThePluginWritesTheMenuQueuesItsCuiloadAndTrustsTheFolder()
        {
            // The assembly's CommandClass attribute must name ASunshineCommands for AutoCAD to
            // register its commands.
            Assert.Contains(typeof(ASunshineCommands), typeof(MyPlugin).Assembly.GetCustomAttributes(typeof(CommandClassAttribute), false)
                .Cast<CommandClassAttribute>().Select(a => a.Type));
            Application.SetSystemVariable("TRUSTEDPATHS", "c:\\other");
            Document doc = Cad.NewDocument();
            IExtensionApplication plugin = new MyPlugin();

            // "还没有，创建此文件" is printed when the menu file is missing, and the file is then written.
            Assert.Contains("还没有，创建此文件", Cad.Output(plugin.Initialize));

            string menu = File.ReadAllText(customFile);
            Assert.Contains("快速平面日照", menu);
            Assert.Contains("^C^C_rizhao", menu);
            // cuiload is queued on the document rather than run at once; the first queued string
            // loads the new file.
            Assert.Equal("_.cuiload " + customFile + " ", doc.StringsToExecute.First());
            string trusted = "c:\\other;" + AsunshineTools.currentExeDir;
            // The plugin folder is appended after the existing entry with a semicolon.
            Assert.Equal(trusted, Application.GetSystemVariable("TRUSTEDPATHS"));

            // A second Initialize leaves TRUSTEDPATHS as it was, without appending the folder
            // again.
            Cad.Output(plugin.Initialize);
            Assert.Equal(trusted, Application.GetSystemVariable("TRUSTEDPATHS"));
        }

        [Fact]
        public void SsmenuLoadsAPresentMenuFileWithoutWritingItAndSaysWhenItIsLoaded()
        {
            File.WriteAllText(customFile, "MenuGroup\t快速日照\n");
            Document doc = Cad.NewDocument();

            Assert.Contains("已经有了，加载之", Cad.Output(new ASunshineCommands().AddsSunshineMenu));
            // A menu file that is already present is loaded as written, not overwritten.
            Assert.Equal("MenuGroup\t快速日照\n", File.ReadAllText(customFile));
            Assert.Equal("_.cuiload " + customFile + " ", doc.StringsToExecute.First());

            // A main CUIX at MENUNAME that lists the file as a partial makes the file count as
            // loaded for the next document.
            CustomizationSection main = new CustomizationSection();
            main.PartialCuiFiles.Add(customFile);
            main.SaveAs(Application.GetSystemVariable("MENUNAME") + ".cuix");
            doc = Cad.NewDocument();

            Assert.Contains("已经加载", Cad.Output(new ASunshineCommands().AddsSunshineMenu));
            Assert.Empty(doc.StringsToExecute);
        }

        [Fact]
        public void SmenuQueuesItsCuiloadAndRestoresTheVariables()
        {
            // Starting from CMDECHO 1 shows that the command sets it to 0 and queues a Lisp call
            // that puts 1 back.
            Application.SetSystemVariable("CMDECHO", (short)1);
            Document doc = Cad.NewDocument();
            string cuiFile = AsunshineTools.currentExeDir + "\\asunshine.cuix";
            File.Delete(cuiFile);

            new ASunshineCommands().AddsSunshineMenu_old();

            Assert.Equal(0, Application.GetSystemVariable("CMDECHO"));
            Assert.Equal("_.cuiload " + cuiFile + " ", doc.StringsToExecute.First());
            Assert.Contains("ID_MyPop1", File.ReadAllText(cuiFile));
            Assert.Equal("(setvar \"CMDECHO\" 1)(princ) ", doc.StringsToExecute.Last());
        }

        [Fact]
        public void TemplateCommandsWriteTheirMessagePickAndReturnOneToLisp()
        {
            Cad.NewDocument();
            ASunshineCommands commands = new ASunshineCommands();

            // The text is tab-separated and ends with a newline.
            Assert.Equal("Writing\tmessage\tto\tthe\tcommand\tline...\n", Cad.Output(commands.MyCommand));
            System.Console.SetIn(new StringReader("ALL\n"));
            // MyPickFirst consumes the "ALL" line as its selection, leaving the input empty.
            Cad.Output(commands.MyPickFirst);
            Assert.Null(System.Console.In.ReadLine());
            Assert.Equal(1, commands.MyLispFunction(null));
        }
    }
}
