using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// A file or folder to be burnt.
    /// </summary>
    public interface IMediaItem
    {
        /// <summary>
        /// Adds the item to the root folder of the file-system image.
        /// </summary>
        void AddToFileSystem(IFsiDirectoryItem rootItem);
    }
}
