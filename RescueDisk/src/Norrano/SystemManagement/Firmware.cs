using System;
using System.Runtime.InteropServices;

namespace Norrano.SystemManagement
{
    public class Firmware
    {
        private const int ERROR_INVALID_FUNCTION = 1;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFirmwareEnvironmentVariable(string lpName, string lpGuid, IntPtr pBuffer, uint nSize);

        /// <summary>
        /// Whether Windows booted through UEFI: on a legacy BIOS, reading any firmware
        /// variable fails with ERROR_INVALID_FUNCTION; under UEFI it fails otherwise.
        /// </summary>
        public bool isUefiMode()
        {
            GetFirmwareEnvironmentVariable("", "{00000000-0000-0000-0000-000000000000}", IntPtr.Zero, 0);
            return Marshal.GetLastWin32Error() != ERROR_INVALID_FUNCTION;
        }
    }
}
