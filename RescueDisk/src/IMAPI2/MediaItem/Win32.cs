using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.MediaItem
{
    public static class Win32
    {
        /// <summary>
        /// Opens a stream on a file (shlwapi); gives the HRESULT and leaves the stream null on failure.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateStreamOnFile(string pszFile, uint grfMode, ref IStream ppstm);
    }
}
