/*
 * When AutoCAD loads this extension, Initialize creates an ASunshineCommands instance and calls
 * its Initialize; Terminate does nothing.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;

namespace asunshine_vs2008
{
    /// <summary>
    /// 插件主类，实现了IExtensionApplication接口
    /// </summary>
    public class MyPlugin : IExtensionApplication
    {

        void IExtensionApplication.Initialize()
        {
            new ASunshineCommands().Initialize();
        }

        void IExtensionApplication.Terminate()
        {
        }

    }

}
