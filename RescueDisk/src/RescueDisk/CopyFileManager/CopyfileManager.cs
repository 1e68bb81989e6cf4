using System;
using System.Collections.Generic;
using System.IO;

namespace RescueDisk.CopyFileManager
{
    /// <summary>
    /// Collects the rescue media's files, the Windows recovery environment that the running
    /// Windows holds, and copies them to the destination (a drive root such as "E:\", or the
    /// folder from which the disc image is made).
    /// </summary>
    public abstract class CopyfileManager
    {
        private const int BUFFER_SIZE = 1024 * 1024;

        /// <summary>
        /// Raised with the percentage of the bytes copied so far, ending at 100.
        /// </summary>
        public static event Action<int> OnProgressEventHandler;

        private readonly string m_destination;

        protected CopyfileManager(string destination)
        {
            m_destination = destination;
        }

        /// <summary>
        /// Where this Windows keeps its Windows RE image.
        /// </summary>
        protected abstract string RecoveryImagePath { get; }

        /// <summary>
        /// Whether this Windows holds the files that boot the media through UEFI.
        /// </summary>
        protected abstract bool HasEfiBootFiles { get; }

        /// <summary>
        /// Lists each source with its target under the destination, in the same order.
        /// </summary>
        public void CollectFiles(out List<FileConfig> sourceFileList, out List<FileConfig> copiedFileList)
        {
            string winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            sourceFileList = new List<FileConfig>();
            copiedFileList = new List<FileConfig>();

            AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\PCAT\bootmgr"), "bootmgr");
            AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\DVD\PCAT\BCD"), @"boot\BCD");
            AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\DVD\PCAT\boot.sdi"), @"boot\boot.sdi");
            if (HasEfiBootFiles)
            {
                string efiBootFile = Environment.Is64BitOperatingSystem ? "bootx64.efi" : "bootia32.efi";
                AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\EFI\bootmgr.efi"), "bootmgr.efi");
                AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\DVD\EFI\BCD"), @"efi\microsoft\boot\BCD");
                AddFile(sourceFileList, copiedFileList, Path.Combine(winDir, @"Boot\EFI\bootmgfw.efi"), @"efi\boot\" + efiBootFile);
            }
            AddFile(sourceFileList, copiedFileList, RecoveryImagePath, @"sources\boot.wim");
        }

        /// <summary>
        /// Copies each source to its target, making the folders; a missing source throws
        /// FileNotFoundException before anything is copied.
        /// </summary>
        public void CopyUsbFiles(List<FileConfig> sourceFileList, List<FileConfig> copiedFileList)
        {
            long totalBytes = 0;
            foreach (FileConfig source in sourceFileList)
            {
                totalBytes += new FileInfo(source.FilePath).Length;
            }

            long copiedBytes = 0;
            int lastPercentage = -1;
            byte[] buffer = new byte[BUFFER_SIZE];
            for (int i = 0; i < sourceFileList.Count; i++)
            {
                string target = copiedFileList[i].FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                using (FileStream input = File.OpenRead(sourceFileList[i].FilePath))
                using (FileStream output = File.Create(target))
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        copiedBytes += read;
                        ReportProgress((int)(copiedBytes * 100 / totalBytes), ref lastPercentage);
                    }
                }
            }
            ReportProgress(100, ref lastPercentage);
        }

        private void AddFile(List<FileConfig> sourceFileList, List<FileConfig> copiedFileList, string source, string target)
        {
            sourceFileList.Add(new FileConfig(source));
            copiedFileList.Add(new FileConfig(Path.Combine(m_destination, target)));
        }

        private static void ReportProgress(int percentage, ref int lastPercentage)
        {
            if (percentage != lastPercentage)
            {
                lastPercentage = percentage;
                OnProgressEventHandler?.Invoke(percentage);
            }
        }
    }
}
