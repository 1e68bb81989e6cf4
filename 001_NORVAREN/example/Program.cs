using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using SHDocVw;

namespace NORVAREN.Example
{
    /// <summary>
    /// Does regasm's part and Explorer's part for the BHO: registers it, writes the
    /// Rescue Plan settings, builds Explorer's window tree, hands the BHO a browser
    /// and lets its timer see each address in turn.
    /// </summary>
    class Program
    {
        [DllImport("USER32.DLL")]
        static extern IntPtr CreateWindowExA(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
        [DllImport("USER32.DLL")]
        static extern bool SetWindowTextA(IntPtr hWnd, string lpString);
        [DllImport("USER32.DLL")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The browser Explorer hands in: prints each ShowBrowserBar call.
        /// </summary>
        class PrintingBrowser : InternetExplorer
        {
            public void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize)
            {
                Console.WriteLine("ShowBrowserBar {0} {1}", pvaClsid, (bool)pvarShow ? "shown" : "hidden");
            }
        }

        static int Main(string[] args)
        {
            int iArg = 0;
            int iShowBar = 0;
            if (args.Length > 0 && args[0] == "--showbar")
            {
                iShowBar = 1;
                iArg++;
            }
            if (args.Length <= iArg)
            {
                Console.WriteLine("usage: NORVAREN.Example [--showbar] <target drives, such as E:,F:> [address ...]");
                return 1;
            }

            BHO.RegisterBHO(typeof(BHO));
            RegistryKey rescuePlanKey = Registry.CurrentUser.CreateSubKey(@"Software\ExampleVendor\RescuePlan");
            rescuePlanKey.SetValue("TargetPathNames", args[iArg++]);
            rescuePlanKey.SetValue("ShowBar", iShowBar, RegistryValueKind.DWord);
            rescuePlanKey.Close();

            // Explorer's window, down to the address toolbar
            IntPtr hWnd = CreateWindowExA(0, "CabinetWClass", "Explorer", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            SetForegroundWindow(hWnd);
            foreach (string strClass in new string[] { "WorkerW", "ReBarWindow32", "Address Band Root", "msctls_progress32", "Breadcrumb Parent", "ToolbarWindow32" })
            {
                hWnd = CreateWindowExA(0, strClass, "", 0, 0, 0, 0, 0, hWnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }

            BHO bho = new BHO();
            bho.SetSite(new PrintingBrowser());
            for (; iArg < args.Length; iArg++)
            {
                Console.WriteLine("Address: {0}", args[iArg]);
                SetWindowTextA(hWnd, "Address: " + args[iArg]);
                Thread.Sleep(2500);
            }
            bho.SetSite(null);
            BHO.UnregisterBHO(typeof(BHO));
            return 0;
        }
    }
}
