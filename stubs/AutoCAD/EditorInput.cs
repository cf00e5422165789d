// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.EditorInput 中插件调用的成员。
// 命令行就是控制台：GetSelection 提示“选择对象:”并读一行，ALL 选模型空间全部实体，十六进制句柄选对应实体，空行或输入结束为取消。
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        Cancel = -5002,
        OK = 5100
    }

    public class Editor
    {
        private readonly Database database;

        internal Editor(Database database)
        {
            this.database = database;
        }

        public void WriteMessage(string message)
        {
            Console.Write(message);
        }

        /// <summary>
        /// An empty body: unlike AutoCAD, which regenerates the drawing display, this does nothing.
        /// </summary>
        public void Regen() { }

        public IDisposable StartUserInteraction(Control modalForm)
        {
            // Returns a no-op scope, so the form stays as it is, unlike AutoCAD, which hides the
            // modal form while the user picks in the drawing.
            return new UserInteraction();
        }

        public PromptSelectionResult GetSelection()
        {
            Console.Write("\n选择对象: ");
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
            {
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            }
            string[] words = line.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool all = words.Any(w => w.Equals("ALL", StringComparison.OrdinalIgnoreCase));
            List<ObjectId> ids = new List<ObjectId>();
            foreach (ObjectId id in database.ModelSpace)
            {
                if (all || words.Any(w => w.Equals(id.ToString(), StringComparison.OrdinalIgnoreCase)))
                {
                    ids.Add(id);
                }
            }
            Console.WriteLine("找到 " + ids.Count + " 个");
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids.ToArray()));
        }

        private class UserInteraction : IDisposable
        {
            public void Dispose() { }
        }
    }

    public class PromptSelectionResult
    {
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }

        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] ids;

        internal SelectionSet(ObjectId[] ids)
        {
            this.ids = ids;
        }

        public ObjectId[] GetObjectIds()
        {
            return ids;
        }
    }
}
