// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.Customization 中插件调用的成员。
// 菜单文件存成纯文本，一行一项（以制表符分隔）：MenuGroup、MenuMacro、PopMenu、PopMenuItem、PartialCuiFile；
// new CustomizationSection(文件) 把它读回来，文件不存在时得到空的菜单。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        private readonly List<string> loadedLines = new List<string>();

        public MenuGroup MenuGroup { get; } = new MenuGroup();

        public PartialCuiFileCollection PartialCuiFiles { get; } = new PartialCuiFileCollection();

        public string MenuGroupName
        {
            get { return MenuGroup.Name; }
            set { MenuGroup.Name = value; }
        }

        public CustomizationSection() { }

        public CustomizationSection(string fileName) : this(fileName, "") { }

        public CustomizationSection(string fileName, string menuGroupName)
        {
            MenuGroupName = menuGroupName;
            if (!File.Exists(fileName))
            {
                return;
            }
            // MenuMacro, PopMenu and PopMenuItem lines are kept as raw text in loadedLines and
            // never rebuilt into MenuGroup objects. So a loaded file's macros and menus do not
            // show up in MenuGroup.MacroGroups or MenuGroup.PopMenus, unlike AutoCAD, which loads
            // them into that object model.
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] parts = line.Split('\t');
                if (parts[0] == "MenuGroup")
                {
                    MenuGroupName = parts[1];
                }
                else if (parts[0] == "PartialCuiFile")
                {
                    PartialCuiFiles.Add(parts[1]);
                }
                else
                {
                    loadedLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Writes a plain tab-separated text file, unlike AutoCAD, which writes a real CUIx file.
        /// The loaded lines are written back unchanged first, followed by the objects added since.
        /// A menu that was loaded and then added again therefore appears twice in the saved file.
        /// </summary>
        public void SaveAs(string fileName)
        {
            List<string> lines = new List<string> { "MenuGroup\t" + MenuGroupName };
            lines.AddRange(loadedLines);
            foreach (MacroGroup group in MenuGroup.MacroGroups)
            {
                lines.AddRange(group.MenuMacros.Select(m => string.Join("\t", "MenuMacro", group.Name, m.ElementID, m.Name, m.Command)));
            }
            foreach (PopMenu menu in MenuGroup.PopMenus)
            {
                lines.Add(string.Join("\t", "PopMenu", menu.ElementID, menu.Name, string.Join(",", menu.Aliases.Cast<string>())));
                lines.AddRange(menu.PopMenuItems.Select(i => string.Join("\t", "PopMenuItem", menu.ElementID, i.Name, i.Macro.ElementID)));
            }
            lines.AddRange(PartialCuiFiles.Select(f => "PartialCuiFile\t" + f));
            File.WriteAllLines(fileName, lines);
        }
    }

    /// <summary>局部菜单文件；Contains 只比较文件名，\ 和 / 都当作目录分隔符</summary>
    public class PartialCuiFileCollection : IEnumerable<string>
    {
        private readonly List<string> files = new List<string>();

        public void Add(string fileName)
        {
            files.Add(fileName);
        }

        public bool Contains(string fileName)
        {
            return files.Any(f => string.Equals(NameOf(f), NameOf(fileName), StringComparison.OrdinalIgnoreCase));
        }

        private static string NameOf(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        public IEnumerator<string> GetEnumerator() => files.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MenuGroup
    {
        public string Name { get; set; }
        public List<MacroGroup> MacroGroups { get; } = new List<MacroGroup>();
        public List<PopMenu> PopMenus { get; } = new List<PopMenu>();
    }

    public class MacroGroup
    {
        public string Name { get; }
        public List<MenuMacro> MenuMacros { get; } = new List<MenuMacro>();

        public MacroGroup(string name, MenuGroup owner)
        {
            Name = name;
            owner.MacroGroups.Add(this);
        }
    }

    public class MenuMacro
    {
        public string ElementID { get; }
        public string Name { get; }
        public string Command { get; }

        public MenuMacro(MacroGroup owner, string name, string command, string tag)
        {
            ElementID = tag;
            Name = name;
            Command = command;
            owner.MenuMacros.Add(this);
        }

        /// <summary>不属于任何宏组的宏</summary>
        public MenuMacro(string tag, string name, string command, string helpString, string smallImage, string largeImage)
        {
            ElementID = tag;
            Name = name;
            Command = command;
        }
    }

    public class PopMenu
    {
        public string Name { get; }
        public StringCollection Aliases { get; }
        public string ElementID { get; }
        public List<PopMenuItem> PopMenuItems { get; } = new List<PopMenuItem>();

        public PopMenu(string name, StringCollection aliases, string tag, MenuGroup owner)
        {
            Name = name;
            Aliases = aliases;
            ElementID = tag;
            owner.PopMenus.Add(this);
        }
    }

    public class PopMenuItem
    {
        public MenuMacro Macro { get; }
        public string Name { get; }

        /// <summary>index 为 -1 时加到菜单末尾</summary>
        public PopMenuItem(MenuMacro macro, string name, PopMenu owner, int index)
        {
            Macro = macro;
            Name = name;
            owner.PopMenuItems.Insert(index < 0 ? owner.PopMenuItems.Count : index, this);
        }
    }
}
