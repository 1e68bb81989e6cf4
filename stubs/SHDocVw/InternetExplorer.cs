// Stand-in for Interop.SHDocVw (Windows' ieframe.dll): only the member of
// InternetExplorer that NORVAREN's BHO calls, under the real interface's IID.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// The browser that Explorer hands to a browser helper object (IWebBrowser2).
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InternetExplorer
    {
        [DispId(503)]
        void ShowBrowserBar([In, MarshalAs(UnmanagedType.Struct)] ref object pvaClsid, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarShow, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object pvarSize);
    }
}
