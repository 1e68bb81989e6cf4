using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Timers;
using System.Threading;
using SHDocVw;

namespace NORVAREN
{
    #region COM object definitions

    /// <summary>
    /// Object with site interface
    /// </summary>
    [
        GuidAttribute("FC4801A3-2BA9-11CF-A229-00AA003D7352"),
        ComImport,
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IObjectWithSite
    {
        [PreserveSig]
        int SetSite([MarshalAs(UnmanagedType.IUnknown)]object site);
        [PreserveSig]
        int GetSite(ref Guid guid, out IntPtr ppvSite);
    }

    #endregion
    [GuidAttribute("45d30484-7ded-43d9-957a-d2fd1f046511"),
    ClassInterface(ClassInterfaceType.None)]
    public class BHO : IObjectWithSite
    {
        private System.Timers.Timer t1 = new System.Timers.Timer(1000);
        [DllImport("USER32.DLL", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(IntPtr handle, System.Text.StringBuilder text, int MaxLen);
        [DllImport("USER32.DLL", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();
        [DllImport("USER32.DLL", SetLastError = true)]
        internal static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);
        [DllImport("USER32.DLL", EntryPoint = "GetWindow")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int wFlag);

        InternetExplorer explorer = null;
        bool bBndShow = false;
        int numofss = 0;
        private bool bFirst = true;
        private IntPtr phExplr = new IntPtr(0);
        private IntPtr pToolBar = new IntPtr(0);
        private IntPtr pMsc_prg32 = new IntPtr(0);
        int iShowBar = 0;

        public static string BHOKEYNAME = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        public static string BHOGuid = "{f3bd2931-690b-3efc-92ac-c1efff5fc6fb}";


        #region COM Registration
        /// <summary>
        /// This function is called when the class is registered
        /// with regasm.exe /codebase option
        /// </summary>
        /// <param name="t">The type(class) being registered</param>
        [ComRegisterFunction]
        public static void RegisterBHO(Type t)
        {
            RegistryKey registryKey
                = Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);

            if (registryKey == null)
            {
                registryKey = Registry.LocalMachine.CreateSubKey(BHOKEYNAME);
            }

            string guid = t.GUID.ToString("B");

            RegistryKey bhoKey = registryKey.OpenSubKey(guid, true);
            if (bhoKey == null)
            {
                bhoKey = registryKey.CreateSubKey(guid);
            }
            bhoKey.SetValue("NORVAREN", 1);

            registryKey.Close();
            bhoKey.Close();
        }

        /// <summary>
        /// This function is called when the class is unregistered
        /// with regasm.exe /u option
        /// </summary>
        /// <param name="t">The type(class) being unregistered</param>
        [ComUnregisterFunction]
        public static void UnregisterBHO(Type t)
        {
            RegistryKey registryKey
                = Registry.LocalMachine.OpenSubKey(BHOKEYNAME, true);
            string guid = t.GUID.ToString("B");

            if (registryKey != null)
            {
                registryKey.DeleteSubKey(guid, false);
            }
            RegistryKey NORVAREN_Key = Registry.CurrentUser.OpenSubKey(@"Software", true);

            if (NORVAREN_Key != null)
            {
                NORVAREN_Key.DeleteSubKey("NORVAREN", false);
            }
        }
        #endregion

        #region BHO runtime fucntions
        /// <summary>
        /// called when the BHO is instanciated
        /// </summary>
        /// <param name="site">the IWebBrowser2 object as a COM obj</param>
        public int SetSite(object site)
        {
            RegistryKey NORVAREN_Key = Registry.CurrentUser.OpenSubKey(@"Software\ExampleVendor\RescuePlan", true);
            if (site != null)
            {
                explorer = (InternetExplorer)site;
                if (numofss++ == 0)
                {
                    t1.Elapsed += t1_TimeUp;
                }
                t1.Start();
                if (NORVAREN_Key != null)
                {
                    iShowBar = (int)NORVAREN_Key.GetValue("ShowBar", 0);
                    if (iShowBar == 1)
                    {
                        ShowBrowserBar(true);
                        NORVAREN_Key.SetValue("ShowBar", 0, RegistryValueKind.DWord);
                    }
                    else
                    {
                        ShowBrowserBar(false);
                    }
                    NORVAREN_Key.Close();
                }
                else
                {
                    ShowBrowserBar(false);
                }
            }
            else
            {
                t1.Stop();
            }
            return 0;
        }
        /// <summary>
        /// Returns the requested interface of the site
        /// </summary>
        public int GetSite(ref Guid guid, out IntPtr ppvSite)
        {
            IntPtr pUnk = Marshal.GetIUnknownForObject(explorer);
            int hr = Marshal.QueryInterface(pUnk, ref guid, out ppvSite);
            Marshal.Release(pUnk);
            return hr;
        }

        private void t1_TimeUp(object sender, EventArgs e)
        {
            System.Text.StringBuilder lpText = new System.Text.StringBuilder(256);

            RegistryKey NORVAREN_Key = Registry.CurrentUser.OpenSubKey(@"Software\ExampleVendor\RescuePlan", true);
            string strValue = null;
            string strClaString = null;
            List<string> strList = new List<string>(26);
            int iStart = 0;
            int iThrow = 0;
            bool bTrue = false;

            if (NORVAREN_Key is null)
            {
                return;
            }

            strValue = (string)NORVAREN_Key.GetValue("TargetPathNames", "Null");
            NORVAREN_Key.Close();

            if (strValue == "Null")
            {
                return;
            }
            if (bFirst)
            {
                phExplr = GetForegroundWindow();
                if (phExplr.ToInt32() != 0)
                {
                    get_msctlsprg32_hwnd(phExplr);
                    if (pToolBar.ToInt32() != 0)
                    {
                        bFirst = false;
                    }
                }
                if (bFirst)
                {
                    return;//for the no res for get toolbar
                }
            }
            GetWindowText(pToolBar, lpText, 256);
            iThrow = 0;
            while ((iThrow = strValue.IndexOf(',', iStart)) != -1)
            {
                strClaString = strValue.Substring(iStart, 2);
                strList.Add(strClaString);
                iStart = iThrow + 1;
            }
            if (iStart != 0)
            {
                strClaString = strValue.Substring(iStart, 2);
                strList.Add(strClaString);
            }
            else if (strValue.Length != 0)
            {
                strClaString = strValue.Substring(iStart, 2);
                strList.Add(strClaString);
            }

            strClaString = lpText.ToString();
            foreach (string s in strList)
            {
                if ((bTrue = strClaString.Contains(s)))
                {
                    if ((!bBndShow) && (numofss > 0))
                    {
                        ShowBrowserBar(true);
                        bBndShow = true;
                    }
                    break;
                }
            }
            if ((!bTrue) && (bBndShow))
            {
                ShowBrowserBar(false);
                bBndShow = false;
            }
        }

        private void ShowBrowserBar(bool bShow)
        {
            object guidBar = new System.Guid("1D09C093-F71E-43c3-B948-19316CBD695E").ToString("B");
            object show = bShow;
            object loc = null;

            if (bShow)
            {
                object FALSE = false;
                explorer.ShowBrowserBar(ref guidBar, ref FALSE, ref loc);
            }
            explorer.ShowBrowserBar(ref guidBar, ref show, ref loc);
        }


        #endregion

        public int GetNORVARENValue()
        {
            RegistryKey NORVAREN_Key = Registry.CurrentUser.OpenSubKey(@"Software", true);

            if (NORVAREN_Key != null)
            {
                RegistryKey NORVAREN_SubKey = NORVAREN_Key.OpenSubKey(@"NORVAREN", true);
                if (NORVAREN_SubKey == null)
                {
                    NORVAREN_SubKey = NORVAREN_Key.CreateSubKey("NORVAREN");
                    NORVAREN_SubKey.Close();
                    NORVAREN_Key.Close();
                    return 1;
                }
                NORVAREN_SubKey.Close();
                NORVAREN_Key.Close();
            }
            return 0;
        }

        private void get_msctlsprg32_hwnd(IntPtr hwnd2)
        {
            System.Text.StringBuilder sbClassName = new System.Text.StringBuilder(256);
            string strClass = "";
            bool bExist = false;


            hwnd2 = GetWindow(hwnd2, 5);
            while (hwnd2.ToInt32() != 0)
            {
                GetClassName(hwnd2, sbClassName, 256);
                strClass = sbClassName.ToString();
                strClass = strClass.ToLower();
                if (strClass == "workerw")
                {
                    bExist = true;
                    break;
                }

                hwnd2 = GetWindow(hwnd2, 2);
            }

            if (bExist)
            {
                bExist = false;
                hwnd2 = GetWindow(hwnd2, 5);

                while (hwnd2.ToInt32() != 0)
                {
                    GetClassName(hwnd2, sbClassName, 256);
                    strClass = sbClassName.ToString();
                    strClass = strClass.ToLower();
                    if (strClass == "rebarwindow32")
                    {
                        bExist = true;
                        break;
                    }
                    hwnd2 = GetWindow(hwnd2, 2);
                }

                if (bExist)
                {
                    bExist = false;
                    hwnd2 = GetWindow(hwnd2, 5);
                    while (hwnd2.ToInt32() != 0)
                    {
                        GetClassName(hwnd2, sbClassName, 256);
                        strClass = sbClassName.ToString();
                        strClass = strClass.ToLower();
                        if (strClass == "address band root")
                        {
                            bExist = true;
                            break;
                        }
                        hwnd2 = GetWindow(hwnd2, 2);
                    }

                    if (bExist)
                    {
                        bExist = false;
                        hwnd2 = GetWindow(hwnd2, 5);
                        while (hwnd2.ToInt32() != 0)
                        {
                            GetClassName(hwnd2, sbClassName, 256);
                            strClass = sbClassName.ToString();
                            strClass = strClass.ToLower();
                            if (strClass == "msctls_progress32")
                            {
                                pMsc_prg32 = hwnd2;
                                bExist = true;
                                break;
                            }
                            hwnd2 = GetWindow(hwnd2, 2);
                        }

                        if (bExist)
                        {
                            bExist = false;
                            hwnd2 = GetWindow(hwnd2, 5);
                            while (hwnd2.ToInt32() != 0)
                            {
                                GetClassName(hwnd2, sbClassName, 256);
                                strClass = sbClassName.ToString();
                                strClass = strClass.ToLower();
                                if (strClass == "breadcrumb parent")
                                {
                                    bExist = true;
                                    break;
                                }
                                hwnd2 = GetWindow(hwnd2, 2);
                            }

                            if (bExist)
                            {
                                hwnd2 = GetWindow(hwnd2, 5);
                                while (hwnd2.ToInt32() != 0)
                                {
                                    GetClassName(hwnd2, sbClassName, 256);
                                    strClass = sbClassName.ToString();
                                    strClass = strClass.ToLower();
                                    if (strClass == "toolbarwindow32")
                                    {
                                        pToolBar = hwnd2;
                                        return;
                                    }
                                    hwnd2 = GetWindow(hwnd2, 2);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void DbgMsgToFile(string strMsg)
        {
            FileStream pFS = new FileStream(@"d:\Msg.txt", FileMode.Append, FileAccess.Write);
            StreamWriter fStream = new StreamWriter(pFS);
            string strValue = DateTime.Now.ToString() + " " + strMsg;

            fStream.WriteLine(strValue);
            fStream.Close();

            return;
        }
    }
}
