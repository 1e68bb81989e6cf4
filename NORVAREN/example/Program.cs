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
        private const uint WS_CHILD = 0x40000000;

        delegate IntPtr WndProc(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct WNDCLASS
        {
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [DllImport("USER32.DLL")]
        static extern ushort RegisterClassA(ref WNDCLASS lpWndClass);
        [DllImport("USER32.DLL")]
        static extern IntPtr DefWindowProcA(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);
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

        [STAThread]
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

            // Explorer's window classes (one that is registered already stays as it is)
            string[] strClasses = { "CabinetWClass", "WorkerW", "ReBarWindow32", "Address Band Root", "msctls_progress32", "Breadcrumb Parent", "ToolbarWindow32" };
            WndProc wndProc = (hWindow, uMsg, wParam, lParam) => DefWindowProcA(hWindow, uMsg, wParam, lParam);
            IntPtr hInstance = Marshal.GetHINSTANCE(typeof(Program).Module);
            foreach (string strClass in strClasses)
            {
                WNDCLASS wndClass = new WNDCLASS { lpfnWndProc = wndProc, hInstance = hInstance, lpszClassName = strClass };
                RegisterClassA(ref wndClass);
            }

            // Explorer's window, down to the address toolbar, each a child of the one before
            IntPtr hWnd = CreateWindowExA(0, strClasses[0], "Explorer", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, hInstance, IntPtr.Zero);
            SetForegroundWindow(hWnd);
            for (int iClass = 1; iClass < strClasses.Length; iClass++)
            {
                hWnd = CreateWindowExA(0, strClasses[iClass], "", WS_CHILD, 0, 0, 0, 0, hWnd, IntPtr.Zero, hInstance, IntPtr.Zero);
            }

            BHO bho = new BHO();
            bho.SetSite(new PrintingBrowser());
            for (; iArg < args.Length; iArg++)
            {
                Console.WriteLine("Address: {0}", args[iArg]);
                SetWindowTextA(hWnd, "Address: " + args[iArg]);
                // a wait that answers the timer thread's GetWindowText calls to these windows, as Explorer's thread does
                Thread.CurrentThread.Join(2500);
            }
            bho.SetSite(null);
            BHO.UnregisterBHO(typeof(BHO));
            GC.KeepAlive(wndProc);
            return 0;
        }
    }
}
