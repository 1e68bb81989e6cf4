using System;
using System.IO;

namespace RescueDisk.CopyFileManager
{
    /// <summary>
    /// Windows 8.x and 10 keep their Windows RE image in System32\Recovery.
    /// </summary>
    public class CopyFileWin8 : CopyfileManager
    {
        public CopyFileWin8(string destination)
            : base(destination)
        {
        }

        protected override string RecoveryImagePath
        {
            get { return Path.Combine(Environment.SystemDirectory, @"Recovery\Winre.wim"); }
        }

        protected override bool HasEfiBootFiles
        {
            get { return true; }
        }
    }
}
