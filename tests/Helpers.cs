/*
 * Test helpers shared by all the test classes. Cad builds drawings in the working database,
 * captures console output, makes temp paths and writes big-endian result data. FormDriver shows a
 * modal command while a WinForms timer plays scripted steps against its dialogs: filling fields,
 * clicking buttons and recording message boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

// 插件的状态是静态的（当前图形、Global、用户文件），测试一个一个地跑
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace asunshine_vs2008.Tests
{
    /// <summary>测试用的图形</summary>
    static class Cad
    {
        /// <summary>
        /// The returned document is used for its StringsToExecute; the other Cad helpers act on
        /// HostApplicationServices.WorkingDatabase.
        /// </summary>
        public static Document NewDocument()
        {
            return Application.DocumentManager.Add("test.dwg");
        }

        public static BlockTableRecord ModelSpace()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            // The transaction is left open and not disposed, so the returned record stays writable
            // for the caller.
            Transaction tr = db.TransactionManager.StartTransaction();
            return (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
        }

        /// <summary>闭合多段线楼块，xy 依次是各顶点的 x、y</summary>
        public static ObjectId AddBuilding(double elevation, double thickness, params double[] xy)
        {
            // Elevation is the base and Thickness the height, so AddBuilding(0, 30, …) stands a
            // 30-unit-tall block on 0.
            Polyline pl = new Polyline { Closed = true, Elevation = elevation, Thickness = thickness };
            // Integer division drops a trailing odd value: 8 values give 4 vertices. Zero bulge
            // and widths give straight edges.
            for (int i = 0; i < xy.Length / 2; i++)
            {
                pl.AddVertexAt(i, new Point2d(xy[2 * i], xy[2 * i + 1]), 0, 0, 0);
            }
            return ModelSpace().AppendEntity(pl);
        }

        public static List<DBText> Texts()
        {
            Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            // Model space is enumerated as object ids, each opened read-only in a second
            // transaction, and only DBText entities are kept.
            return ModelSpace().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<DBText>().ToList();
        }

        public static string Output(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            // The finally block restores the previous writer even when the action throws, so later
            // output is not lost into this writer.
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return writer.ToString();
        }

        public static string TempFile()
        {
            // Only a path is made, no file; the GUID keeps the paths of separate calls apart.
            return Path.Combine(Path.GetTempPath(), "asunshine-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>服务器的二进制格式：int 和 double，大端序</summary>
        public static byte[] BigEndian(params object[] values)
        {
            // Each int becomes 4 bytes and any other value is unboxed as a double into 8 bytes,
            // then reversed; this gives big-endian on a little-endian host. Example: 6 becomes 00
            // 00 00 06. A value that is neither int nor double throws InvalidCastException.
            return values.SelectMany(v => (v is int i ? BitConverter.GetBytes(i) : BitConverter.GetBytes((double)v)).Reverse()).ToArray();
        }
    }

    /// <summary>用 WinForms 的 Timer 操作模态窗口：每一步返回 true 后才进入下一步，按钮通过 BeginInvoke 点击</summary>
    static class FormDriver
    {
        public static void Run(Action showModal, params Func<bool>[] steps)
        {
            int step = 0;
            Stopwatch watch = Stopwatch.StartNew();
            // The WinForms timer ticks on the UI thread, inside the message loop of the modal
            // dialog that showModal opens.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // A step returns false while its window is not up yet and is retried on the
                    // next tick, 100 ms later.
                    if (step < steps.Length && steps[step]())
                    {
                        step++;
                    }
                    else if (watch.Elapsed.TotalSeconds > 60)
                    {
                        // After 60 seconds the visible forms are closed, so showModal returns and
                        // the assertion below shows how many steps passed; this also fires once
                        // every step has passed if a window is still open.
                        OpenForms().ForEach(f => f.Close());
                    }
                };
                timer.Start();
                showModal();
            }
            Assert.Equal(steps.Length, step);
        }

        private static List<Form> OpenForms()
        {
            return System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Searches child controls recursively; Single throws unless exactly one control has
            // that name.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static Func<bool> Click(string formType, string button, Action<Form> before = null)
        {
            return () =>
            {
                // LastOrDefault takes the most recently opened visible form of that type.
                Form form = OpenForms().LastOrDefault(f => f.GetType().Name == formType);
                if (form == null)
                {
                    return false;
                }
                // The before callback runs synchronously on the UI thread, so fields are set
                // before the click is handled.
                before?.Invoke(form);
                // BeginInvoke queues the click so this tick returns first; a click that opens
                // another modal window would otherwise block the timer handler.
                form.BeginInvoke(new Action(Find<Button>(form, button).PerformClick));
                return true;
            };
        }

        /// <summary>关掉 Mono 的消息框，记下它的文字</summary>
        public static Func<bool> CloseMessage(List<string> messages)
        {
            return () =>
            {
                Form form = OpenForms().LastOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (form == null)
                {
                    return false;
                }
                // The text is read from Mono's non-public msgbox_text instance field by
                // reflection.
                messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                // Closing is queued the same way clicks are.
                form.BeginInvoke(new Action(form.Close));
                return true;
            };
        }
    }
}
