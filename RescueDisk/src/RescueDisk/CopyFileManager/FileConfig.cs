namespace RescueDisk.CopyFileManager
{
    /// <summary>
    /// One file of the rescue media: a source on this Windows, or its target on the destination.
    /// </summary>
    public class FileConfig
    {
        public FileConfig(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
