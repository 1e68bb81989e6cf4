/*
 * Prepares rescue media on a selected drive in one of two ways: it formats a USB drive and copies
 * utilities onto it, or, for an optical drive, it copies files into a temporary folder, builds a
 * bootable ISO with oscdimg and burns that ISO through IMAPI2. The constructor chooses the path.
 * It first resolves the drive's physical disk number through WMI into a static field, which the
 * diskpart formatter reads later, and then starts one of two BackgroundWorker pipelines. The USB
 * worker formats the drive and then copies files. Drives of about 32 GB or more are formatted with
 * diskpart, and smaller ones with WMI Win32_Volume.Format. The burn worker runs oscdimg and writes
 * boot.iso to the disc. Both pipelines write to the same status text and share the success and
 * cancel flags, which their completion handlers read to show either the finish message or the
 * create-error message.
 */
namespace RescueDisk.Features
{
    #region

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows;
    using System.Windows.Controls;
    using System.IO;

    using Norrano.Diagnostics;
    using Norrano.MultiLanguage;
    using Norrano.SystemManagement;
    using RescueDisk.Components;
    using RescueDisk.CopyFileManager;
    using RescueDisk;

    using IMAPI2.Interop;
    using IMAPI2.MediaItem;
    using System.Collections.Generic;
    using MahApps.Metro.Controls;
    #endregion

    /// <summary>
    /// Interaction logic for ProgressUserControl.xaml.
    /// </summary>
    public partial class ProgressUserControl : UserControl
    {
        /// <summary>
        /// Handed to IMAPI2 as the format object's ClientName before a disc write.
        /// </summary>
        private const string ClientName = "BurnMedia";
        /// <summary>
        /// status node of formatting.
        /// </summary>
        private const string STR_NODE_FORMAT = "Formatting";

        /// <summary>
        /// status node of copy utilities.
        /// </summary>
        private const string STR_NODE_COPY_UTILITIES = "CopyingUtilities";

        /// <summary>
        /// status node of finish.
        /// </summary>
        private const string STR_NODE_FINISH = "Finish";

        /// <summary>
        /// status node of canceling.
        /// </summary>
        private const string STR_NODE_CANCELING = "Canceling";

        /// <summary>
        /// status node of create error.
        /// </summary>
        private const string STR_NODE_CREATE_ERROR = "CreateError";


        /// <summary>
        /// diskpart exec file name.
        /// </summary>
        private const string DISKPART_EXE = "DISKPART.exe";

        /// <summary>
        /// Share deny write mode for stream creation.
        /// </summary>
        private const uint STGM_SHARE_DENY_WRITE = 0x00000020;

        /// <summary>
        /// Background worker object.
        /// </summary>
        private BackgroundWorker m_backgroundWorker;

        /// <summary>
        /// latest selectted device.
        /// </summary>
        private string m_devSelected;

        /// <summary>
        /// Background Burn worker object.
        /// </summary>
        BackgroundWorker m_backgroundBurnWorker = null;

        /// <summary>
        /// BurnData object.
        /// </summary>
        BurnData _burnData = new BurnData();

        /// <summary>
        /// _listBoxFiles
        /// </summary>
        private ListBox m_listBoxFiles = null;

        /// <summary>
        /// Language setting.
        /// Formatting message.
        /// </summary>
        private string m_mlFormatting;

        /// <summary>
        /// Language setting.
        /// Copy Utilities message.
        /// </summary>
        private string m_mlCopyUtilities;

        /// <summary>
        /// Language setting.
        /// Finish message.
        /// </summary>
        private string m_mlFinish;

        /// <summary>
        /// Language setting.
        /// Canceling message.
        /// </summary>
        private string m_mlCanceling;

        /// <summary>
        /// Language setting.
        /// Create error message.
        /// </summary>
        private string m_mlCreateError;

        /// <summary>
        /// Success flag.
        /// </summary>
        private bool m_isSuccessFlag = false;

        /// <summary>
        /// Cancel flag.
        /// </summary>
        private bool m_isCancelFlag = false;

        /// <summary>
        /// Device ID only for diskpart use.
        /// </summary>
        private static string m_mDeviceId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressUserControl"/> class.
        /// </summary>
        /// <param name="usbSelected">
        /// The usb selected.
        /// </param>
        public ProgressUserControl(string usbSelected)
        {
            this.InitializeComponent();
            // Messages must be loaded before either worker starts, because progress reports carry
            // these strings and ReportOperationProgress matches on them.
            this.InitLanguageResourceMessage();
            this.m_devSelected = usbSelected;
            this.m_isSuccessFlag = false;
            this.m_isCancelFlag = false;
            // WMI returns an id such as \\.\PHYSICALDRIVE7. Its 17-character prefix is cut off,
            // leaving "7" for diskpart's select disk command, and an id of 17 characters or fewer
            // becomes an empty string.
            string deviceid = GetPhysicalDriveNumber(usbSelected);
            // The field is static, so each new control overwrites it, and FormatDriveWithDiskpart
            // uses the latest value.
            m_mDeviceId = deviceid.Length > 17 ? deviceid.Substring(17) : string.Empty;

            // Only a drive whose root name matches exactly, that reports as CD-ROM and that has no
            // ready media takes the burn path.
            if (isCDRomDevice(usbSelected))
            {
                m_listBoxFiles = new System.Windows.Controls.ListBox();
                // The staging folder's contents become the ISO, so any folder left by an earlier
                // run is removed first. An IOException, such as a file still open, is only written
                // out, and the old folder then stays in place.
                string isoBurnPath = Path.Combine(Path.GetTempPath(), "IsoBurn");
                try
                {
                    if (Directory.Exists(isoBurnPath))
                    {
                        Directory.Delete(isoBurnPath, true);
                    }
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.Message);
                }

                // Runs on the calling thread before the burn worker starts, copying into the
                // staging folder and filling m_listBoxFiles. The copy progress event is not
                // subscribed on this path.
                CopyFileProcess(false, isoBurnPath);
                this.StartBurnWork();
            }
            else
            {
                // The subscription must exist before StartWork, so that progress raised during the
                // copy reaches the worker.
                this.InitEventHandlers();
                this.StartWork();
            }

        }

        /// <summary>
        /// Gets whether the background work is still in progress.
        /// </summary>
        /// <returns>
        /// The get is still working.
        /// </returns>
        public bool GetIsStillWorking()
        {
            // Returns true while either worker is busy. Both completion handlers null their
            // worker, so once a worker has finished this returns false. An exception is logged and
            // reported as not working.
            bool isStillWorking = false;
            try
            {
                if ((this.m_backgroundWorker != null && this.m_backgroundWorker.IsBusy) || (this.m_backgroundBurnWorker != null && this.m_backgroundBurnWorker.IsBusy))
                {
                    isStillWorking = true;
                }
            }
            catch (Exception ex)
            {
                DebugConsole.WriteLine(ex, EventLogEntryType.Error);
            }

            return isStillWorking;
        }

        /// <summary>
        /// Cancel formatting or burning from the main window.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public void CancelFromMainWindow(object sender, RoutedEventArgs e)
        {
            // Once set, the flag stops copy progress forwarding, ends the USB worker's loop at its
            // next check, and makes both completion handlers show the create-error message even if
            // the work itself succeeded.
            this.CancelWork(sender, e);
            m_isCancelFlag = true;
        }

        /// <summary>
        /// The init event handlers.
        /// </summary>
        private void InitEventHandlers()
        {
            // OnProgressEventHandler is reached through the type, so it lives beyond this control.
            // OnOperationCompleted removes the handler before it clears m_backgroundWorker.
            CopyfileManager.OnProgressEventHandler += this.EventListen_OnProgressStep;
        }

        /// <summary>
        /// The event listen_ on progress step.
        /// </summary>
        /// <param name="percentage">
        /// The percentage.
        /// </param>
        private void EventListen_OnProgressStep(int percentage)
        {
            // Raised from the copy manager on the worker thread. The percentage is forwarded with
            // the copy message so that ReportOperationProgress shows it on the UI thread.
            if (!m_isCancelFlag)
            {
                this.m_backgroundWorker.ReportProgress(percentage, this.m_mlCopyUtilities);
            }
        }

        /// <summary>
        /// Process copy files.
        /// </summary>
        private void CopyFileProcess(bool usbFlag, string devSelected)
        {
            // Copies the utilities to devSelected using an OS-specific copy manager. When usbFlag
            // is false, it also lists the top-level boot entries of the copied tree in
            // m_listBoxFiles for the disc image.
            List<FileConfig> sourceFileList = new List<FileConfig>();
            List<FileConfig> copiedFileList = new List<FileConfig>();

            CopyfileManager copyFileManager = null;
            // Versions 6.2 and later 6.x, and any 10.x, use CopyFileWin8, while 6.1 uses
            // CopyFileWin7. On any other version nothing is copied and nothing is listed.
            if (isWindows8_1() || isWindows10())
            {
                copyFileManager = new CopyFileWin8(devSelected);
            }
            else if (isWindows7())
            {
                copyFileManager = new CopyFileWin7(devSelected);
            }
            else
            {
                return;
            }

            /* Prepare copy files progress. */
            copyFileManager.CollectFiles(out sourceFileList, out copiedFileList);
            // CollectFiles fills both lists that CopyUsbFiles then receives, so the two calls must
            // run in this order.
            copyFileManager.CopyUsbFiles(sourceFileList, copiedFileList);

            // Items are listed only when usbFlag is false. That value comes only from the
            // constructor's CD-ROM branch, which is also the only place m_listBoxFiles is created.
            if (isWindows7() && !usbFlag)
            {
                this.ExecuteBcdedit(Path.Combine(devSelected, "boot"));

                /* Add compacted files in case of Windows7 platform. */
                Firmware fm = new Firmware();
                // In UEFI mode the Windows 7 list adds bootmgr.efi and efi beside boot and
                // sources. In legacy mode it holds bootmgr, boot and sources.
                if (fm.isUefiMode())
                {
                    /* bootmgr.efi */
                    String path = Path.Combine(devSelected, "bootmgr.efi");
                    // CreateMediaFileSystem walks these FileItem and DirectoryItem entries and
                    // adds each one to the image root through IMediaItem.AddToFileSystem.
                    FileItem fileItem = new FileItem(path);
                    m_listBoxFiles.Items.Add(fileItem);

                    /* boot */
                    path = Path.Combine(devSelected, "boot");
                    DirectoryItem directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);

                    /* EFI */
                    path = Path.Combine(devSelected, "efi");
                    directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);

                    /* sources */
                    path = Path.Combine(devSelected, "sources");
                    directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);
                }
                else
                {
                    /* bootmgr */
                    String path = Path.Combine(devSelected, "bootmgr");
                    FileItem fileItem = new FileItem(path);
                    m_listBoxFiles.Items.Add(fileItem);

                    /* boot */
                    path = Path.Combine(devSelected, "boot");
                    DirectoryItem directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);

                    /* sources */
                    path = Path.Combine(devSelected, "sources");
                    directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);
                }
            }
            else if (isWindows8_1() || isWindows10())
            {
                /* Add compacted files in case of Windows8.x or windows10 platform. 
                 * Don't adding files in case of USB drive. */
                if (!usbFlag)
                {
                    /* bootmgr.efi */
                    String path = Path.Combine(devSelected, "bootmgr.efi");
                    // Windows 8.x and 10 list both boot managers and both boot folders whatever
                    // the firmware mode.
                    FileItem fileItem = new FileItem(path);
                    m_listBoxFiles.Items.Add(fileItem);

                    /* bootmgr */
                    path = Path.Combine(devSelected, "bootmgr");
                    fileItem = new FileItem(path);
                    m_listBoxFiles.Items.Add(fileItem);

                    /* boot */
                    path = Path.Combine(devSelected, "boot");
                    DirectoryItem directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);

                    /* EFI */
                    path = Path.Combine(devSelected, "efi");
                    directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);

                    /* sources */
                    path = Path.Combine(devSelected, "sources");
                    directoryItem = new DirectoryItem(path);
                    m_listBoxFiles.Items.Add(directoryItem);
                }
            }
        }

        /// <summary>
        /// Sees if the drive size is equal to 32GB or not.
        /// </summary>
        /// <param name="path">
        /// selected device path.
        /// </param>
        /// <returns>
        /// The get drive size 32 g.
        /// </returns>
        private static bool GetDriveSize32G(string path)
        {
            // Finds the drive whose root name equals path exactly, for example "E:\\". With no
            // such drive the result is false.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            bool status = false;

            foreach (DriveInfo d in allDrives)
            {
                // Integer division truncates to whole GiB. For example, 34,359,738,368 bytes gives
                // 32 and passes, while 16,000,000,000 bytes gives 14 and fails.
                if (d.Name == path && (d.TotalSize / 1024 / 1024 / 1024) >= 31)
                {
                    status = true;
                    break;
                }
            }

            return status;
        }

        /// <summary>
        /// The execute command line.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        private void ExecuteBcdedit(string path)
        {
        }

        /// <summary>
        /// Get PhysicalDrive from logical Id.
        /// </summary>
        /// <param name="logicalDiskId">
        /// The logical Disk Id.
        /// </param>
        /// <returns>
        /// The get physical drive number.
        /// </returns>
        private static string GetPhysicalDriveNumber(string logicalDiskId)
        {
            // Walks two WMI associations: logical disk to its partitions, then each partition to
            // its disk drive. Only the first two characters are used, so "E:\\" becomes "E:", and
            // backslashes and quotes are escaped for the WQL string literal.
            string physicalDriveNumber = string.Empty;
            String UsbQuery = "ASSOCIATORS OF " +
             "{Win32_LogicalDisk.DeviceID='" + logicalDiskId.Substring(0, 2).Replace("\\", "\\\\").Replace("'", "\\'") + "'} " +
             "WHERE AssocClass = Win32_LogicalDiskToPartition";

            // With no partitions found the loop never runs and an empty string is returned.
            ManagementObjectSearcher selectUsb = new ManagementObjectSearcher(UsbQuery);
            foreach (ManagementObject items in selectUsb.Get())
            {
                UsbQuery = "ASSOCIATORS OF " +
                         "{Win32_DiskPartition.DeviceID='" + Convert.ToString(items["DeviceID"]).Replace("\\", "\\\\").Replace("'", "\\'") + "'} " +
                         "WHERE AssocClass = Win32_DiskDriveToDiskPartition";

                ManagementObjectSearcher selectDiskId = new ManagementObjectSearcher(UsbQuery);
                // When several drives match, the last one enumerated is kept.
                foreach (ManagementObject Diskitems in selectDiskId.Get())
                {
                    physicalDriveNumber = Diskitems["DeviceID"].ToString();
                }
            }
            //Substring(17):"\\\\.\\PHYSICALDRIVE7"
            Console.WriteLine(physicalDriveNumber);
            return physicalDriveNumber;
        }

        /// <summary>
        /// Format USB Drive.
        /// </summary>
        /// <param name="driveLetter">
        /// The drive letter.
        /// </param>
        /// <returns>
        /// format drive
        /// </returns>
        private static bool FormatDrive(string driveLetter)
        {
            bool isSuccess = false;

            // Drives judged at least 31 GiB go to diskpart, which creates a fixed 32768 MB FAT32
            // partition. Smaller drives are formatted in place through WMI.
            if (GetDriveSize32G(driveLetter))
            {
                isSuccess = FormatDriveWithDiskpart(driveLetter);
            }
            else
            {
                // Quick FAT32 format with 8192-byte clusters, label RESCUE and no compression.
                isSuccess = FormatDriveWithWMI(driveLetter, "FAT32", true, 8192, "RESCUE", false);
            }

            return isSuccess;

        }

        /// <summary>
        /// Format disk with Diskpart.
        /// </summary>
        /// <param name="driveLetter">
        /// The drive letter.
        /// </param>
        /// <returns>
        /// Executed Result.
        /// </returns>
        private static bool FormatDriveWithDiskpart(string driveLetter)
        {
            // Drives diskpart through a script written to its redirected standard input. The disk
            // is chosen by the static m_mDeviceId, not by driveLetter.
            bool isSuccess = false;
            Process p = new Process();
            string sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string deviceId = string.Empty;
            string filePath = Path.Combine(sysPath, DISKPART_EXE);

            /* Another process */
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.FileName = filePath;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            p.Start();

            /* Specify device. */
            deviceId = string.Format("select disk {0}", m_mDeviceId);
            // Select disk uses the number the constructor stored, so the clean that follows
            // removes every partition on the physical disk that holds the selected volume.
            p.StandardInput.WriteLine(deviceId);
            /* Clean disk. */
            p.StandardInput.WriteLine("clean");
            /* Create partition as 32 G fixed. */
            p.StandardInput.WriteLine("create partition primary size=32768");
            /* Select partition 1. */
            p.StandardInput.WriteLine("select partition 1");
            /* Format set to FAT32. */
            p.StandardInput.WriteLine("format fs=fat32 label=\"Rescue\" quick");
            /* Mark primary partition as active. */
            p.StandardInput.WriteLine("active");
            // Exit ends the diskpart session, which closes its output so that ReadToEnd can
            // return.
            p.StandardInput.WriteLine("exit");

            // Reading all output before WaitForExit keeps diskpart from blocking on a full output
            // pipe.
            string result = p.StandardOutput.ReadToEnd();
            p.WaitForExit();

            Console.WriteLine(result);

            /* diskpart exits with a non-zero code when a command fails. */
            isSuccess = p.ExitCode == 0;

            return isSuccess;
        }

        /// <summary>
        /// Format disk with WMI
        /// </summary>
        /// <param name="driveLetter">
        /// The drive Letter.
        /// </param>
        /// <returns>
        /// Execute result.
        /// </returns>
        private static bool FormatDriveWithWMI(
            string driveLetter,
            String fileSystem = "FAT32",
            Boolean quickFormat = true,
            Int32 clusterSize = 8192,
            String label = "RESCUE",
            Boolean enableCompression = false)
        {
            bool isSuccess = false;

            /* Set default drive data. */
            string newDriveLetter = driveLetter.Substring(0, 2);
            // Accepts only a letter followed by a colon, so "E:\\" becomes "E:". Any other input
            // returns false without querying WMI.
            if (newDriveLetter.Length != 2 || newDriveLetter[1] != ':' || !Char.IsLetter(newDriveLetter[0]))
            {
                return isSuccess;
            }

            /* Format USB with specified format mode. */
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_Volume WHERE DriveLetter = '" + newDriveLetter + "'");

            // Format is invoked on each Win32_Volume that has this drive letter, with the
            // arguments in the order the method expects. A return code of 0 marks success, and
            // with no matching volume the result stays false.
            foreach (ManagementObject vi in searcher.Get())
            {

                object returnCode = vi.InvokeMethod(
                    "Format",
                    new object[] { fileSystem, quickFormat, clusterSize, label, enableCompression });

                Console.WriteLine("Creation of process returned: " + returnCode);

                if (Convert.ToInt32(returnCode) == 0)
                {
                    isSuccess = true;
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// Get os friendly name.
        /// </summary>
        private static string GetOSFriendlyName()
        {
            // Returns the Caption of the first operating system instance, or an empty string when
            // none is returned.
            string result = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem");
            foreach (ManagementObject os in searcher.Get())
            {
                result = os["Caption"].ToString();
                break;
            }
            return result;
        }

        /// <summary>
        /// Judge if the current environment is equal or more than Windows10.
        /// </summary>
        /// <returns>
        /// The is windows 10.
        /// </returns>
        private bool isWindows10()
        {
            bool result = false;

            // Matches major version 10 with any minor version.
            if (Environment.OSVersion.Version.Major == 10 && Environment.OSVersion.Version.Minor >= 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Judge if the current environment is equal or more than Windows8.1.
        /// </summary>
        /// <returns>
        /// The is windows 8.
        /// </returns>
        private bool isWindows8_1()
        {
            bool result = false;

            // Matches 6.2, 6.3 and any later 6.x minor version.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Judge if the current environment is equal or more than Windows7.
        /// </summary>
        /// <returns>
        /// The is windows 7.
        /// </returns>
        private bool isWindows7()
        {
            bool result = false;

            // Matches exactly version 6.1.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Set multi language message.
        /// </summary>
        private void InitLanguageResourceMessage()
        {
            // Each node is looked up with its message type, and the text is kept for display and
            // for the status comparisons in ReportOperationProgress.
            MultiLanguageResource res = new MultiLanguageResource(this);
            string output;
            /* Formatting */
            res.GetString(MessageType.normal, STR_NODE_FORMAT, out output);
            this.m_mlFormatting = output;

            /* Copy Utilities */
            res.GetString(MessageType.normal, STR_NODE_COPY_UTILITIES, out output);
            this.m_mlCopyUtilities = output;

            /* Finish */
            res.GetString(MessageType.normal, STR_NODE_FINISH, out output);
            this.m_mlFinish = output;

            /* Canceling */
            res.GetString(MessageType.warning, STR_NODE_CANCELING, out output);
            this.m_mlCanceling = output;

            /* Create Error */
            res.GetString(MessageType.error, STR_NODE_CREATE_ERROR, out output);
            this.m_mlCreateError = output;
        }

        private bool isCDRomDevice(string devicePath)
        {
            // IsReady is false when no readable media is present, such as a blank disc. An optical
            // drive holding a readable disc therefore goes down the USB path.
            bool isCDRom = false;
            DriveInfo[] allDrives = DriveInfo.GetDrives();

            foreach (DriveInfo d in allDrives)
            {
                if ((d.Name == devicePath) && !d.IsReady && d.DriveType == DriveType.CDRom)
                {
                    isCDRom = true;
                }
            }

            return isCDRom;
        }

        private bool setBurnDeviceId(string devPath)
        {
            // Searches the IMAPI2 recorders for one whose volume path string equals devPath, and
            // stores its ActiveDiscRecorder in _burnData. It returns false when IMAPI2 reports no
            // supported environment, when no recorder matches, or when a COMException occurs.
            bool isFound = false;
            MsftDiscMaster2 discMaster = null;

            try
            {
                try
                {
                    discMaster = new MsftDiscMaster2();
                    // if there is not at least one supported disc recorder on the computer...
                    if (!discMaster.IsSupportedEnvironment)
                        return isFound;

                    foreach (string uniqueRecorderId in discMaster)
                    {
                        IDiscRecorder2 discRecorder = new MsftDiscRecorder2();
                        discRecorder.InitializeDiscRecorder(uniqueRecorderId);
                        // A recorder with no mounted volume cannot match a drive path and is
                        // skipped.
                        if (discRecorder.VolumePathNames.Length == 0)
                            continue;
                        string sVolumePathNames = string.Empty;
                        string firstVolume = (string)discRecorder.VolumePathNames.GetValue(0);
                        // With one volume path the string becomes that path, such as "E:\\", which
                        // is compared directly with devPath.
                        foreach (object volumePathName in discRecorder.VolumePathNames)
                        {
                            if (!string.IsNullOrEmpty(sVolumePathNames))
                                sVolumePathNames += ",";
                            sVolumePathNames += firstVolume;
                        }

                        // compare to the path of the USB disk...
                        if (devPath == sVolumePathNames)
                        {
                            isFound = true;
                            _burnData.uniqueRecorderId = discRecorder.ActiveDiscRecorder;
                            break;
                        }
                    }
                }
                catch (COMException)
                {
                    return isFound;
                }
            }
            finally
            {
                // Also runs on the early returns above, so discMaster is released on every exit.
                if (discMaster != null)
                    Marshal.ReleaseComObject(discMaster);
            }
            return isFound;
        }

        /// <summary>
        /// 動作完了時の処理です
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOperationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread when the USB worker ends, including after a rethrown
            // exception. The handler is removed before the worker is cleared.
            CopyfileManager.OnProgressEventHandler -= this.EventListen_OnProgressStep;
            this.m_backgroundWorker = null;
            _pgbMetroProgress.Visibility = System.Windows.Visibility.Hidden;

            // The finish message appears only when the work set the success flag and no cancel was
            // requested from the main window.
            if (m_isSuccessFlag && !m_isCancelFlag)
            {
                this._txtProgressStatus.Text = m_mlFinish;
            }
            else
            {
                this._txtProgressStatus.Text = m_mlCreateError;
            }
        }

        /// <summary>
        /// 進捗状況を更新するために使用します
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportOperationProgress(object sender, ProgressChangedEventArgs e)
        {
            int iProgress = 0;
            string status = string.Empty;

            // Runs on the UI thread for each ReportProgress call from the USB worker or
            // CancelWork.
            iProgress = e.ProgressPercentage;
            status = (string)e.UserState;
            // Status strings are compared without regard to case. The copy message at 0% reveals
            // the step and signature texts, and the canceling message at 100% hides them and
            // leaves only the status.
            if ((string.Compare(status, this.m_mlCopyUtilities, true) == 0) & iProgress == 0)
            {
                /* Status visible. */
                this._txtProgressStatus.Visibility = System.Windows.Visibility.Visible;
                this._txtProgressStep.Visibility = System.Windows.Visibility.Visible;
                this._txtProgressSignature.Visibility = System.Windows.Visibility.Visible;
            }
            else if ((string.Compare(status, this.m_mlCanceling, true) == 0) & iProgress == 100)
            {
                /* Display Cancel Mode. */
                this._txtProgressStatus.Visibility = System.Windows.Visibility.Visible;
                this._txtProgressStep.Visibility = System.Windows.Visibility.Hidden;
                this._txtProgressSignature.Visibility = System.Windows.Visibility.Hidden;
            }

            // Every report updates the status text and the bar, whichever branch ran.
            this._txtProgressStatus.Text = status;
            _pgbProgress.Value = iProgress;
        }

        /// <summary>
        /// 長い時間の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PerformLongRunningOperation(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. With no device selected it returns at once, the success flag
            // stays false, and the completion handler shows the error message.
            var worker = sender as BackgroundWorker;
            int iProgress = 0;
            string tempDevice = m_devSelected;

            if (string.IsNullOrEmpty(m_devSelected))
            {
                return;
            }

            // The loop normally makes one pass. It stops once iProgress reaches 100, when the
            // cancel flag is set, or when formatting fails.
            while (!e.Cancel)
            {
                if (iProgress == 100 || this.m_isCancelFlag)
                {
                    break;
                }

                try
                {
                    /* Report formatting status. */
                    worker.ReportProgress(iProgress, this.m_mlFormatting);
                    // On a failed format, cancellation is requested and the copy is skipped, so
                    // the success flag stays false.
                    if (!FormatDrive(tempDevice))
                    {
                        worker.CancelAsync();
                        break;
                    }

                    /* Report copy utilities status. */
                    worker.ReportProgress(iProgress, this.m_mlCopyUtilities);
                    // Copies onto the freshly formatted drive. usbFlag is true, so no disc items
                    // are listed, and copy progress arrives through EventListen_OnProgressStep.
                    this.CopyFileProcess(true, m_devSelected);
                    iProgress = 100;
                    worker.ReportProgress(iProgress, this.m_mlCopyUtilities);
                    this.m_isSuccessFlag = true;
                }
                catch (Exception ex)
                {
                    // The canceling status is reported and the exception logged, then rethrown so
                    // that RunWorkerCompleted receives it and shows the error message.
                    this.CancelWork(sender, null);
                    DebugConsole.WriteLine(ex, EventLogEntryType.Error);
                    throw;
                }
            }

            // After a failed format or an early cancel, the bar is still brought to 100.
            if (iProgress != 100)
            {
                worker.ReportProgress(100);
            }

        }

        /// <summary>
        /// 作業を開始します
        /// </summary>
        private void StartWork()
        {
            /* background worker 設定 */
            this.m_backgroundWorker = new BackgroundWorker();

            /* cancellation 処理可 */
            this.m_backgroundWorker.WorkerSupportsCancellation = true;

            /* progress update モード */
            this.m_backgroundWorker.WorkerReportsProgress = true;

            /* 本当の処理 */
            this.m_backgroundWorker.DoWork += this.PerformLongRunningOperation;

            /* UI thread に対して反映 */
            this.m_backgroundWorker.ProgressChanged += this.ReportOperationProgress;

            /* 処理完了後に行う処理 */
            this.m_backgroundWorker.RunWorkerCompleted += this.OnOperationCompleted;
            // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted are
            // raised on the thread that created the worker. Cancellation and progress support must
            // stay enabled, because CancelWork calls both CancelAsync and ReportProgress.
            this.m_backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 作業をキャンセルします
        /// </summary>
        private void CancelWork(object sender, RoutedEventArgs e) 
        {
            // The null checks let this run after either worker has finished. The USB worker first
            // gets the canceling report at 100, which switches the UI to cancel mode.
            if (this.m_backgroundWorker != null)
            {
                this.m_backgroundWorker.ReportProgress(100, this.m_mlCanceling);
                this.m_backgroundWorker.CancelAsync();
            }
            if (this.m_backgroundBurnWorker != null)
            {
                // The burn worker only gets the request. discFormatData_Update and
                // CreateMediaFileSystem poll CancellationPending to act on it.
                this.m_backgroundBurnWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Start burn work.
        /// </summary>
        private void StartBurnWork()
        {
            // initialize the background worker...for more information:
            // http://msdn.microsoft.com/en-us/library/system.componentmodel.backgroundworker.aspx
            m_backgroundBurnWorker = new BackgroundWorker();
            // Both flags are needed, because CancelWork calls CancelAsync and the burn code calls
            // ReportProgress.
            m_backgroundBurnWorker.WorkerSupportsCancellation = true;
            m_backgroundBurnWorker.WorkerReportsProgress = true;
            m_backgroundBurnWorker.DoWork += PerformLongRunningOperation_Burn;
            m_backgroundBurnWorker.ProgressChanged += ReportOperationProgress_Burn;
            m_backgroundBurnWorker.RunWorkerCompleted += OnOperationCompleted_Burn;
            // The argument is the same _burnData instance that setBurnDeviceId fills later, so the
            // recorder id it stores is visible through e.Argument.
            m_backgroundBurnWorker.RunWorkerAsync(_burnData);
        }

        /// <summary>
        /// OnOperationCompleted_Burn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOperationCompleted_Burn(object sender, RunWorkerCompletedEventArgs e)
        {
            // Clearing the worker makes GetIsStillWorking return false and keeps a later
            // CancelWork from reaching it.
            this.m_backgroundBurnWorker = null;
            _pgbMetroProgress.Visibility = System.Windows.Visibility.Hidden;

            if (m_isSuccessFlag && !m_isCancelFlag)
            {
                this._txtProgressStatus.Text = m_mlFinish;
            }
            else
            {
                this._txtProgressStatus.Text = m_mlCreateError;
            }
        }

        /// <summary>
        /// ReportOperationProgress_Burn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportOperationProgress_Burn(object sender, ProgressChangedEventArgs e)
        {
            // The percentage and state are ignored, so during a burn the status shows the copy
            // message and the bar is not moved.
            this._txtProgressStatus.Visibility = System.Windows.Visibility.Visible;

            this._txtProgressStatus.Text = m_mlCopyUtilities;
        }

        /// <summary>
        /// PerformLongRunningOperation_Burn
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PerformLongRunningOperation_Burn(object sender, DoWorkEventArgs e)
        {
            // Builds boot.iso from the staging folder, then writes it to the disc on the selected
            // recorder with full verification.
            int iProgress = 0;
            MsftDiscRecorder2 discRecorder = null;
            MsftDiscFormat2Data discFormatData = null;


            if (string.IsNullOrEmpty(m_devSelected))
            {
                return;
            }

            string isoBurnPath = Path.Combine(Path.GetTempPath(), "IsoBurn");
            // Runs oscdimg to completion before any disc access.
            this.MakeIsoFile(isoBurnPath);


            #region 書き込みます。

            try
            {
                // Must run before InitializeDiscRecorder, because it fills the uniqueRecorderId
                // that data reads from the shared _burnData.
                setBurnDeviceId(m_devSelected);
                discRecorder = new MsftDiscRecorder2();
                BurnData data = (BurnData)e.Argument;
                discRecorder.InitializeDiscRecorder(data.uniqueRecorderId);
                discFormatData = new MsftDiscFormat2DataClass();
                discFormatData.Recorder = discRecorder;
                discFormatData.ClientName = ClientName;
                // The media is not forced closed after the write.
                discFormatData.ForceMediaToBeClosed = false;
                IBurnVerification burnVerification = (IBurnVerification)discFormatData;
                // After writing, IMAPI2 runs a full verification of the written data.
                burnVerification.BurnVerificationLevel = IMAPI_BURN_VERIFICATION_LEVEL.IMAPI_BURN_VERIFICATION_FULL;
                if (!discFormatData.MediaHeuristicallyBlank)
                {
                    var multisessionInterfaces = discFormatData.MultisessionInterfaces;
                }
                _burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;
                m_backgroundBurnWorker.ReportProgress(0, _burnData);

                string bootPath = Path.Combine(Path.GetTempPath(), "boot.iso");
                // A missing ISO throws FileNotFoundException, which the COMException handler below
                // does not catch. The worker then ends before the success flag is set, and the
                // completion handler shows the error message.
                if (!File.Exists(bootPath))
                    throw new System.IO.FileNotFoundException();

                IStream stream = null;
                // 注、このときストリームを他の目的(ファイルストリームを開くなど)に使用することはできません。
                Win32.SHCreateStreamOnFile(bootPath, STGM_SHARE_DENY_WRITE, ref stream);

                // The handler is attached only around Write, so progress and cancellation polling
                // cover the write itself.
                discFormatData.Update += discFormatData_Update;
                try
                {
                    discFormatData.Write(stream);
                    // A result of 0 marks a write that returned normally, and a COMException
                    // stores its error code instead.
                    e.Result = 0;
                }
                catch (COMException ex)
                {
                    e.Result = ex.ErrorCode;
                }
                finally
                {
                    if (stream != null)
                        Marshal.FinalReleaseComObject(stream);
                }
                discFormatData.Update -= discFormatData_Update;
                // The disc is ejected after the write whatever its result.
                discRecorder.EjectMedia();
            }
            catch (COMException ex)
            {
                // COM failures while setting up the recorder or format object are shown in a
                // message box, and their code is kept as the result.
                System.Windows.MessageBox.Show(ex.Message);
                e.Result = ex.ErrorCode;
            }
            finally
            {
                if (discRecorder != null)
                    Marshal.ReleaseComObject(discRecorder);

                if (discFormatData != null)
                    Marshal.ReleaseComObject(discFormatData);
            }
            #endregion 書き込みます。
            // Success requires an int result of exactly 0.
            m_isSuccessFlag = e.Result is int && (int)e.Result == 0;

            if (iProgress != 100)
            {
                m_backgroundBurnWorker.ReportProgress(100, _burnData);
            }
        }

        /// <summary>
        /// Update イベントハンドラ
        /// 更新があるたびに呼び出されます。
        /// </summary>
        private void discFormatData_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
        {
            // キャンセルされているなら...
            if (m_backgroundBurnWorker.CancellationPending)
            {
                // CancelWrite asks IMAPI2 to stop the write in progress, and no progress is
                // reported for this update.
                IDiscFormat2Data discFormatData = (IDiscFormat2Data)sender;
                discFormatData.CancelWrite();
                return;
            }

            // Each update copies IMAPI2's timing, sector and buffer figures into the shared
            // _burnData and reports them at 0%.
            IDiscFormat2DataEventArgs args = (IDiscFormat2DataEventArgs)progress;
            _burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;

            _burnData.elapsedTime = args.ElapsedTime;
            _burnData.remainingTime = args.RemainingTime;
            _burnData.totalTime = args.TotalTime;

            _burnData.currentAction = args.CurrentAction;
            _burnData.startLba = args.StartLba;
            _burnData.sectorCount = args.SectorCount;
            _burnData.lastReadLba = args.LastReadLba;
            _burnData.lastWrittenLba = args.LastWrittenLba;

            _burnData.totalSystemBuffer = args.TotalSystemBuffer;
            _burnData.usedSystemBuffer = args.UsedSystemBuffer;
            _burnData.freeSystemBuffer = args.FreeSystemBuffer;

            // 更新情報を通知します。
            m_backgroundBurnWorker.ReportProgress(0, _burnData);
        }

        /// <summary>
        /// ファイルシステムを作成し、IMAPIで作成したメディアに書き込むファイルをまとめます。
        /// 前のイベントハンドラのように FsiDirectoryItem 自身が並列している可能性があるため、
        /// ファイルパスを渡すのではなく、FsiDirectoryItem.addTree で
        /// ソースパスをそのまま書き込むことは行いません。
        /// </summary>
        /// <param name="discRecorder"></param>
        /// <param name="multisessionInterfaces"></param>
        /// <param name="dataStream"></param>
        /// <returns></returns>
        private bool CreateMediaFileSystem(IDiscRecorder2 discRecorder, object[] multisessionInterfaces, out IStream dataStream)
        {
            // Builds a UDF file system image with an optional boot image and streams it through
            // dataStream. It returns false with a null stream when a cancel is pending after the
            // items are added or when a COMException occurs.
            MsftFileSystemImage image = null;
            IStream bootStream = null;

            try
            {
                // ファイルシステムインスタンスを作成
                image = new MsftFileSystemImage();
                // Defaults are chosen from the recorder first, and the file system type is then
                // set to UDF only.
                image.ChooseImageDefaults(discRecorder);
                image.FileSystemsToCreate = FsiFileSystems.FsiFileSystemUDF;

                string newBoot = "C:\\Users\\builder\\Desktop\\IsoBurn_x64\\etfsboot.com";

                // If the boot sector file cannot be opened, the stream stays null and the image is
                // built without boot options.
                Win32.SHCreateStreamOnFile(newBoot, STGM_SHARE_DENY_WRITE, ref bootStream);
                if (bootStream != null)
                {
                    BootOptions boot = new BootOptionsClass();
                    boot.AssignBootImage(bootStream);
                    image.BootImageOptions = boot;
                }

                // ボリュームネームを変更しています。
                image.VolumeName = "Rescue Drive";

                image.Update += fileSystemImage_Update;

                // 先ほど作成したディスクインスタンスをセットします。(使用するかどうかは不明です)
                if (multisessionInterfaces != null)
                {
                    // When multisession interfaces are supplied, the existing session's contents
                    // are imported before new items are added.
                    image.MultisessionInterfaces = multisessionInterfaces;
                    image.ImportFileSystem();
                }

                // オリジナルの "示されたマルチメディアに書き込むファイルのルート" を取得します。
                IFsiDirectoryItem root = image.Root;
                // Cancellation is checked between items, so an item already started is finished.
                foreach (IMediaItem file in m_listBoxFiles.Items)
                {
                    if (m_backgroundBurnWorker.CancellationPending)
                        break;

                    file.AddToFileSystem(root);
                }

                image.Update -= fileSystemImage_Update;
                if (m_backgroundBurnWorker.CancellationPending)
                {
                    dataStream = null;
                    return false;
                }

                // ここで、IStream インスタンスでシーケンシャルストリーム化します。
                dataStream = image.CreateResultImage().ImageStream;
            }
            catch (COMException)
            {
                dataStream = null;
                return false;
            }
            finally
            {
                // The image object is released on every path, while the returned stream is left to
                // the caller.
                if (image != null)
                    Marshal.ReleaseComObject(image);
            }

            return true;
        }

        /// <summary>
        /// Update イベントハンドラ
        /// CreateResultImage 実行中に更新されるたびに呼ばれます。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="currentFile"></param>
        /// <param name="copiedSectors"></param>
        /// <param name="totalSectors"></param>
        private void fileSystemImage_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors)
        {
            #region Burn Data 更新
            // 現在、COM への参照は必要ないので、MsftFileSystemImage にキャストする処理は省いています。
            int writePct = 0;

            // For example, 250 copied of 1000 sectors gives 25. The guard avoids dividing by zero
            // and leaves 0 until both counts are positive.
            if (copiedSectors > 0 && totalSectors > 0)
                writePct = copiedSectors * 100 / totalSectors;

            // ファイルシステムイメージに対する更新であることを指示します。
            if (!string.IsNullOrEmpty(currentFile))
            {
                // Reports only when IMAPI2 names a current file, showing that file's name without
                // its folder.
                FileInfo finfo = new FileInfo(currentFile);
                _burnData.statusMessage = "Adding \"" + finfo.Name + "\" to image...";
                _burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_FILE_SYSTEM;
                m_backgroundBurnWorker.ReportProgress(writePct, _burnData);
            }
            #endregion Burn Data 更新
        }

        /// <summary>
        /// Runs oscdimg from the program's working directory to pack the staging folder into
        /// boot.iso in the temp folder. The boot data is chosen by OS version and firmware mode.
        /// </summary>
        private void MakeIsoFile(string isoBurnPath)
        {
            string oscdimgExePath = null;
            string oscdimgArguments = null;
            string efibootPath = null;
            string isoTempPath = null;

            Process pro = new Process();
            Firmware fw = new Firmware();

            string currentPath = WorkingDirectory.GetCurrentDirectory();
            string winPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

            oscdimgExePath = Path.Combine(currentPath, "oscdimg.exe");
            isoTempPath = Path.Combine(Path.GetTempPath(), "boot.iso");

            // Any earlier boot.iso is deleted first, so the existence check in the burn worker
            // sees only a file this run produced.
            if (File.Exists(isoTempPath))
            {
                File.Delete(isoTempPath);
            }

            /* Check Windows7 uefi status. */
            if (isWindows7())
            {
                // On Windows 7 the boot sector file is a full path under the Windows Boot\DVD
                // folder. On other versions it is a bare file name.
                if (fw.isUefiMode())
                {
                    efibootPath = Path.Combine(winPath, "Boot\\DVD\\EFI\\en-US\\efisys.bin");
                }
                else
                {
                    efibootPath = Path.Combine(winPath, "Boot\\DVD\\PCAT\\etfsboot.com");
                }
            }
            else
            {
                if (fw.isUefiMode())
                {
                    efibootPath = "efisys.bin";
                }
                else
                {
                    efibootPath = "etfsboot.com";
                }
            }

            if (isWindows8_1() || isWindows10())
            {
                if (fw.isUefiMode())
                {
                    string efiBootUefi = "efisys.bin";
                    string bootComPath = "etfsboot.com";
                    // UEFI mode on 8.x and 10 writes a two-entry boot catalog with efisys.bin and
                    // etfsboot.com and a UDF file system. These fixed names replace efibootPath.
                    oscdimgArguments = string.Format("-m -h -o -u2 -udfver102 -bootdata:2#p0,e,b{0}#pEF,e,b{1} \"{2}\" \"{3}\"", efiBootUefi, bootComPath, isoBurnPath, isoTempPath);
                }
                else
                {
                    // Legacy mode uses a single boot sector file passed with -b.
                    oscdimgArguments = string.Format("-n -m -h -b{0} \"{1}\" \"{2}\"", efibootPath, isoBurnPath, isoTempPath);
                }
            }
            else
            {
                oscdimgArguments = string.Format("-n -m -h -b{0} \"{1}\" \"{2}\"", efibootPath, isoBurnPath, isoTempPath);
            }

            pro.StartInfo.UseShellExecute = false;
            pro.StartInfo.RedirectStandardOutput = true;
            pro.StartInfo.FileName = oscdimgExePath;
            pro.StartInfo.Arguments = oscdimgArguments;
            pro.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pro.Start();
            // Output is read before WaitForExit so a full pipe cannot block oscdimg. The exit code
            // is not read, and the burn worker checks only that boot.iso exists.
            string resultCmd = pro.StandardOutput.ReadToEnd();
            pro.WaitForExit();
        }
    }
}
