using System;
using System.IO;

namespace RescueDisk.CopyFileManager
{
    /// <summary>
    /// Windows 7 keeps its Windows RE image in a folder of its own under \Recovery on the
    /// system drive, and boots through UEFI only in its 64-bit edition.
    /// </summary>
    public class CopyFileWin7 : CopyfileManager
    {
        public CopyFileWin7(string destination)
            : base(destination)
        {
        }

        protected override string RecoveryImagePath
        {
            get
            {
                string recoveryFolder = Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), "Recovery");
                string[] images = Directory.Exists(recoveryFolder)
                    ? Directory.GetFiles(recoveryFolder, "Winre.wim", SearchOption.AllDirectories)
                    : new string[0];
                return images.Length > 0 ? images[0] : Path.Combine(recoveryFolder, "Winre.wim");
            }
        }

        protected override bool HasEfiBootFiles
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
