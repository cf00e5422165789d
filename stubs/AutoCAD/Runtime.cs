// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.Runtime 中插件调用的成员。
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 2,
        Session = 0x200000
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }

        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }

        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LispFunctionAttribute : Attribute
    {
        public string GlobalName { get; }
        public string LocalizedNameId { get; }

        public LispFunctionAttribute(string globalName, string localizedNameId)
        {
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
        }
    }

    /// <summary>宿主只在这些类里找命令（没有此属性时找全部公开类型）</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class CommandClassAttribute : Attribute
    {
        public Type Type { get; }

        public CommandClassAttribute(Type type)
        {
            Type = type;
        }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>每个 .NET 类型对应唯一一个 RXClass</summary>
    public class RXClass
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();

        private RXClass() { }

        /// <summary>
        /// Hands out one empty RXClass per type, cached under a lock. AutoCAD's GetClass returns
        /// the registered runtime class, which has a name and a parent.
        /// </summary>
        public static RXClass GetClass(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out RXClass c))
                {
                    c = classes[type] = new RXClass();
                }
                return c;
            }
        }
    }
}
