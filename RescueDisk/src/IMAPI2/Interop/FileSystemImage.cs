using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    /// <summary>
    /// A file-system image to be burnt: its settings, its root folder and the resulting stream.
    /// </summary>
    [ComImport, Guid("2C941FE1-975B-59BE-A960-9A2A262853A5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFileSystemImage
    {
        [DispId(0)]
        IFsiDirectoryItem Root { get; }

        [DispId(4)]
        string VolumeName { get; set; }

        [DispId(6)]
        IBootOptions BootImageOptions { get; set; }

        [DispId(13)]
        FsiFileSystems FileSystemsToCreate { get; set; }

        [DispId(15)]
        IFileSystemImageResult CreateResultImage();

        [DispId(21)]
        FsiFileSystems ImportFileSystem();

        [DispId(32)]
        void ChooseImageDefaults(IDiscRecorder2 discRecorder);

        [DispId(33)]
        void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE value);

        [DispId(40)]
        object[] MultisessionInterfaces { get; set; }
    }

    [ComImport, Guid("2C941FD8-975B-59BE-A960-9A2A262853A5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFileSystemImageResult
    {
        [DispId(1)]
        IStream ImageStream { get; }
    }

    /// <summary>
    /// A folder of the image, to which files and whole trees are added.
    /// </summary>
    [ComImport, Guid("2C941FDC-975B-59BE-A960-9A2A262853A5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IFsiDirectoryItem
    {
        [DispId(31)]
        void AddFile(string path, IStream fileData);

        [DispId(32)]
        void AddTree(string sourceDirectory, bool includeBaseDirectory);
    }

    [ComImport, Guid("2C941FD4-975B-59BE-A960-9A2A262853A5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IBootOptions
    {
        [DispId(20)]
        void AssignBootImage(IStream newVal);
    }

    [ComImport, Guid("2C941FD4-975B-59BE-A960-9A2A262853A5"), CoClass(typeof(BootOptionsClass))]
    public interface BootOptions : IBootOptions
    {
    }

    [ComImport, Guid("2C941FCE-975B-59BE-A960-9A2A262853A5"), ClassInterface(ClassInterfaceType.None)]
    public class BootOptionsClass : BootOptions
    {
        [DispId(20)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void AssignBootImage(IStream newVal);
    }

    [ComImport, Guid("2C941FDF-975B-59BE-A960-9A2A262853A5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DFileSystemImageEvents
    {
        [DispId(0x100)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors);
    }

    public delegate void FileSystemImage_EventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors);

    [ComEventInterface(typeof(DFileSystemImageEvents), typeof(FileSystemImage_EventProvider))]
    public interface FileSystemImage_Event
    {
        event FileSystemImage_EventHandler Update;
    }

    [ComImport, Guid("2C941FE1-975B-59BE-A960-9A2A262853A5"), CoClass(typeof(MsftFileSystemImageClass))]
    public interface MsftFileSystemImage : IFileSystemImage, FileSystemImage_Event
    {
    }

    [ComImport, Guid("2C941FC5-975B-59BE-A960-9A2A262853A5"), ClassInterface(ClassInterfaceType.None)]
    public class MsftFileSystemImageClass
    {
    }

    internal sealed class FileSystemImage_EventProvider : FileSystemImage_Event
    {
        private readonly ConnectionPointEvents m_events;

        public FileSystemImage_EventProvider(object source)
        {
            m_events = new ConnectionPointEvents(source, typeof(DFileSystemImageEvents));
        }

        public event FileSystemImage_EventHandler Update
        {
            add { m_events.Advise(value, new FileSystemImage_SinkHelper(value)); }
            remove { m_events.Unadvise(value); }
        }
    }

    /// <summary>
    /// The sink that IMAPI2 calls through DFileSystemImageEvents: hands each update to one handler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class FileSystemImage_SinkHelper : DFileSystemImageEvents
    {
        private readonly FileSystemImage_EventHandler m_handler;

        internal FileSystemImage_SinkHelper(FileSystemImage_EventHandler handler)
        {
            m_handler = handler;
        }

        public void Update(object sender, string currentFile, int copiedSectors, int totalSectors)
        {
            m_handler(sender, currentFile, copiedSectors, totalSectors);
        }
    }
}
