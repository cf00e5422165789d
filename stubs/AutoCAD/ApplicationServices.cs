// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.ApplicationServices 中插件调用的成员。
// 系统变量放在一个字典里；SendStringToExecute 把字符串排进宿主的命令行队列（example/ 在当前命令之后执行它们）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "MENUNAME", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "acad") },
            { "CMDECHO", (short)1 },
            { "FILEDIA", (short)1 },
            { "TRUSTEDPATHS", "" }
        };

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static object GetSystemVariable(string name)
        {
            return systemVariables[name];
        }

        public static void SetSystemVariable(string name, object value)
        {
            systemVariables[name] = value;
        }

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow, bool persistSizeAndPosition)
        {
            // persistSizeAndPosition is ignored, so this stub never saves or restores the dialog's
            // size and position, unlike AutoCAD, which does so when it is true.
            return formToShow.ShowDialog(owner);
        }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }

        /// <summary>新建图形并把它设为当前图形</summary>
        public Document Add(string templateFileName)
        {
            MdiActiveDocument = new Document(templateFileName);
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        public string Name { get; }
        public Database Database { get; } = new Database();
        public Editor Editor { get; }

        /// <summary>SendStringToExecute 排队、等宿主执行的字符串</summary>
        public Queue<string> StringsToExecute { get; } = new Queue<string>();

        internal Document(string name)
        {
            Name = name;
            Editor = new Editor(Database);
        }

        public DocumentLock LockDocument()
        {
            // The returned lock's Dispose does nothing, so no document is really locked, unlike
            // AutoCAD, where LockDocument holds a lock until disposed.
            return new DocumentLock();
        }

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // The strings are only queued and nothing here runs them, unlike AutoCAD, which
            // executes them on its command line; activate, wrapUpInactiveDoc and echoCommand are
            // all ignored.
            StringsToExecute.Enqueue(command);
        }
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}
