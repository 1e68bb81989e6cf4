using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using NORVAREN;
using SHDocVw;
using Xunit;

namespace RescuePlan.Tests.NORVAREN
{
    public class BHOTests : IDisposable
    {
        private const string RESCUE_PLAN_KEY = @"Software\ExampleVendor\RescuePlan";
        private const uint WS_CHILD = 0x40000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct WNDCLASS
        {
            public uint style;
            public IntPtr lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance, hIcon, hCursor, hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        [DllImport("USER32.DLL")]
        static extern ushort RegisterClassA(ref WNDCLASS lpWndClass);
        [DllImport("USER32.DLL")]
        static extern IntPtr CreateWindowExA(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);
        [DllImport("USER32.DLL")]
        static extern bool SetWindowTextA(IntPtr hWnd, string lpString);
        [DllImport("USER32.DLL")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Records each ShowBrowserBar call as shown (true) or hidden (false).
        /// </summary>
        class RecordingBrowser : InternetExplorer
        {
            private readonly List<bool> m_calls = new List<bool>();

            public void ShowBrowserBar(ref object pvaClsid, ref object pvarShow, ref object pvarSize)
            {
                Assert.Equal("{1d09c093-f71e-43c3-b948-19316cbd695e}", pvaClsid);
                lock (m_calls)
                {
                    m_calls.Add((bool)pvarShow);
                }
            }

            public bool[] Calls
            {
                get { lock (m_calls) { return m_calls.ToArray(); } }
            }
        }

        private readonly BHO m_bho = new BHO();
        private readonly RecordingBrowser m_browser = new RecordingBrowser();

        public BHOTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RESCUE_PLAN_KEY, false);
        }

        public void Dispose()
        {
            m_bho.SetSite(null);
            Registry.CurrentUser.DeleteSubKeyTree(RESCUE_PLAN_KEY, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\NORVAREN", false);
        }

        private static void WriteRescuePlan(string strTargets, int iShowBar)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RESCUE_PLAN_KEY))
            {
                if (strTargets != null)
                {
                    key.SetValue("TargetPathNames", strTargets);
                }
                key.SetValue("ShowBar", iShowBar, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Builds Explorer's window tree in the foreground; gives its address toolbar.
        /// </summary>
        private static IntPtr MakeExplorerWindow(string strAddress)
        {
            string[] strClasses = { "WorkerW", "ReBarWindow32", "Address Band Root", "msctls_progress32", "Breadcrumb Parent", "ToolbarWindow32" };
            foreach (string strClass in new[] { "CabinetWClass", "ShellTabWindowClass" }.Concat(strClasses))
            {
                WNDCLASS wndClass = new WNDCLASS { lpszClassName = strClass };
                RegisterClassA(ref wndClass);
            }
            IntPtr hWnd = CreateWindowExA(0, "CabinetWClass", "", 0, 0, 0, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            SetForegroundWindow(hWnd);
            // a sibling before each window of the path, as Explorer has
            foreach (string strClass in strClasses)
            {
                CreateWindowExA(0, "ShellTabWindowClass", "", WS_CHILD, 0, 0, 0, 0, hWnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                hWnd = CreateWindowExA(0, strClass, "", WS_CHILD, 0, 0, 0, 0, hWnd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            SetWindowTextA(hWnd, strAddress);
            return hWnd;
        }

        private bool[] WaitForCalls(int nCount)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (m_browser.Calls.Length < nCount && watch.ElapsedMilliseconds < 4000)
            {
                Thread.Sleep(50);
            }
            return m_browser.Calls;
        }

        [Fact]
        public void RegisterAndUnregisterWriteAndRemoveTheKeys()
        {
            string strKey = BHO.BHOKEYNAME + @"\" + typeof(BHO).GUID.ToString("B");
            BHO.RegisterBHO(typeof(BHO));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(strKey))
            {
                Assert.Equal(1, key.GetValue("NORVAREN"));
            }
            Registry.CurrentUser.CreateSubKey(@"Software\NORVAREN").Close();

            BHO.UnregisterBHO(typeof(BHO));

            Assert.Null(Registry.LocalMachine.OpenSubKey(strKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\NORVAREN"));
        }

        [Fact]
        public void SetSiteShowsTheBarOnceWhenShowBarIsSet()
        {
            WriteRescuePlan("E:", 1);

            m_bho.SetSite(m_browser);

            Assert.Equal(new[] { false, true }, m_browser.Calls);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RESCUE_PLAN_KEY))
            {
                Assert.Equal(0, key.GetValue("ShowBar"));
            }
            Guid iid = typeof(InternetExplorer).GUID;
            IntPtr pSite;
            Assert.Equal(0, m_bho.GetSite(ref iid, out pSite));
            Assert.Same(m_browser, Marshal.GetObjectForIUnknown(pSite));
            Marshal.Release(pSite);
        }

        [Fact]
        public void SetSiteHidesTheBarWithoutShowBarOrItsKey()
        {
            m_bho.SetSite(m_browser);
            WriteRescuePlan("E:", 0);
            m_bho.SetSite(m_browser);

            Assert.Equal(new[] { false, false }, m_browser.Calls);
        }

        [Fact]
        public void TimerShowsTheBarWhileExplorerBrowsesATargetDrive()
        {
            WriteRescuePlan("E:,F:", 0);
            MakeExplorerWindow("Address: Computer > Removable Disk (E:)");

            m_bho.SetSite(m_browser);

            Assert.Equal(new[] { false, false, true }, WaitForCalls(3));
        }

        [Fact]
        public void TimerShowsTheBarForADriveLaterInTheList()
        {
            WriteRescuePlan("E:,F:,G:", 0);
            MakeExplorerWindow("Address: Computer > Removable Disk (G:)");

            m_bho.SetSite(m_browser);

            Assert.Equal(new[] { false, false, true }, WaitForCalls(3));
        }

        [Fact]
        public void TimerHidesTheBarOnceTheAddressLeavesTheDrive()
        {
            WriteRescuePlan("E:", 0);
            IntPtr hToolBar = MakeExplorerWindow("Address: Computer > Removable Disk (E:)");
            m_bho.SetSite(m_browser);
            WaitForCalls(3);

            SetWindowTextA(hToolBar, "Address: Computer > Local Disk (C:)");

            Assert.Equal(new[] { false, false, true, false }, WaitForCalls(4));
        }

        [Fact]
        public void ExampleShowsTheBarWhileItsAddressIsOnATargetDrive()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("NORVAREN.Example").EntryPoint.Invoke(null, new object[] { new[] { "E:", "Computer > Removable Disk (E:)" } });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("{1d09c093-f71e-43c3-b948-19316cbd695e} shown", output.ToString());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TimerLeavesTheBarAloneWithoutTheKeyOrTargets(bool bKey)
        {
            if (bKey)
            {
                WriteRescuePlan(null, 0);
            }
            MakeExplorerWindow("Address: Computer > Removable Disk (E:)");

            m_bho.SetSite(m_browser);
            Thread.Sleep(2500);

            Assert.Equal(new[] { false }, m_browser.Calls);
        }

        [Fact]
        public void GetNORVARENValueIsOneOnlyTheFirstTime()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\NORVAREN", false);

            Assert.Equal(1, m_bho.GetNORVARENValue());
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\NORVAREN"));
            Assert.Equal(0, m_bho.GetNORVARENValue());
        }
    }
}
