using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// One file, added to the image's root under its own name through a stream on the file.
    /// </summary>
    public class FileItem : IMediaItem
    {
        private const uint STGM_SHARE_DENY_WRITE = 0x00000020;

        private readonly string m_path;

        public FileItem(string path)
        {
            m_path = path;
        }

        public void AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            IStream stream = null;
            int hr = Win32.SHCreateStreamOnFile(m_path, STGM_SHARE_DENY_WRITE, ref stream);
            if (hr != 0)
            {
                throw new COMException(m_path, hr);
            }
            if (stream != null)
            {
                rootItem.AddFile(Path.GetFileName(m_path), stream);
            }
        }
    }
}
