/*
 * Adds a pull-down menu for the sunshine command to AutoCAD through a partial customization file
 * kept beside the assembly, adds the assembly directory to TRUSTEDPATHS, and opens SunshineForm
 * from the rizhao command. AddsSunshineMenu does one of three things: it finds the partial file
 * already loaded, loads an existing file, or builds and saves a new one. In the last two cases
 * LoadMyCui queues the load on the command line. AlgebraicArea gives signed areas for triangles,
 * arc segments and polylines; a polyline's area is a fan of triangles from its first vertex plus
 * the chord-to-arc area of each bulged segment.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Reflection;
using System.IO;

using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Geometry;

using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

[assembly: CommandClass(typeof(asunshine_vs2008.ASunshineCommands))]
namespace asunshine_vs2008
{
    public class ASunshineCommands
    {
        /// <summary>
        /// Sets up the menu first and then the trusted path; AddsSunshineMenu reads the active
        /// document's Editor, so a document must be open.
        /// </summary>
        public void Initialize()
        {

            AddsSunshineMenu();
            setTrustPaths();
        }
        public void Terminate()
        {
        }

        [CommandMethod("ssmenu")]
        public void AddsSunshineMenu() {
            
            string strExeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // The partial file is looked for in the assembly's own directory.
            string customFile = strExeDir + "\\" + "asunshine_2008.cuix";

            string mgroup = "快速日照";

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            //变量保存
            string menuName = (string)Application.GetSystemVariable("MENUNAME") + ".cuix";

            //加载 CustomStection对像
            CustomizationSection cs = new CustomizationSection(menuName);

            // The check uses the bare file name, not customFile's full path.
            PartialCuiFileCollection pcfc = cs.PartialCuiFiles;
            if (pcfc.Contains("asunshine_2008.cuix")) {

                ed.WriteMessage("\n用户自定义菜单文件 \"" + customFile + "\" 已经加载。");
                return;
            }
            else if (System.IO.File.Exists(customFile)){
                // An existing file is loaded as it is, without being rebuilt.
                ed.WriteMessage("\n用户自定义菜单文件 \"" + customFile + "\" 已经有了，加载之。");
                LoadMyCui(customFile);
                return;
            }

           

            ed.WriteMessage("\n用户自定义菜单文件 \"" + customFile + "\" 还没有，创建此文件。");

            // A new, empty section built in memory; its menu group name is the group that the
            // macro and the pop menu join.
            CustomizationSection mcs = new CustomizationSection();
            mcs.MenuGroupName = mgroup;

            MacroGroup mg = new MacroGroup(mgroup, mcs.MenuGroup);
            // The macro ^C^C_rizhao cancels any running command twice and then starts the rizhao
            // command defined below.
            MenuMacro xxMacro = new MenuMacro(mg, "快速平面日照", "^C^C_rizhao", "ID_rizhao");

            //加新菜单
            System.Collections.Specialized.StringCollection strCol = new System.Collections.Specialized.StringCollection();
            // POP15 is the alias given to the new pull-down menu.
            strCol.Add("POP15");

            PopMenu mymenu = new PopMenu(mgroup, strCol, "ID_MyPop1", mcs.MenuGroup);
            PopMenuItem newPopProjectItem = new PopMenuItem(xxMacro, "快速平面日照", mymenu, -1);

          

            //保存
            mcs.SaveAs(customFile);
            // The file is saved before loading because LoadMyCui loads it from disk by path.
            LoadMyCui(customFile);
        }

        /// <summary>
        /// Zeroing FILEDIA makes cuiload take the file name from the command string instead of
        /// showing a dialog, and zeroing CMDECHO keeps the queued input quiet. SendStringToExecute
        /// only queues input, so the old values are restored by queued setvar expressions that run
        /// after cuiload. Direct calls would restore them before the load ran. Each trailing space
        /// acts as Enter.
        /// </summary>
        private void LoadMyCui(string cuiFile) {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            object oldecho = Application.GetSystemVariable("CMDECHO");
            object oldFileDia = Application.GetSystemVariable("FILEDIA");
            Application.SetSystemVariable("CMDECHO", 0);
            Application.SetSystemVariable("FILEDIA", 0);
            //Reload cui resource
            doc.SendStringToExecute("_.cuiload " + cuiFile + " ", false, false, false);
            doc.SendStringToExecute("(setvar \"FILEDIA\" " + oldFileDia.ToString() + ")" + "(princ) ", false, false, false);
            doc.SendStringToExecute("(setvar \"CMDECHO\" " + oldecho.ToString() + ")" + "(princ) ", false, false, false);
        }

        /// <summary>
        /// Older menu builder: it opens or creates asunshine.cuix under the asunshine group,
        /// defines the macro with an icon from the icons folder, and adds a pop menu aliased
        /// MyPop1. Its own setvar restores are queued after the ones LoadMyCui already queues.
        /// </summary>
        [CommandMethod("smenu")]
        public void AddsSunshineMenu_old()
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                object oldecho = Application.GetSystemVariable("CMDECHO");
                object oldFileDia = Application.GetSystemVariable("FILEDIA");
                Application.SetSystemVariable("CMDECHO", 0);
                Application.SetSystemVariable("FILEDIA", 0);

                //Get the path to the dll assembly
                string strExeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                //Load up the cui main and partial, and add the new pull-down menu
                CustomizationSection mcs = new CustomizationSection(cuiFile, menuGroupName);

                MenuMacro xxMacro = new MenuMacro("ID_rizhao", "快速平面日照", "^C^C_rizhao ", "快速平面日照:   RIZHAO", strExeDir + "\\icons\\asunshine.bmp", strExeDir + "\\icons\\asunshine.bmp");

                //添加新菜单
                System.Collections.Specialized.StringCollection strCol = new System.Collections.Specialized.StringCollection();
                strCol.Add("MyPop1");
                PopMenu mymenu = new PopMenu(menuGroupName, strCol, "ID_MyPop1", mcs.MenuGroup);

                mcs.SaveAs(cuiFile);
                LoadMyCui(cuiFile);

                //Return the old echo mode and filedia setting
                doc.SendStringToExecute("(setvar \"FILEDIA\" " + oldFileDia.ToString() + ")" + "(princ) ", false, false, false);
                doc.SendStringToExecute("(setvar \"CMDECHO\" " + oldecho.ToString() + ")" + "(princ) ", false, false, false);
            }

            [CommandMethod("rizhao")]
            public void sunshine()
            {
                // Parameters stored in the drawing for DWG_DATA_VERSION prefill the form; when
                // none come back, the form opens with its defaults. In both cases the dialog is
                // modal and is disposed once it closes.
                ASunshineParameters lastParameters = AsunshineTools.getDwgASunshineParameters (DWG_DATA_VERSION);
                if (lastParameters != null)
                {
                    SunshineForm sunshineForm = new SunshineForm(lastParameters);
                    Application.ShowModalDialog(null, sunshineForm, false);
                    sunshineForm.Dispose();
                }
                else
                {
                    SunshineForm sunshineForm = new SunshineForm();
                    Application.ShowModalDialog(null, sunshineForm, false);
                    sunshineForm.Dispose();
                }
 
            }

        [CommandMethod("MyGroup", "MyCommand", "MyCommandLocal", CommandFlags.Modal)]
        public void MyCommand() // This method can have any name
        {
            
            Document doc =
              Autodesk.AutoCAD.ApplicationServices.Application.
                DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Prints a tab-separated message to the command line.
            ed.WriteMessage("Writing\tmessage\tto\tthe\tcommand\tline...\n");
        }

        [CommandMethod("MyGroup", "MyPickFirst", "MyPickFirstLocal",
                   CommandFlags.UsePickSet)]
        public void MyPickFirst() // This method can have any name
        {
            // UsePickSet lets GetSelection use objects that were already selected before the
            // command started.
            PromptSelectionResult result =
              Autodesk.AutoCAD.ApplicationServices.Application.
                DocumentManager.MdiActiveDocument.Editor.GetSelection();
        }

        [CommandMethod("MyGroup", "MySessionCmd", "MySessionCmdLocal",
                   CommandFlags.Session)]
        public void MySessionCmd() // This method can have any name
        {
        }

        /// <summary>
        /// Returns 1 to the calling LISP expression whatever args holds.
        /// </summary>
        [LispFunction("MyLispFunction", "MyLispFunctionLocal")]
        public int MyLispFunction(ResultBuffer args) // This method can have any name
        {
            // Pass a value back to LISP...
            return 1;
        }
        
        private string cuiFile = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\asunshine.cuix";
        private string menuGroupName = "asunshine";
        /// <summary>
        /// Captured once when the class is constructed, so it refers to the document that was
        /// active at that moment.
        /// </summary>
        Document activeDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        public static double EPSILON = 0.000001;
        /// <summary>
        /// Passed to getDwgASunshineParameters when saved parameters are read from the drawing.
        /// </summary>
        public static int DWG_DATA_VERSION = 3;

        /// <summary>
        /// 设置CAD的信任路径，添加插件路径到信任路径，这样设置之后可以减少安全设置的通知，并放心加载。
        /// 特别是在不同地方生成插件的时候需要此代码。
        /// </summary>
        public static void setTrustPaths() {

            //取得可信路径
            string trustedPaths = (string)Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("TRUSTEDPATHS");
            // Lowercasing makes the membership test below case-insensitive.
            string lowerCasedPaths = trustedPaths.ToLower();

            //串转数组
            List<string> paths = new List<string>(lowerCasedPaths.Split(new Char[] { ';' }));

            //得到 exe 所在目录
            string codebase = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string moduleDir = System.IO.Path.GetDirectoryName(codebase);

            //当前dll目录加入dll的“可信方式加载”目录
            if (!paths.Contains (moduleDir.ToLower())) {

                // The directory is added only when it is absent, so repeated loads add no
                // duplicates. The value written back is the lowercased existing entries followed
                // by this directory as it stands.
                paths.Add(moduleDir);
                Application.SetSystemVariable("TRUSTEDPATHS", string.Join(";", paths.ToArray()));
               
            }
           
        }
    }
        
    public static class AlgebraicArea
    {
        public static double GetArea(Point2d pt1, Point2d pt2, Point2d pt3)
        {
            // Half the cross product of pt1→pt2 and pt1→pt3, positive for a counterclockwise turn.
            // For (0,0),(1,0),(0,1): (1·1 − 0·0)/2 = 0.5.
            return ((pt2.X - pt1.X) * (pt3.Y - pt1.Y) - (pt3.X - pt1.X) * (pt2.Y - pt1.Y)) / 2.0;
        }

        /// <summary>
        /// 计算圆弧与其弦所围弓形的有向面积
        /// </summary>
        /// <returns></returns>
        public static double GetArea(this CircularArc2d arc)
        {
            double radius = arc.Radius;
            // Subtracts the angles in the arc's direction of travel. The area between arc and
            // chord is r²(θ − sin θ)/2; a semicircle of radius 1 gives (π − 0)/2 = π/2.
            double angle = arc.IsClockWise ? arc.StartAngle - arc.EndAngle : arc.EndAngle - arc.StartAngle;
            return radius * radius * (angle - Math.Sin(angle)) / 2;
        }

        /// <summary>
        /// 计算Polyline有向可积体的面积（顺时针和逆时针产生的面积是相反的, 有些Polyline虽然看似封闭的, 但未必有封口即最后一个点与第一个点重合, 因此要考虑到)
        /// </summary>
        /// <returns></returns>
        public static double GetArea(this Polyline pline)
        {
            double area = 0;
            // Fan triangulation: each triangle (first, i, i+1) adds its signed area. For the
            // square (0,0),(1,0),(1,1),(0,1), last is 3 and the two triangles give 0.5 + 0.5 = 1.
            int last = pline.NumberOfVertices - 1;
            Point2d first = pline.GetPoint2dAt(0);


            // Bulge i describes the segment from vertex i to i+1; segment 0 is handled here
            // because the loop starts at 1.
            if (pline.GetBulgeAt(0) != 0) //圆弧
            {
                //先处理第一条bulge，后面的每个点都会接上一个点，因此最后需要处理最后一个bulge
                area += GetArea(pline.GetArcSegment2dAt(0));
            }

            //只有2点只能组成一条直线，面积为0；size < 3;
            //有三点可组成三角形开始求面积
            for (int i = 1; i < last; i++)
            {

                //求直线段的面积
                area += GetArea(first, pline.GetPoint2dAt(i), pline.GetPoint2dAt(i + 1));

                //处理第一个直线段后面跟bulge的情况，第一个直线段开始会变成圆弧
                if (pline.GetBulgeAt(i) != 0)
                {
                    // Adds the arc-to-chord area of segment i on top of the triangle area already
                    // counted for that chord.
                    area += GetArea (pline.GetArcSegment2dAt(i));
                }

            }

            //如果最后一个bulge不是0且又是封闭的Polyline(需要判断封闭性)，那么可认为最后一个点等于第一个点(需要加计圆弧)
            if (pline.GetBulgeAt(last) != 0 && pline.Closed)
            {
                // The closing segment runs from the last vertex back to the first, carries the
                // last vertex's bulge, and exists only on a closed polyline.
                area += GetArea ( pline.GetArcSegment2dAt (last));
            }

            return area;
        }
    }
}
