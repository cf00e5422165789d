// AutoCAD .NET API 的简单替身（AutoCAD 是宿主程序，这里不重建）：Autodesk.AutoCAD.Colors 中插件调用的成员。
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByAci = 195
    }

    public class Color
    {
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }

        private Color(ColorMethod colorMethod, short colorIndex)
        {
            ColorMethod = colorMethod;
            ColorIndex = colorIndex;
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            return new Color(colorMethod, colorIndex);
        }
    }
}
