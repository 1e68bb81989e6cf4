using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    /// <summary>
    /// Writes a data stream to the disc in a recorder.
    /// </summary>
    [ComImport, Guid("27354153-9F64-5B0F-8F00-5D77AFBE261E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDiscFormat2Data
    {
        [DispId(0x801)]
        bool IsCurrentMediaSupported(IDiscRecorder2 recorder);

        [DispId(0x701)]
        bool MediaHeuristicallyBlank { get; }

        [DispId(0x100)]
        IDiscRecorder2 Recorder { get; set; }

        [DispId(0x10D)]
        bool ForceMediaToBeClosed { get; set; }

        [DispId(0x10F)]
        IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }

        [DispId(0x110)]
        string ClientName { get; set; }

        [DispId(0x118)]
        object[] MultisessionInterfaces { get; }

        [DispId(0x200)]
        void Write(IStream data);

        [DispId(0x201)]
        void CancelWrite();
    }

    /// <summary>
    /// The burn verification of a writer; an IUnknown interface, put before get.
    /// </summary>
    [ComImport, Guid("D2FFD834-958B-426D-8470-2A13879C6A91"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBurnVerification
    {
        IMAPI_BURN_VERIFICATION_LEVEL BurnVerificationLevel { set; get; }
    }

    /// <summary>
    /// The progress that DDiscFormat2DataEvents.Update hands on.
    /// </summary>
    [ComImport, Guid("2735413D-7F64-5B0F-8F00-5D77AFBE261E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDiscFormat2DataEventArgs
    {
        [DispId(0x100)]
        int StartLba { get; }

        [DispId(0x101)]
        int SectorCount { get; }

        [DispId(0x102)]
        int LastReadLba { get; }

        [DispId(0x103)]
        int LastWrittenLba { get; }

        [DispId(0x106)]
        int TotalSystemBuffer { get; }

        [DispId(0x107)]
        int UsedSystemBuffer { get; }

        [DispId(0x108)]
        int FreeSystemBuffer { get; }

        [DispId(0x300)]
        int ElapsedTime { get; }

        [DispId(0x301)]
        int RemainingTime { get; }

        [DispId(0x302)]
        int TotalTime { get; }

        [DispId(0x303)]
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
    }

    public delegate void DiscFormat2Data_EventHandler([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);

    [ComEventInterface(typeof(DDiscFormat2DataEvents), typeof(DiscFormat2Data_EventProvider))]
    public interface DiscFormat2Data_Event
    {
        event DiscFormat2Data_EventHandler Update;
    }

    [ComImport, Guid("27354153-9F64-5B0F-8F00-5D77AFBE261E"), CoClass(typeof(MsftDiscFormat2DataClass))]
    public interface MsftDiscFormat2Data : IDiscFormat2Data, DiscFormat2Data_Event
    {
    }

    [ComImport, Guid("2735412A-7F64-5B0F-8F00-5D77AFBE261E"), ClassInterface(ClassInterfaceType.None)]
    public class MsftDiscFormat2DataClass : MsftDiscFormat2Data
    {
        [DispId(0x801)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool IsCurrentMediaSupported(IDiscRecorder2 recorder);

        [DispId(0x701)]
        public virtual extern bool MediaHeuristicallyBlank
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x100)]
        public virtual extern IDiscRecorder2 Recorder
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        [DispId(0x10D)]
        public virtual extern bool ForceMediaToBeClosed
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        [DispId(0x10F)]
        public virtual extern IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x110)]
        public virtual extern string ClientName
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        [DispId(0x118)]
        public virtual extern object[] MultisessionInterfaces
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(0x200)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Write(IStream data);

        [DispId(0x201)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CancelWrite();

        [method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern event DiscFormat2Data_EventHandler Update;
    }

    internal sealed class DiscFormat2Data_EventProvider : DiscFormat2Data_Event
    {
        private readonly ConnectionPointEvents m_events;

        public DiscFormat2Data_EventProvider(object source)
        {
            m_events = new ConnectionPointEvents(source, typeof(DDiscFormat2DataEvents));
        }

        public event DiscFormat2Data_EventHandler Update
        {
            add { m_events.Advise(value, new DiscFormat2Data_SinkHelper(value)); }
            remove { m_events.Unadvise(value); }
        }
    }

    /// <summary>
    /// The sink that IMAPI2 calls through DDiscFormat2DataEvents: hands each update to one handler.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class DiscFormat2Data_SinkHelper : DDiscFormat2DataEvents
    {
        private readonly DiscFormat2Data_EventHandler m_handler;

        internal DiscFormat2Data_SinkHelper(DiscFormat2Data_EventHandler handler)
        {
            m_handler = handler;
        }

        public void Update(object sender, object progress)
        {
            m_handler(sender, progress);
        }
    }
}
