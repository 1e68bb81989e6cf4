using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    /// <summary>
    /// One disc recorder.
    /// </summary>
    [ComImport, Guid("27354133-7F64-5B0F-8F00-5D77AFBE261E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDiscRecorder2
    {
        [DispId(0x100)]
        void EjectMedia();

        [DispId(0x106)]
        void InitializeDiscRecorder(string recorderUniqueId);

        [DispId(0)]
        string ActiveDiscRecorder { get; }

        [DispId(0x202)]
        string ProductId { get; }

        [DispId(0x205)]
        object[] VolumePathNames { get; }
    }

    [ComImport, Guid("27354133-7F64-5B0F-8F00-5D77AFBE261E"), CoClass(typeof(MsftDiscRecorder2Class))]
    public interface MsftDiscRecorder2 : IDiscRecorder2
    {
    }

    [ComImport, Guid("2735412D-7F64-5B0F-8F00-5D77AFBE261E"), ClassInterface(ClassInterfaceType.None)]
    public class MsftDiscRecorder2Class
    {
    }
}
