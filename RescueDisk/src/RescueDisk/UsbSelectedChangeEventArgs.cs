/*
 * Carries the drive string chosen in the recovery-drive selector to subscribers of its change
 * event, where an empty value means no drive is selected.
 */
using System;

namespace RescueDisk
{
    public class UsbSelectedChangeEventArgs : EventArgs
    {
        string UsbSelectedDrive;
         
        public UsbSelectedChangeEventArgs(string newSelected)
        {
            UsbSelectedDrive = newSelected;
        }

        public string GetUsbSelectedDrive
        { 
            get
            {
                return UsbSelectedDrive;
            }
        }

    }

    public delegate void UsbSelectedChangeEventHandler(object sender, UsbSelectedChangeEventArgs e);
}
