/*
 * Lists removable drives larger than 256 MiB and optical recorders in a list box, keeps that list
 * current as drives arrive or leave, and reports the chosen target to listeners. The constructor
 * fills the list once and then hooks a DriveDetector whose arrival and removal events rebuild it
 * through GetDriveInfo. USB drives come from DriveInfo and optical drives from the IMAPI2 disc
 * master, and both are shown as "path [label]" strings. When the selection changes, the first
 * three characters of the item are passed on as a drive root, but a CD-ROM drive is passed on only
 * when DetectMediaInfo accepts its media; otherwise an empty string goes out. Accent colour
 * changes swap two images by building pack URIs from the colour name.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Management;

using Norrano.SkinColor;
using Norrano.Diagnostics;

using RescueDisk.Entity;

namespace RescueDisk.Features
{
    /// <summary>
    /// Innehåller logik för att interagera med CreateARecoveryDrive.xaml
    /// </summary>
    public partial class CreateARecoveryDrive : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Signature matching ChangeWindowIcon, so that method can be marshalled through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void OnChangeSkinColor(GuiAccentColors newAccentColor);

        /// <summary>
        /// Raised with the drive root of the selection, or with an empty string when nothing usable
        /// is selected.
        /// </summary>
        public event UsbSelectedChangeEventHandler OnUserControlSelectedChange;

        /// <summary>
        /// Full text of the last selected list item, for example "E:\ [BACKUP]"; it is empty until
        /// a selection is made and is not cleared when the selection goes away.
        /// </summary>
        public string m_selUsbDrive ;
        private DriveDetector m_driveDetector; // keeps the detector's hidden window alive
        public CreateARecoveryDrive()
        {
            InitializeComponent();
            this.m_selUsbDrive = String.Empty;
            // GetDriveInfo must run after InitializeComponent, because it writes to the list box
            // created there.
            GetDriveInfo();

            // Hooked after the first fill, so later plug and unplug events rebuild the whole list
            // rather than patching it.
            DriveDetector detector = new DriveDetector();
            detector.DeviceArrived += new DriveDetectorEventHandler(OnDriveArrived);
            detector.DeviceRemoved += new DriveDetectorEventHandler(OnDriveRemoved);
            m_driveDetector = detector;
        }

        /// <summary>  
        /// Change the images on accent color changed.  
        /// </summary>  
        /// <param name="newGuiAccentColor">The new accent color.</param>  
        public void ChangeColor(GuiAccentColors newGuiAccentColor)
        {
            HandleOnAccentColorChanged(newGuiAccentColor);        
        }
        
        /// <summary>
        /// Forwards a selection result to subscribers; when none are attached the result is
        /// dropped.
        /// </summary>
        protected void SetupUsbSelectedAtBackground(object sender, UsbSelectedChangeEventArgs e)
        {
            
            if (OnUserControlSelectedChange != null)
            {
                OnUserControlSelectedChange(this, e);
            }
        }
        private void listboxSelectChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                object selectedItem = e.AddedItems[0];
                Console.WriteLine(selectedItem.ToString());
                this.m_selUsbDrive = selectedItem.ToString();
                // The first three characters form the drive root, so "E:\ [BACKUP]" gives "E:\",
                // the same form as the DriveInfo.Name that isCDRomDevice compares against. A
                // CD-ROM drive whose media DetectMediaInfo does not accept is reported as no
                // selection.
                if (isCDRomDevice(this.m_selUsbDrive.Substring(0, 3)) && !DetectMediaInfo(selectedItem.ToString()))
                {
                    SetupUsbSelectedAtBackground(sender, new UsbSelectedChangeEventArgs(String.Empty));
                    return;
                }
                SetupUsbSelectedAtBackground(sender, new UsbSelectedChangeEventArgs(this.m_selUsbDrive.Substring(0, 3)));
            }
            else
            {
                // No added item, for example after the selected item is removed, is reported as an
                // empty selection.
                SetupUsbSelectedAtBackground(sender, new UsbSelectedChangeEventArgs(String.Empty));
            }
        }

        /// <summary>
        /// Any arrival or removal rebuilds the full list; the event details are not used.
        /// </summary>
        private void OnDriveArrived(object sender, DriveDetectorEventArgs e)
        {
            GetDriveInfo();
        }

        private void OnDriveRemoved(object sender, DriveDetectorEventArgs e)
        {
            GetDriveInfo();
        }
        /// <summary>  
        /// Handle the on accent color changed.  
        /// </summary>  
        /// <param name="newGuiAccentColor">The new gui accent color.</param>  
        private void HandleOnAccentColorChanged(GuiAccentColors newGuiAccentColor)
        {
            try
            {
                // Dispatcher.Invoke runs ChangeWindowIcon synchronously on the UI thread, so
                // callers on other threads can change the images; errors are logged rather than
                // thrown.
                this.Dispatcher.Invoke(new OnChangeSkinColor(ChangeWindowIcon), new object[] { newGuiAccentColor });
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(ex.ToString(), System.Diagnostics.EventLogEntryType.Error);
            }
        }

        /// <summary>  
        /// Changes the window icon.  
        /// </summary>  
        /// <param name="newAccentColor">The new accent color.</param>  
        private void ChangeWindowIcon(GuiAccentColors newAccentColor)
        {
            Uri icon_256MB;
            Uri icon_Formate;               
            String imgpath; 
          
            // The four named colours map to a folder of the same name, so Green gives
            // .../Images/Green/icon_256MB.png; any other value falls back to the Blue folder.
            switch (newAccentColor)
            {
                case GuiAccentColors.Blue:
                case GuiAccentColors.Red:
                case GuiAccentColors.Green:
                case GuiAccentColors.Default:
                    imgpath = string.Format("pack://application:,,,/RescueDisk;component/Images/{0}/icon_256MB.png", newAccentColor.ToString());
                    icon_256MB = new Uri(imgpath, UriKind.RelativeOrAbsolute);

                    imgpath = string.Format("pack://application:,,,/RescueDisk;component/Images/{0}/icon_Formate.png", newAccentColor.ToString());
                    icon_Formate = new Uri(imgpath, UriKind.RelativeOrAbsolute);
                    break;
                default:
                    icon_256MB = new Uri("pack://application:,,,/RescueDisk;component/Images/Blue/icon_256MB.png", UriKind.RelativeOrAbsolute);
                    icon_Formate = new Uri("pack://application:,,,/RescueDisk;component/Images/Blue/icon_Formate.png", UriKind.RelativeOrAbsolute);
                    break;
            }            
            // BitmapFrame.Create loads the packed resource, so a missing image for a colour fails
            // here and is caught and logged in HandleOnAccentColorChanged.
            this._image256MB.Source = BitmapFrame.Create(icon_256MB);
            this._imageFB.Source = BitmapFrame.Create(icon_Formate);               
        }

        private void GetDriveInfo()
        {
            // Clearing first keeps a rebuild from duplicating entries; USB drives are then listed
            // before optical drives.
            if (_listBoxAvailableDrives.Items.Count > 0)
            {
                _listBoxAvailableDrives.Items.Clear();
            }
            GetUsbDriveInfo();
            GetDvdDriveInfo();
        }

        private void GetUsbDriveInfo()
        {
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            string labelDrive;
            foreach (DriveInfo d in allDrives)
            {
                // IsReady is checked first because reading TotalSize or VolumeLabel of a drive
                // that is not ready throws an IOException. 0x10000000 bytes is 256 MiB, and the
                // drive must be strictly larger, so a drive of exactly that size is left out.
                if (d.IsReady == true && d.DriveType == DriveType.Removable && d.TotalSize > 0x10000000)
                {
                    // For drive E: labelled BACKUP, the item reads "E:\ [BACKUP]".
                    labelDrive = string.Format("{0} [{1}]", d.Name, d.VolumeLabel);
                    _listBoxAvailableDrives.Items.Add(labelDrive);

                }
            }
        }
        private void GetDvdDriveInfo()
        {
            IMAPI2.Interop.MsftDiscMaster2 discMaster2 = null;
            try
            {
                discMaster2 = new IMAPI2.Interop.MsftDiscMaster2();

                // Without a supported IMAPI2 environment no optical drives are listed, and the USB
                // entries stay as they are.
                if (!discMaster2.IsSupportedEnvironment)
                {
                    return;
                }

                // Enumerating the disc master yields recorder ids, and each one initialises a
                // recorder object that devices_Format turns into a list entry.
                foreach (string deviceId in discMaster2)
                {
                    var discRecorder2 = new IMAPI2.Interop.MsftDiscRecorder2();
                    discRecorder2.InitializeDiscRecorder(deviceId);
                    devices_Format(discRecorder2);
                }
            }
            catch (COMException)
            {
                // A COM failure stops optical listing quietly, and recorders already added stay in
                // the list.
                return;
            }
            finally
            {
                // The disc master is released whether the loop finishes, returns early or fails.
                if (discMaster2 != null)
                    Marshal.ReleaseComObject(discMaster2);
            }    
        }

        /// <summary>
        /// Adds one recorder as a list entry built from its volume paths and product id. A recorder
        /// with no mounted volume is not listed and so cannot be selected.
        /// </summary>
        private void devices_Format(IMAPI2.Interop.IDiscRecorder2 drive)
        {
            string sVolumePathNames = string.Empty;
            if (drive.VolumePathNames.Length == 0)
                return;
            var firstVolume = (string)drive.VolumePathNames.GetValue(0);
            foreach (var volume in drive.VolumePathNames)
            {
                if (!string.IsNullOrEmpty(sVolumePathNames))
                    sVolumePathNames += ",";
                sVolumePathNames += firstVolume;
            }

            // isSelectMediaDevice rebuilds this exact string to find the recorder again, so both
            // places must format it identically.
            string labelDrive = string.Format("{0} [{1}]", sVolumePathNames, drive.ProductId);
            _listBoxAvailableDrives.Items.Add(labelDrive);
        }

        private bool isWindows7()
        {
            bool bRet = false;

            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) //Win7
            {
                bRet = true;
            }

            return bRet;
        }
        /// <summary>
        /// Returns true when devPath equals the Name of a CD-ROM drive, such as "D:\"; every drive
        /// is scanned even after a match.
        /// </summary>
        private bool isCDRomDevice(string devicePath)
        {
            bool bRet = false;
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.Name == devicePath && d.DriveType == DriveType.CDRom)
                {
                    bRet = true;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Looks for the recorder whose rebuilt label equals devPath, the full list item text, and
        /// hands it back through discRecorder. Returns false if no label matches, IMAPI2 is
        /// unsupported or a COM call fails.
        /// </summary>
        private bool isSelectMediaDevice(string devPath, ref IMAPI2.Interop.IDiscRecorder2 discRecorder)
        { 
            bool bRet = false;
            IMAPI2.Interop.MsftDiscMaster2 discMaster2 = null;
            try
            {
                discMaster2 = new IMAPI2.Interop.MsftDiscMaster2();

                if (!discMaster2.IsSupportedEnvironment)
                {
                    return bRet;
                }

                foreach (string deviceId in discMaster2)
                {
                    var discRecorder2 = new IMAPI2.Interop.MsftDiscRecorder2();
                    discRecorder2.InitializeDiscRecorder(deviceId);

                    string sVolumePathNames = string.Empty;
                    // Recorders without a volume are skipped, matching devices_Format, which never
                    // lists them.
                    if (discRecorder2.VolumePathNames.Length == 0)
                        continue;
                    var firstVolume = (string)discRecorder2.VolumePathNames.GetValue(0);
                    foreach (var volume in discRecorder2.VolumePathNames)
                    {
                        if (!string.IsNullOrEmpty(sVolumePathNames))
                            sVolumePathNames += ",";
                        sVolumePathNames += firstVolume;
                    }

                    string currentDevPath = string.Format("{0} [{1}]", sVolumePathNames, discRecorder2.ProductId);

                    if (devPath == currentDevPath)
                    {
                        // The matching recorder is handed back unreleased, because DetectMediaInfo
                        // goes on to use it.
                        discRecorder = discRecorder2;
                        bRet = true;
                        break;
                    }
                }
            }
            catch (COMException)
            {
                return bRet;
            }
            finally
            {
                if (discMaster2 != null)
                    Marshal.ReleaseComObject(discMaster2);
            }
            return bRet;
        }
        /// <summary>
        /// Returns false when nothing is selected, when the recorder cannot be found again, when
        /// the data formatter does not support the media, or when the media is not blank.
        /// </summary>
        private bool DetectMediaInfo(string devPath)
        {
            if (_listBoxAvailableDrives.SelectedIndex == -1)
            {
                return false;
            }

            IMAPI2.Interop.IDiscRecorder2 currentDiscRecorder = null;
            bool bRet = isSelectMediaDevice(devPath, ref currentDiscRecorder);
            if (!bRet)
                return bRet;

            IMAPI2.Interop.MsftFileSystemImage fileSystemImage = null;
            IMAPI2.Interop.MsftDiscFormat2Data discFormatData = null;
            
            IMAPI2.Interop.IMAPI_MEDIA_PHYSICAL_TYPE MediaPhysType;

            try
            {
                discFormatData = new IMAPI2.Interop.MsftDiscFormat2Data();

                // Support is checked before Recorder is assigned, so unsupported media returns
                // false without any further calls.
                if (!discFormatData.IsCurrentMediaSupported(currentDiscRecorder))
                {
                    return false;
                }
                discFormatData.Recorder = currentDiscRecorder;
                MediaPhysType = discFormatData.CurrentPhysicalMediaType;

                fileSystemImage = new IMAPI2.Interop.MsftFileSystemImage();
                fileSystemImage.ChooseImageDefaultsForMediaType(MediaPhysType);

                // MediaHeuristicallyBlank tells whether the disc appears empty; a disc that
                // already holds data is rejected.
                if (!discFormatData.MediaHeuristicallyBlank)
                {
                    return false;
                }

            }
            catch (COMException)
            {
            }
            finally
            {
                // Both COM objects are released on every exit path, including the early returns
                // above.
                if (discFormatData != null)
                    Marshal.ReleaseComObject(discFormatData);
                if (fileSystemImage != null)
                    Marshal.ReleaseComObject(fileSystemImage);
            }


            return true;
        }
    }//end of class deffine

}
