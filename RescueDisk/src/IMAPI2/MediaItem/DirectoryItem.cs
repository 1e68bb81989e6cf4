using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// One folder, added to the image's root with its whole tree.
    /// </summary>
    public class DirectoryItem : IMediaItem
    {
        private readonly string m_path;

        public DirectoryItem(string path)
        {
            m_path = path;
        }

        public void AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            rootItem.AddTree(m_path, true);
        }
    }
}
