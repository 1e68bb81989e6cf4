using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace RescueDisk.Entity
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    public class DriveDetectorEventArgs : EventArgs
    {
        public DriveDetectorEventArgs(string drive)
        {
            Drive = drive;
        }

        /// <summary>
        /// The drive that arrived or was removed, such as "E:\".
        /// </summary>
        public string Drive { get; private set; }
    }

    /// <summary>
    /// Raises DeviceArrived and DeviceRemoved when a volume arrives or is removed, from the
    /// WM_DEVICECHANGE broadcasts that a hidden top-level window receives (they don't reach
    /// message-only windows).
    /// </summary>
    public class DriveDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }

        private readonly HwndSource m_source;

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        public DriveDetector()
        {
            // no parent and no WS_VISIBLE: a hidden top-level window
            m_source = new HwndSource(new HwndSourceParameters("DriveDetector") { WindowStyle = 0 });
            m_source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            int eventType = wParam.ToInt32();
            if (msg == WM_DEVICECHANGE && (eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE) && lParam != IntPtr.Zero)
            {
                DEV_BROADCAST_VOLUME volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_VOLUME));
                if (volume.dbcv_devicetype == DBT_DEVTYP_VOLUME)
                {
                    DriveDetectorEventHandler handler = eventType == DBT_DEVICEARRIVAL ? DeviceArrived : DeviceRemoved;
                    if (handler != null)
                    {
                        handler(this, new DriveDetectorEventArgs(DriveOf(volume.dbcv_unitmask)));
                    }
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The first drive of the unit mask, in which bit 0 is A:.
        /// </summary>
        private static string DriveOf(int unitMask)
        {
            int drive = 0;
            while (drive < 25 && (unitMask & (1 << drive)) == 0)
            {
                drive++;
            }
            return (char)('A' + drive) + @":\";
        }
    }
}
