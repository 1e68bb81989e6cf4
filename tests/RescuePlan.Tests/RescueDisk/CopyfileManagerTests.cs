using System;
using System.Collections.Generic;
using System.IO;
using RescueDisk.CopyFileManager;
using Xunit;

namespace RescuePlan.Tests.RescueDisk
{
    public class CopyfileManagerTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly List<int> m_percentages = new List<int>();

        public CopyfileManagerTests()
        {
            Directory.CreateDirectory(m_folder);
            CopyfileManager.OnProgressEventHandler += m_percentages.Add;
        }

        public void Dispose()
        {
            CopyfileManager.OnProgressEventHandler -= m_percentages.Add;
            Directory.Delete(m_folder, true);
        }

        private string MakeSource(string name, int size)
        {
            string path = Path.Combine(m_folder, name);
            byte[] content = new byte[size];
            new Random(size).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void CopyUsbFilesCopiesEachSourceIntoItsFoldersWithProgressTo100()
        {
            string destination = Path.Combine(m_folder, "drive");
            string bcd = Path.Combine(destination, "boot", "BCD");
            string wim = Path.Combine(destination, "sources", "boot.wim");
            List<FileConfig> sources = new List<FileConfig> { new FileConfig(MakeSource("BCD", 1000)), new FileConfig(MakeSource("Winre.wim", 3 * 1024 * 1024)) };

            new CopyFileWin8(destination).CopyUsbFiles(sources, new List<FileConfig> { new FileConfig(bcd), new FileConfig(wim) });

            Assert.Equal(File.ReadAllBytes(sources[0].FilePath), File.ReadAllBytes(bcd));
            Assert.Equal(File.ReadAllBytes(sources[1].FilePath), File.ReadAllBytes(wim));
            Assert.True(m_percentages.Count > 2);
            Assert.Equal(100, m_percentages[m_percentages.Count - 1]);
            for (int i = 1; i < m_percentages.Count; i++)
            {
                Assert.True(m_percentages[i] > m_percentages[i - 1]);
            }
        }

        [Fact]
        public void CopyUsbFilesThrowsOnAMissingSourceBeforeCopying()
        {
            string destination = Path.Combine(m_folder, "drive");
            List<FileConfig> sources = new List<FileConfig> { new FileConfig(MakeSource("bootmgr", 100)), new FileConfig(Path.Combine(m_folder, "missing.wim")) };
            List<FileConfig> targets = new List<FileConfig> { new FileConfig(Path.Combine(destination, "bootmgr")), new FileConfig(Path.Combine(destination, "sources", "boot.wim")) };

            Assert.Throws<FileNotFoundException>(() => new CopyFileWin7(destination).CopyUsbFiles(sources, targets));

            Assert.False(Directory.Exists(destination));
            Assert.Empty(m_percentages);
        }
    }
}
