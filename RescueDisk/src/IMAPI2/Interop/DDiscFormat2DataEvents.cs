/*
 * Declares an imported, IDispatch-only COM interface, identified by its GUID, whose one Update
 * callback takes sender and progress as dispatch objects.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IMAPI2.Interop
{
    [Guid("2735413C-7F64-5B0F-8F00-5D77AFBE261E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
    [ComImport]
    public interface DDiscFormat2DataEvents
    {
        /// <summary>
        /// Late-bound callers invoke Update through dispatch ID 512, so this ID must match the one
        /// on the COM side.
        /// </summary>
        [DispId(512)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }
}
