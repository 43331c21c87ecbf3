/*
 * Collects the native support a mixed managed and unmanaged module relies on. It declares
 * platform-invoke entry points into the C runtime, the C++ standard library DLL and Win32. Small
 * helpers read and write native string, stream-buffer, error-code, file-position and allocator
 * objects at fixed byte offsets, storing every pointer as a 32-bit int. The irsdk_ functions are a
 * client for a named shared-memory block: irsdk_startup opens the mapping, view and event into
 * static fields, and the data, session and variable-header helpers return null until it has
 * succeeded. The load and unload section counts loaded modules and records the failing stage's
 * message for load errors. A reference-counted lock object guards the managed at-exit lists, which
 * _initatexit_m and _initatexit_app_domain allocate and _atexit_helper grows.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal unsafe partial class Module1
{
    /// <summary>
    /// Set to 1 by the Interlocked.Exchange in OnProcessExit, so the exit callback and
    /// uninitialization run at most once even if the handler is raised more than once;
    /// ClearExitGuard puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitGuard;
    /// <summary>
    /// Progress marker that ResetInitState returns to Uninitialized; FixedAddressValueType keeps
    /// these static value-type fields at one fixed address for the life of the domain.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State initState;
    /// <summary>
    /// Cleared by ClearUnloadPending; no other code shown here reads or sets it.
    /// </summary>
    [FixedAddressValueType]
    internal static bool unloadPending;
    /// <summary>
    /// Progress marker for the registration stage, reset to Uninitialized by ResetRegisterState.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State registerState;
    /// <summary>
    /// OnProcessExit does nothing while this is 0; ClearExitCallbackArmed disarms it.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCallbackArmed;
    /// <summary>
    /// Progress marker for the load stage, reset by ResetLoadState.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State loadState;
    /// <summary>
    /// Progress marker for the app-domain stage, reset by ResetDomainState.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress.State domainState;
    /// <summary>
    /// Capacity of the app-domain exit list counted in entries, not bytes; _initatexit_app_domain
    /// sets it to 32 for a 128-byte block of 4-byte entries.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// Start of the app-domain exit list, kept only in EncodePointer form, so it must go through
    /// DecodePointer before it is dereferenced or resized.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    /// <summary>
    /// One past the last registered entry, also encoded; begin equal to end means the list is
    /// empty.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value for the lock object; GetGCHandleValue turns it back into a GCHandle, and
    /// null means no handle is held.
    /// </summary>
    [FixedAddressValueType]
    internal static void* gcHandleToken;
    /// <summary>
    /// Number of EnterRefCount calls not yet matched by ExitRefCount; when it falls to 0 the lock
    /// object is freed.
    /// </summary>
    [FixedAddressValueType]
    internal static int referenceCount;

    /// <summary>
    /// Reverses EncodePointer; _atexit_helper decodes both exit-list pointers before it compares or
    /// reallocates them.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* Ptr);

    /// <summary>
    /// Encodes a pointer before it is stored in a static; _atexit_helper and both list initializers
    /// store the begin and end pointers only in this form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* Ptr);

    [DllImport("MSVCP140.dll", EntryPoint = "LocaleIdToIndex", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint LocaleIdToIndex(std.locale.id* id);

    /// <summary>
    /// Reports whether a converter needs no conversion; ImbueLocale and InitCodecvt keep the
    /// converter pointer only when this returns false.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "CodecvtAlwaysNoconv", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CodecvtAlwaysNoconv(std.codecvt_base* codecvt);

    [DllImport("MSVCP140.dll", EntryPoint = "IosBaseFailed", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IosBaseFailed(std.ios_base* iosBase);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void StreamBufferDestruct(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "BasicIosDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void BasicIosDestruct(std.basic_ios* ios);

    [DllImport("MSVCP140.dll", EntryPoint = "BasicIosSetState", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void BasicIosSetState(std.basic_ios* ios, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

    [DllImport("MSVCP140.dll", EntryPoint = "BasicIosClear", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void BasicIosClear(std.basic_ios* ios, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

    [DllImport("MSVCP140.dll", EntryPoint = "OutputStreamDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void OutputStreamDestruct(std.basic_ostream* stream);

    /// <summary>
    /// Writes count bytes from buffer and returns the stream so calls can be chained; the count is
    /// 64-bit.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "OutputStreamWrite", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_ostream* OutputStreamWrite(std.basic_ostream* stream, sbyte* buffer, long count);

    [DllImport("MSVCP140.dll", EntryPoint = "InputStreamDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InputStreamDestruct(std.basic_istream* stream);

    /// <summary>
    /// Reads up to count bytes into buffer and returns the stream.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "InputStreamRead", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_istream* InputStreamRead(std.basic_istream* stream, sbyte* buffer, long count);

    [DllImport("MSVCP140.dll", EntryPoint = "InputStreamSeek", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_istream* InputStreamSeek(std.basic_istream* stream, long offset, int direction);

    /// <summary>
    /// Follows the codecvt in and out shape: source range first1 to last1, destination range first2
    /// to last2, and mid1 and mid2 receive how far each range was consumed or filled.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "CodecvtIn", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CodecvtIn(std.codecvt* codecvt, int* state, sbyte* first1, sbyte* last1, sbyte** mid1, sbyte* first2, sbyte* last2, sbyte** mid2);

    [DllImport("MSVCP140.dll", EntryPoint = "CodecvtOut", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CodecvtOut(std.codecvt* codecvt, int* state, sbyte* first1, sbyte* last1, sbyte** mid1, sbyte* first2, sbyte* last2, sbyte** mid2);

    /// <summary>
    /// These get-area and put-area accessors are what PutBackFail, SetBack and ResetBack use to
    /// inspect and move the stream-buffer pointers.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferBack", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferBack(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferNext", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferNext(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferPutBase", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferPutBase(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferGetEnd", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferGetEnd(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferPutNext", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferPutNext(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferDecrementGet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferDecrementGet(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferPutEnd", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferPutEnd(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferIncrementGet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* StreamBufferIncrementGet(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "BasicIosConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_ios* BasicIosConstruct(std.basic_ios* ios);

    [DllImport("MSVCP140.dll", EntryPoint = "OutputStreamConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_ostream* OutputStreamConstruct(std.basic_ostream* stream, std.basic_streambuf* streamBuffer, [MarshalAs(UnmanagedType.U1)] bool isStandard, int flags);

    [DllImport("MSVCP140.dll", EntryPoint = "InputStreamConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_istream* InputStreamConstruct(std.basic_istream* stream, std.basic_streambuf* streamBuffer, [MarshalAs(UnmanagedType.U1)] bool isStandard, int flags);

    [DllImport("MSVCP140.dll", EntryPoint = "CodecvtUnshift", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CodecvtUnshift(std.codecvt* codecvt, int* state, sbyte* first, sbyte* last, sbyte** mid);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_streambuf* StreamBufferConstruct(std.basic_streambuf* streamBuffer);

    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferGetLocale", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.locale* StreamBufferGetLocale(std.basic_streambuf* streamBuffer, std.locale* result);

    /// <summary>
    /// Sets the get area to first, next and last at once; SetBack and ResetBack use it to switch
    /// between the one-byte put-back slot and the saved area.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferSetGet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void StreamBufferSetGet(std.basic_streambuf* streamBuffer, sbyte* first, sbyte* next, sbyte* last);

    /// <summary>
    /// The argument-free form resets the buffer pointers; ImbueLocale, InitCodecvt and
    /// InitFileBuffer call it.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferInit", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void StreamBufferInit(std.basic_streambuf* streamBuffer);

    /// <summary>
    /// The long form points the get and put areas at external pointer and count variables;
    /// InitFileBuffer passes the fields of a C FILE so the stream buffer shares that FILE's buffer.
    /// </summary>
    [DllImport("MSVCP140.dll", EntryPoint = "StreamBufferInit", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void StreamBufferInit(std.basic_streambuf* streamBuffer, sbyte** getFirst, sbyte** getNext, int* getCount, sbyte** putFirst, sbyte** putNext, int* putCount);

    [DllImport("MSVCP140.dll", EntryPoint = "FacetGetCategory", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint FacetGetCategory(std.locale.facet** facet, std.locale* locale);

    /// <summary>
    /// Bound to malloc; AllocateMemory below binds the same export under another name.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint size);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("msvcrt.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* exception);

    [DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int CloseHandle(void* handle);

    [DllImport("msvcrt.dll", EntryPoint = "fclose", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fclose(_iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* exception, _s__ThrowInfo* throwInfo);

    [DllImport("msvcrt.dll", EntryPoint = "_hypot", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double _hypot(double x, double y);

    [DllImport("msvcrt.dll", EntryPoint = "fwrite", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint fwrite(void* buffer, uint size, uint count, _iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "memcpy_s", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int memcpy_s(void* destination, uint destinationSize, void* source, uint count);

    [DllImport("KERNEL32.dll", EntryPoint = "CreateFileMappingA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* CreateFileMappingA(void* file, _SECURITY_ATTRIBUTES* attributes, uint protect, uint maximumSizeHigh, uint maximumSizeLow, sbyte* name);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* memory);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* exception, void* type, int adjectives, void* buffer);

    [DllImport("msvcrt.dll", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void FreeMemory(void* memory);

    [DllImport("msvcrt.dll", EntryPoint = "_lock_file", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _lock_file(_iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "setvbuf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int setvbuf(_iobuf* file, sbyte* buffer, int mode, uint size);

    [DllImport("msvcrt.dll", EntryPoint = "fsetpos", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fsetpos(_iobuf* file, long* position);

    [DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WideCharToMultiByte(uint codePage, uint flags, char* wideText, int wideLength, sbyte* text, int textLength, sbyte* defaultChar, int* usedDefaultChar);

    [DllImport("msvcrt.dll", EntryPoint = "fgetc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fgetc(_iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "fflush", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fflush(_iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "_fseeki64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _fseeki64(_iobuf* file, long offset, int origin);

    [DllImport("msvcrt.dll", EntryPoint = "fgetpos", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fgetpos(_iobuf* file, long* position);

    [DllImport("msvcrt.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* exception, void* storage);

    [DllImport("msvcrt.dll", EntryPoint = "ungetc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ungetc(int character, _iobuf* file);

    [DllImport("msvcrt.dll", EntryPoint = "_unlock_file", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _unlock_file(_iobuf* file);

    /// <summary>
    /// Bound to malloc; CharBufferConstruct allocates with it and CharBufferDestruct releases
    /// through FreeMemory.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* AllocateMemory(uint size);

    /// <summary>
    /// Used instead of memcpy wherever source and destination may overlap, such as CopyCharacters
    /// and the shared-memory copy in irsdk_getNewData.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* destination, void* source, uint count);

    [DllImport("KERNEL32.dll", EntryPoint = "UnmapViewOfFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int UnmapViewOfFile(void* baseAddress);

    /// <summary>
    /// Passing 0 for bytesToMap maps the whole mapping object; irsdk_startup relies on this.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "MapViewOfFile", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* MapViewOfFile(void* mapping, uint desiredAccess, uint offsetHigh, uint offsetLow, uint bytesToMap);

    [DllImport("msvcrt.dll", EntryPoint = "__ExceptionPtrCopy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __ExceptionPtrCopy(void* destination, void* source);

    [DllImport("MSVCP140.dll", EntryPoint = "OpenFile", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern _iobuf* OpenFile(sbyte* fileName, int mode, int protection);

    [DllImport("MSVCP140.dll", EntryPoint = "LocaleInitialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.locale._Locimp* LocaleInitialize();

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowLengthError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowLengthError(sbyte* message);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowIosFailure", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowIosFailure(int code);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowSystemError", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowSystemError(int code);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowOutOfRange", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowOutOfRange(sbyte* message);

    [DllImport("MSVCP140.dll", EntryPoint = "ExceptionCopy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* ExceptionCopy(std.exception* exception, std.exception* other);

    [DllImport("MSVCP140.dll", EntryPoint = "ExceptionDestruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ExceptionDestruct(std.exception* exception);

    [DllImport("MSVCP140.dll", EntryPoint = "ThrowBadAlloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowBadAlloc();

    [DllImport("MSVCP140.dll", EntryPoint = "SystemErrorMessage", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* SystemErrorMessage(int code);

    [DllImport("MSVCP140.dll", EntryPoint = "BadCastConstruct", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.bad_cast* BadCastConstruct(std.bad_cast* exception, sbyte* message);

    [DllImport("MSVCP140.dll", EntryPoint = "GenericErrorMessage", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* GenericErrorMessage(int code);

    [DllImport("msvcrt.dll", EntryPoint = "fputc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fputc(int character, _iobuf* file);

    /// <summary>
    /// Called by irsdk_waitForDataReady to pause when the shared memory cannot be opened.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint milliseconds);

    [DllImport("WINMM.dll", EntryPoint = "timeEndPeriod", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint timeEndPeriod(uint period);

    /// <summary>
    /// Opens an existing named mapping and returns null if none exists; irsdk_startup passes 4,
    /// FILE_MAP_READ, so the view is read-only.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "OpenFileMappingA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* OpenFileMappingA(uint desiredAccess, int inheritHandle, sbyte* name);

    /// <summary>
    /// Wall-clock seconds; irsdk_getNewData records the time of each accepted update and
    /// irsdk_isConnected compares against it.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_time64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _time64(long* time);

    [DllImport("msvcrt.dll", EntryPoint = "_difftime64", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double _difftime64(long time1, long time2);

    /// <summary>
    /// Posts without waiting for windows owned by other threads; irsdk_broadcastMsg sends to the
    /// broadcast window handle.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "SendNotifyMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SendNotifyMessageA(HWND__* window, uint message, uint wParam, int lParam);

    [DllImport("KERNEL32.dll", EntryPoint = "OpenEventA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* OpenEventA(uint desiredAccess, int inheritHandle, sbyte* name);

    /// <summary>
    /// Returns the same message number for the same name in every process, which lets all receivers
    /// agree on the broadcast id.
    /// </summary>
    [DllImport("USER32.dll", EntryPoint = "RegisterWindowMessageA", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint RegisterWindowMessageA(sbyte* name);

    /// <summary>
    /// Waits on irsdkDataValidEvent for up to the timeout; an all-ones timeout, such as a negative
    /// int cast to uint, means wait forever.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "WaitForSingleObject", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint WaitForSingleObject(void* handle, uint milliseconds);

    /// <summary>
    /// Compares at most count bytes and stops at the first NUL; the variable lookups use a limit of
    /// 32.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strncmp(sbyte* left, sbyte* right, uint count);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport("msvcrt.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Runs C runtime exit processing without ending the process; ShutdownNativeRuntime calls it
    /// only when this module started the native runtime.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("msvcrt.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

    [DllImport("msvcrt.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Forwards to the C runtime hypot, which returns sqrt(x*x + y*y) without overflow in the
    /// intermediate squares; hypot(3, 4) is 5.
    /// </summary>
    internal static double hypot(double x, double y)
    {
        return _hypot(x, y);
    }

    /// <summary>
    /// Computes the root in double and narrows the result to float; a negative input yields NaN.
    /// </summary>
    internal static float sqrtf(float value)
    {
        return (float)Math.Sqrt(value);
    }

    /// <summary>
    /// Same as sqrtf: a double square root narrowed to float.
    /// </summary>
    internal static float sqrt(float value)
    {
        return (float)Math.Sqrt(value);
    }

    /// <summary>
    /// Copies the exception reference through the runtime helper and returns self so assignments
    /// can be chained.
    /// </summary>
    [SpecialName]
    internal static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* self, std.exception_ptr* other)
    {
        __ExceptionPtrCopy(self, other);
        return self;
    }

    /// <summary>
    /// Placement form: allocates nothing and returns the address it was given, so construction
    /// happens in memory the caller already owns.
    /// </summary>
    internal static void* @new(uint size, void* where)
    {
        return where;
    }

    /// <summary>
    /// Placement delete does nothing; the construct-pointer helpers call it in their finally
    /// blocks, so a failed copy frees no memory.
    /// </summary>
    internal static void delete(void* memory, void* where)
    {
    }

    /// <summary>
    /// Walks bytes up to the first zero and returns how many came before it; for "abc" the pointer
    /// moves three times and the result is 3. The text must be non-null and NUL-terminated.
    /// </summary>
    internal static uint GetCStringLength(sbyte* first)
    {
        if (*first == 0)
        {
            return 0u;
        }

        sbyte* current = first;
        do
        {
            current++;
        } while (*current != 0);
        return (uint)(current - first);
    }

    /// <summary>
    /// A zero count returns destination without calling memmove; otherwise memmove copies count
    /// bytes, correctly even when the ranges overlap.
    /// </summary>
    internal static sbyte* CopyCharacters(sbyte* destination, sbyte* source, uint count)
    {
        if (count == 0u)
        {
            return destination;
        }
        return (sbyte*)memmove(destination, source, count);
    }

    internal static void AssignCharacter(sbyte* left, sbyte* right)
    {
        *left = *right;
    }

    /// <summary>
    /// Narrows the int to its low byte, so 321 becomes 65.
    /// </summary>
    internal static sbyte ToCharacter(int* meta)
    {
        return (sbyte)*meta;
    }

    /// <summary>
    /// Goes through byte so a character with the high bit set becomes 0 to 255, never -1; the value
    /// 0xFF maps to 255 and stays apart from EndOfFile.
    /// </summary>
    internal static int ToIntType(sbyte* character)
    {
        return (byte)*character;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IntTypesEqual(int* left, int* right)
    {
        return *left == *right;
    }

    /// <summary>
    /// Maps the end-of-file value -1 to 0 and passes any other value through unchanged, so 65 stays
    /// 65.
    /// </summary>
    internal static int NotEndOfFile(int* meta)
    {
        int value = *meta;
        return value == -1 ? 0 : value;
    }

    /// <summary>
    /// The -1 sentinel that PutBackFail and the file helpers test against.
    /// </summary>
    internal static int EndOfFile()
    {
        return -1;
    }

    /// <summary>
    /// Iterators of this kind track no container, so adopting one does nothing.
    /// </summary>
    internal static void AdoptContainerBase(std._Iterator_base0* self, void* parent)
    {
    }

    /// <summary>
    /// Copies the first 4 bytes of the parent container into the iterator, and only when a parent
    /// is given; a null parent leaves self unchanged.
    /// </summary>
    internal static void AdoptContainer(std._Iterator_base12* self, std._Container_base12* parent)
    {
        if (parent != null)
        {
            *(int*)self = *(int*)parent;
        }
    }

    /// <summary>
    /// Assignment copies nothing and returns self.
    /// </summary>
    [SpecialName]
    internal static std.az* AssignEmpty(std.az* self, std.az* other)
    {
        return self;
    }

    /// <summary>
    /// The runtime error holds no extra native state here, so destruction is the base exception
    /// destructor through a cast pointer; the system-error and ios failure destructors below follow
    /// the same pattern.
    /// </summary>
    internal static void RuntimeErrorDestruct(std.runtime_error* self)
    {
        ExceptionDestruct((std.exception*)self);
    }

    /// <summary>
    /// Categories compare by address, so two categories are equal only when they are the same
    /// object.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoriesEqual(std.error_category* self, std.error_category* other)
    {
        return self == other;
    }

    /// <summary>
    /// Error code layout: int value at offset 0, category pointer stored as a 32-bit int at offset
    /// 4.
    /// </summary>
    internal static int ErrorCodeValue(std.error_code* self)
    {
        return *(int*)self;
    }

    internal static std.error_category* ErrorCodeCategory(std.error_code* self)
    {
        return (std.error_category*)*(int*)((nint)self + 4);
    }

    /// <summary>
    /// Uses the same layout as the error code: value at 0, category address at 4.
    /// </summary>
    internal static std.error_condition* ErrorConditionConstruct(std.error_condition* self, int value, std.error_category* category)
    {
        *(int*)self = value;
        *(int*)((nint)self + 4) = (int)category;
        return self;
    }

    internal static int ErrorConditionValue(std.error_condition* self)
    {
        return *(int*)self;
    }

    internal static std.error_category* ErrorConditionCategory(std.error_condition* self)
    {
        return (std.error_category*)*(int*)((nint)self + 4);
    }

    /// <summary>
    /// Equal only when both the category address and the value match; a condition with value 5
    /// matches another with value 5 only if both point at the same category.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ErrorConditionsEqual(std.error_condition* self, std.error_condition* other)
    {
        return *(int*)((nint)self + 4) == *(int*)((nint)other + 4) && *(int*)self == *(int*)other;
    }

    /// <summary>
    /// Builds a condition that pairs the given value with this category, so the category maps each
    /// value to itself.
    /// </summary>
    internal static std.error_condition* DefaultErrorCondition(std.error_category* self, std.error_condition* result, int errorValue)
    {
        *(int*)result = errorValue;
        *(int*)((nint)result + 4) = (int)self;
        return result;
    }

    /// <summary>
    /// True only when the code's category is this category and its value equals errorValue.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool CategoryEquivalent(std.error_category* self, std.error_code* code, int errorValue)
    {
        return (int)self == *(int*)((nint)code + 4) && *(int*)code == errorValue;
    }

    internal static void SystemErrorBaseDestruct(std._System_error* self)
    {
        ExceptionDestruct((std.exception*)self);
    }

    internal static void SystemErrorDestruct(std.system_error* self)
    {
        ExceptionDestruct((std.exception*)self);
    }

    internal static void IosFailureDestruct(std.ios_base.failure* self)
    {
        ExceptionDestruct((std.exception*)self);
    }

    /// <summary>
    /// fgetc returns -1 on end of file or error; then the method returns false and leaves
    /// *character unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FileGetChar(sbyte* character, _iobuf* file)
    {
        int value = fgetc(file);
        if (value == -1)
        {
            return false;
        }
        *character = (sbyte)value;
        return true;
    }

    /// <summary>
    /// fputc writes the value as an unsigned char and returns -1 on failure, which becomes false
    /// here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FilePutChar(sbyte character, _iobuf* file)
    {
        return fputc(character, file) != -1;
    }

    /// <summary>
    /// Passes the byte as 0 to 255, because ungetc rejects -1; a raw 0xFF byte must be pushed back
    /// as 255.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool FileUngetChar(sbyte* character, _iobuf* file)
    {
        return ungetc((byte)*character, file) != -1;
    }

    /// <summary>
    /// Treats the object at byte offset 96 from self as the stream, tears down its file-stream part
    /// and then its basic_ios part at the same address, in that order.
    /// </summary>
    internal static void DestroyInputStream(std.basic_ifstream* self)
    {
        std.basic_ifstream* stream = (std.basic_ifstream*)((nint)self + 96);
        InputFileStreamDestruct(stream);
        BasicIosDestruct((std.basic_ios*)stream);
    }

    /// <summary>
    /// Same sequence as DestroyInputStream, but the stream starts at byte offset 112.
    /// </summary>
    internal static void DestroyOutputStream(std.basic_ofstream* self)
    {
        std.basic_ofstream* stream = (std.basic_ofstream*)((nint)self + 112);
        OutputFileStreamDestruct(stream);
        BasicIosDestruct((std.basic_ios*)stream);
    }

    /// <summary>
    /// Zeroes only the listed int and float fields and returns page. The ranges in between, such as
    /// bytes 32 to 199 and 368 to 563, are left as they were, so callers must not assume the whole
    /// structure is zero.
    /// </summary>
    internal static SPageFilePhysics* InitializePhysicsPage(SPageFilePhysics* page)
    {
        *(int*)page = 0;
        *(float*)((nint)page + 4) = 0f;
        *(float*)((nint)page + 8) = 0f;
        *(float*)((nint)page + 12) = 0f;
        *(int*)((nint)page + 16) = 0;
        *(int*)((nint)page + 20) = 0;
        *(float*)((nint)page + 24) = 0f;
        *(float*)((nint)page + 28) = 0f;
        *(float*)((nint)page + 200) = 0f;
        *(float*)((nint)page + 204) = 0f;
        *(float*)((nint)page + 208) = 0f;
        *(float*)((nint)page + 212) = 0f;
        *(float*)((nint)page + 216) = 0f;
        *(int*)((nint)page + 244) = 0;
        *(int*)((nint)page + 248) = 0;
        *(float*)((nint)page + 252) = 0f;
        *(float*)((nint)page + 256) = 0f;
        *(float*)((nint)page + 260) = 0f;
        *(int*)((nint)page + 264) = 0;
        *(float*)((nint)page + 276) = 0f;
        *(float*)((nint)page + 280) = 0f;
        *(float*)((nint)page + 284) = 0f;
        *(float*)((nint)page + 288) = 0f;
        *(float*)((nint)page + 292) = 0f;
        *(float*)((nint)page + 308) = 0f;
        *(float*)((nint)page + 312) = 0f;
        *(int*)((nint)page + 316) = 0;
        *(int*)((nint)page + 320) = 0;
        *(int*)((nint)page + 324) = 0;
        *(int*)((nint)page + 328) = 0;
        *(int*)((nint)page + 332) = 0;
        *(float*)((nint)page + 336) = 0f;
        *(int*)((nint)page + 340) = 0;
        *(int*)((nint)page + 344) = 0;
        *(float*)((nint)page + 364) = 0f;
        *(float*)((nint)page + 564) = 0f;
        return page;
    }

    /// <summary>
    /// Zeroes the listed fields only; bytes 12 to 131, 176 to 243 and 252 to 263 keep whatever they
    /// held before.
    /// </summary>
    internal static SPageFileGraphic* InitializeGraphicPage(SPageFileGraphic* page)
    {
        *(int*)page = 0;
        *(int*)((nint)page + 4) = 0;
        *(int*)((nint)page + 8) = 0;
        *(int*)((nint)page + 132) = 0;
        *(int*)((nint)page + 136) = 0;
        *(int*)((nint)page + 140) = 0;
        *(int*)((nint)page + 144) = 0;
        *(int*)((nint)page + 148) = 0;
        *(float*)((nint)page + 152) = 0f;
        *(float*)((nint)page + 156) = 0f;
        *(int*)((nint)page + 160) = 0;
        *(int*)((nint)page + 164) = 0;
        *(int*)((nint)page + 168) = 0;
        *(int*)((nint)page + 172) = 0;
        *(float*)((nint)page + 244) = 0f;
        *(float*)((nint)page + 248) = 0f;
        *(float*)((nint)page + 264) = 0f;
        *(int*)((nint)page + 268) = 0;
        *(int*)((nint)page + 272) = 0;
        *(int*)((nint)page + 276) = 0;
        *(float*)((nint)page + 280) = 0f;
        return page;
    }

    /// <summary>
    /// String layout: a 16-byte inline buffer or heap pointer at 0, size at 16, capacity at 20.
    /// Size and capacity are zeroed first so StringTidy starts from an empty inline state, then
    /// position 0 with count uint.MaxValue asks for all of other.
    /// </summary>
    [SpecialName]
    internal static std.basic_string* CopyConstruct(std.basic_string* self, std.basic_string* other)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        StringTidy(self, false, 0u);
        StringAssign(self, other, 0u, uint.MaxValue);
        return self;
    }

    /// <summary>
    /// Zeroes size and capacity before StringTidy so the new string starts empty, with no heap
    /// pointer to release.
    /// </summary>
    internal static std.basic_string* ConstructEmpty(std.basic_string* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        StringTidy(self, false, 0u);
        return self;
    }

    /// <summary>
    /// Constructs from a NUL-terminated string whose length comes from GetCStringLength, so
    /// embedded zeros end the copy.
    /// </summary>
    internal static std.basic_string* AssignFromCString(std.basic_string* self, sbyte* text)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        StringTidy(self, false, 0u);
        StringAssign(self, text, GetCStringLength(text));
        return self;
    }

    internal static void DestroyString(std.basic_string* self)
    {
        StringTidy(self, true, 0u);
    }

    /// <summary>
    /// Stores the malloc result as a 32-bit int in the first field; size is in bytes and the result
    /// is not checked here.
    /// </summary>
    internal static msclr.interop.details.char_buffer* CharBufferConstruct(msclr.interop.details.char_buffer* self, uint size)
    {
        *(int*)self = (int)AllocateMemory(size);
        return self;
    }

    /// <summary>
    /// Frees whatever pointer is held; after CharBufferRelease it is 0, and free on a null pointer
    /// does nothing.
    /// </summary>
    internal static void CharBufferDestruct(msclr.interop.details.char_buffer* self)
    {
        FreeMemory((void*)*(int*)self);
    }

    internal static sbyte* CharBufferGet(msclr.interop.details.char_buffer* self)
    {
        return (sbyte*)*(int*)self;
    }

    /// <summary>
    /// Hands the buffer to the caller and zeroes the field, so a later CharBufferDestruct frees
    /// nothing and the caller must release it.
    /// </summary>
    internal static sbyte* CharBufferRelease(msclr.interop.details.char_buffer* self)
    {
        int buffer = *(int*)self;
        *(int*)self = 0;
        return (sbyte*)buffer;
    }

    /// <summary>
    /// The FILE pointer lives at offset 80 and is null when no file is open; then neither locking
    /// helper does anything.
    /// </summary>
    internal static void LockFileBuffer(std.basic_filebuf* self)
    {
        _iobuf* file = (_iobuf*)*(int*)((nint)self + 80);
        if (file != null)
        {
            _lock_file(file);
        }
    }

    internal static void UnlockFileBuffer(std.basic_filebuf* self)
    {
        _iobuf* file = (_iobuf*)*(int*)((nint)self + 80);
        if (file != null)
        {
            _unlock_file(file);
        }
    }

    /// <summary>
    /// Tries three ways to put a character back. First it steps the get pointer back if the
    /// previous buffered byte equals meta, or meta is -1; for -1 it returns 0. Then, with no
    /// converter at offset 64, it tries ungetc. Otherwise it stores meta in the one-byte slot at
    /// offset 68 through SetBack. It returns -1 only when all three fail.
    /// </summary>
    internal static int PutBackFail(std.basic_filebuf* self, int meta)
    {
        std.basic_streambuf* streamBuffer = (std.basic_streambuf*)self;
        if (StreamBufferNext(streamBuffer) != null && StreamBufferBack(streamBuffer) < StreamBufferNext(streamBuffer))
        {
            // With "ab" in the buffer and the get pointer just past 'b', a meta of 'b' matches, so
            // the pointer moves back one byte and 'b' is returned.
            if (meta == -1 || (byte)*(StreamBufferNext(streamBuffer) - 1) == meta)
            {
                StreamBufferDecrementGet(streamBuffer);
                return meta == -1 ? 0 : meta;
            }
        }

        _iobuf* file = (_iobuf*)*(int*)((nint)self + 80);
        if (file != null && meta != -1)
        {
            if (*(int*)((nint)self + 64) == 0 && ungetc((byte)meta, file) != -1)
            {
                return meta;
            }

            sbyte* backCharacter = (sbyte*)((nint)self + 68);
            // If the get pointer already sits on the slot, a second character cannot be held, so
            // the call falls through to -1.
            if (StreamBufferNext(streamBuffer) != backCharacter)
            {
                *backCharacter = (sbyte)meta;
                SetBack(self);
                return meta;
            }
        }
        return -1;
    }

    /// <summary>
    /// Applies setvbuf to the open FILE, choosing mode 4 only for a null buffer with zero count and
    /// 0 otherwise. On success InitFileBuffer re-points the stream-buffer pointers at the FILE's
    /// fields, since setvbuf may have replaced its buffer. It returns null when no file is open or
    /// setvbuf fails.
    /// </summary>
    internal static std.basic_streambuf* SetFileBuffer(std.basic_filebuf* self, sbyte* buffer, long count)
    {
        _iobuf* file = (_iobuf*)*(int*)((nint)self + 80);
        if (file != null)
        {
            int mode = buffer == null && count == 0L ? 4 : 0;
            if (setvbuf(file, buffer, mode, (uint)count) == 0)
            {
                InitFileBuffer(self, (_iobuf*)*(int*)((nint)self + 80), std.basic_filebuf._Initfl._Openfl);
                return (std.basic_streambuf*)self;
            }
        }
        return null;
    }

    /// <summary>
    /// Offset 64 holds the active converter, or 0 when the locale needs no conversion; PutBackFail
    /// uses ungetc only while it is 0. Storing a converter also resets the buffer pointers with
    /// StreamBufferInit.
    /// </summary>
    internal static void ImbueLocale(std.basic_filebuf* self, std.locale* locale)
    {
        std.codecvt* codecvt = GetCodecvt(locale);
        if (CodecvtAlwaysNoconv((std.codecvt_base*)codecvt))
        {
            *(int*)((nint)self + 64) = 0;
        }
        else
        {
            *(int*)((nint)self + 64) = (int)codecvt;
            StreamBufferInit((std.basic_streambuf*)self);
        }
    }

    internal static std.basic_string* ConstructFilled(std.basic_string* self, uint count, sbyte character)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        StringTidy(self, false, 0u);
        StringAssign(self, count, character);
        return self;
    }

    /// <summary>
    /// Assigns without first zeroing size and capacity, so self must already be a constructed
    /// string; AssignFromCString is the constructing form.
    /// </summary>
    internal static std.basic_string* AssignCString(std.basic_string* self, sbyte* text)
    {
        return StringAssign(self, text, GetCStringLength(text));
    }

    /// <summary>
    /// A capacity of 16 or more means the characters live on the heap through the pointer at offset
    /// 0; below that they are inline at self. Capacity 15 gives inline data, capacity 31 gives the
    /// heap pointer.
    /// </summary>
    internal static std._String_iterator* GetBeginIterator(std.basic_string* self, std._String_iterator* result)
    {
        sbyte* data = 16u <= (uint)*(int*)((nint)self + 20) ? (sbyte*)*(int*)self : (sbyte*)self;
        *(int*)result = (int)data;
        return result;
    }

    /// <summary>
    /// Returns the character count stored at offset 16, which excludes the terminating zero.
    /// </summary>
    internal static uint GetSize(std.basic_string* self)
    {
        return (uint)*(int*)((nint)self + 16);
    }

    /// <summary>
    /// The allocators keep no state, so constructing, copying, assigning and selecting them just
    /// return the pointer given.
    /// </summary>
    internal static std.allocator* AllocatorConstruct(std.allocator* self)
    {
        return self;
    }

    /// <summary>
    /// Zeroes only size and capacity, which marks the string value as empty and inline.
    /// </summary>
    internal static std.string_value* StringValueConstruct(std.string_value* self, std.allocator* allocator)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        return self;
    }

    internal static std.char_allocator* GetCharAllocator(std.string_value* self, std.char_allocator* result)
    {
        return result;
    }

    internal static std.char_allocator* SelectCharAllocator(std.char_allocator* self, std.char_allocator* result)
    {
        return result;
    }

    /// <summary>
    /// Offset 76 records whether the buffer came from an opened file, set only for _Openfl. Byte 69
    /// is cleared, and SetBack uses that address as the end of the one-byte put-back area. With a
    /// file, the get and put areas share the FILE's pointer at offset 0, base at 8 and count at 4.
    /// Last it stores the FILE at 80, the initial conversion state at 72, and clears the converter
    /// at 64.
    /// </summary>
    internal static void InitFileBuffer(std.basic_filebuf* self, _iobuf* file, std.basic_filebuf._Initfl which)
    {
        *(sbyte*)((nint)self + 76) = (sbyte)(which == std.basic_filebuf._Initfl._Openfl ? 1 : 0);
        *(sbyte*)((nint)self + 69) = 0;
        StreamBufferInit((std.basic_streambuf*)self);
        if (file != null)
        {
            sbyte** buffer = (sbyte**)((nint)file + 8);
            int* count = (int*)((nint)file + 4);
            StreamBufferInit((std.basic_streambuf*)self, buffer, (sbyte**)file, count, buffer, (sbyte**)file, count);
        }
        *(int*)((nint)self + 80) = (int)file;
        *(int*)((nint)self + 72) = initialConversionState;
        *(int*)((nint)self + 64) = 0;
    }

    /// <summary>
    /// Same choice as ImbueLocale, made from a converter the caller already has rather than one
    /// looked up from a locale.
    /// </summary>
    internal static void InitCodecvt(std.basic_filebuf* self, std.codecvt* codecvt)
    {
        if (CodecvtAlwaysNoconv((std.codecvt_base*)codecvt))
        {
            *(int*)((nint)self + 64) = 0;
        }
        else
        {
            *(int*)((nint)self + 64) = (int)codecvt;
            StreamBufferInit((std.basic_streambuf*)self);
        }
    }

    /// <summary>
    /// Only acts while the get area is the one-byte slot at offset 68. It restores the area from
    /// the begin and end saved at offsets 56 and 60, with the get pointer placed at the saved
    /// begin.
    /// </summary>
    internal static void ResetBack(std.basic_filebuf* self)
    {
        if ((nint)StreamBufferBack((std.basic_streambuf*)self) == (nint)self + 68)
        {
            sbyte* savedBack = (sbyte*)*(int*)((nint)self + 56);
            StreamBufferSetGet((std.basic_streambuf*)self, savedBack, savedBack, (sbyte*)*(int*)((nint)self + 60));
        }
    }

    /// <summary>
    /// Saves the current get-area begin and end only when not already on the slot, so a second
    /// put-back cannot overwrite them with the slot's own addresses. It then makes the get area the
    /// single byte from offset 68 to 69.
    /// </summary>
    internal static void SetBack(std.basic_filebuf* self)
    {
        sbyte* backCharacter = (sbyte*)((nint)self + 68);
        if (StreamBufferBack((std.basic_streambuf*)self) != backCharacter)
        {
            *(int*)((nint)self + 56) = (int)StreamBufferBack((std.basic_streambuf*)self);
            *(int*)((nint)self + 60) = (int)StreamBufferGetEnd((std.basic_streambuf*)self);
        }
        StreamBufferSetGet((std.basic_streambuf*)self, backCharacter, backCharacter, (sbyte*)((nint)self + 69));
    }

    /// <summary>
    /// Position layout: a 64-bit offset at 0, a 64-bit file position at 8 and an int conversion
    /// state at 16; this form sets only the offset.
    /// </summary>
    internal static std.fpos* StreamPositionConstruct(std.fpos* self, long offset)
    {
        *(long*)self = offset;
        *(long*)((nint)self + 8) = 0L;
        *(int*)((nint)self + 16) = 0;
        return self;
    }

    /// <summary>
    /// This form sets the file position and conversion state and zeroes the offset.
    /// </summary>
    internal static std.fpos* StreamPositionConstruct(std.fpos* self, int state, long filePosition)
    {
        *(long*)self = 0L;
        *(long*)((nint)self + 8) = filePosition;
        *(int*)((nint)self + 16) = state;
        return self;
    }

    internal static int GetPositionState(std.fpos* self)
    {
        return *(int*)((nint)self + 16);
    }

    internal static long GetSeekPosition(std.fpos* self)
    {
        return *(long*)((nint)self + 8);
    }

    /// <summary>
    /// The full position is file position plus offset; a file position of 100 with an offset of 5
    /// gives 105.
    /// </summary>
    internal static long GetPositionOffset(std.fpos* self)
    {
        return *(long*)((nint)self + 8) + *(long*)self;
    }

    internal static sbyte* GetIteratorPointer(std._String_iterator* self)
    {
        return (sbyte*)*(int*)self;
    }

    /// <summary>
    /// Checks the half-open range from the data start to data start plus size. With size 3, data
    /// plus 2 is inside and data plus 3 is not; a null pointer is never inside.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInside(std.basic_string* self, sbyte* pointer)
    {
        if (pointer != null)
        {
            uint capacity = (uint)*(int*)((nint)self + 20);
            sbyte* data = 16u <= capacity ? (sbyte*)*(int*)self : (sbyte*)self;
            if (pointer >= data && data + *(int*)((nint)self + 16) > pointer)
            {
                return true;
            }
        }
        return false;
    }

    internal static std.char_allocator* CharAllocatorConstruct(std.char_allocator* self)
    {
        return self;
    }

    internal static std.char_allocator* CharAllocatorConstruct(std.char_allocator* self, std.allocator* other)
    {
        return self;
    }

    internal static void CharAllocatorDeallocate(std.char_allocator* self, sbyte* pointer, uint count)
    {
        delete(pointer);
    }

    internal static std.allocator* AllocatorCopy(std.allocator* self, std.allocator* other)
    {
        return self;
    }

    internal static std.string_storage* StringStorageConstruct(std.string_storage* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 0;
        return self;
    }

    internal static sbyte* GetConstIteratorPointer(std._String_const_iterator* self)
    {
        return (sbyte*)*(int*)self;
    }

    /// <summary>
    /// Stores only the pointer; the container argument is ignored because these iterators track no
    /// container.
    /// </summary>
    internal static std._String_iterator* IteratorConstruct(std._String_iterator* self, sbyte* pointer, std._Container_base0* container)
    {
        *(int*)self = (int)pointer;
        return self;
    }

    /// <summary>
    /// A fixed limit of uint.MaxValue minus 1, which leaves one value free for the terminating
    /// character.
    /// </summary>
    internal static uint GetMaxSize(std.basic_string* self)
    {
        return 4294967294u;
    }

    internal static std.allocator* SelectAllocator(std.allocator* self, std.allocator* result)
    {
        return result;
    }

    [SpecialName]
    internal static std.allocator* AllocatorAssign(std.allocator* self, std.allocator* other)
    {
        return self;
    }

    internal static void AllocatorDeallocate(std.allocator* self, sbyte* pointer, uint count)
    {
        delete(pointer);
    }

    [SpecialName]
    internal static std.da* AssignTag(std.da* self, std.da* other)
    {
        return self;
    }

    internal static std._String_const_iterator* ConstIteratorConstruct(std._String_const_iterator* self, sbyte* pointer, std._Container_base0* container)
    {
        *(int*)self = (int)pointer;
        return self;
    }

    /// <summary>
    /// A zero count returns null without allocating. Any other count goes to malloc, because the
    /// uint.MaxValue comparison holds for every uint. A null malloc result calls ThrowBadAlloc, and
    /// the null return is reached only if that call comes back.
    /// </summary>
    internal static sbyte* CharAllocatorAllocate(std.char_allocator* self, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (uint.MaxValue >= count)
            {
                memory = @new(count);
            }
            if (memory == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    internal static uint CharAllocatorMaxSize(std.char_allocator* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Same contract as CharAllocatorAllocate: zero gives null, otherwise count bytes from malloc
    /// or a bad-alloc throw.
    /// </summary>
    internal static sbyte* AllocatorAllocate(std.allocator* self, uint count)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (uint.MaxValue >= count)
            {
                memory = @new(count);
            }
            if (memory == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    internal static uint AllocatorMaxSizeStatic(std.allocator* allocator)
    {
        return uint.MaxValue;
    }

    internal static uint AllocatorMaxSize(std.allocator* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Copies the 32-bit pointer value into the destination when it is non-null. If the copy
    /// throws, the finally block calls placement delete, which frees nothing.
    /// </summary>
    internal static void CharAllocatorConstructPointer(std.char_allocator* self, sbyte** pointer, sbyte** value)
    {
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(pointer, pointer);
            }
        }
    }

    /// <summary>
    /// Pointers need no destruction, so this does nothing; DestroyPointerStatic and
    /// AllocatorDestroyPointer match it.
    /// </summary>
    internal static void CharAllocatorDestroyPointer(std.char_allocator* self, sbyte** pointer)
    {
    }

    internal static sbyte* ForwardCharPointer(sbyte* value)
    {
        return value;
    }

    /// <summary>
    /// Same allocation rules as AllocatorAllocate; the hint argument is ignored.
    /// </summary>
    internal static sbyte* AllocateCharacters(uint count, sbyte* hint)
    {
        void* memory = null;
        if (count != 0u)
        {
            if (uint.MaxValue >= count)
            {
                memory = @new(count);
            }
            if (memory == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }
        return (sbyte*)memory;
    }

    internal static sbyte** ForwardPointer(sbyte** value)
    {
        return value;
    }

    internal static void ConstructPointerStatic(std.allocator* allocator, sbyte** pointer, sbyte** value)
    {
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(pointer, pointer);
            }
        }
    }

    internal static void DestroyPointerStatic(std.allocator* allocator, sbyte** pointer)
    {
    }

    internal static void AllocatorConstructPointer(std.allocator* self, sbyte** pointer, sbyte** value)
    {
        bool constructed = false;
        try
        {
            if (pointer != null)
            {
                *(int*)pointer = *(int*)value;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(pointer, pointer);
            }
        }
    }

    internal static void AllocatorDestroyPointer(std.allocator* self, sbyte** pointer)
    {
    }

    /// <summary>
    /// Steps backward through a cycle of three: 2 gives 1, 1 gives 0, and 0 wraps to 2.
    /// </summary>
    internal static int NextRecordedSector(int lastRecordedSector)
    {
        if (lastRecordedSector != 0)
        {
            return lastRecordedSector - 1;
        }
        return 2;
    }

    /// <summary>
    /// Returns time1 minus time2 in seconds as a double.
    /// </summary>
    internal static double DiffTime(long time1, long time2)
    {
        return _difftime64(time1, time2);
    }

    internal static long GetTime(long* time)
    {
        return _time64(time);
    }

    /// <summary>
    /// Each stage runs only while its handle is still null, so a retry after a partial failure
    /// resumes where it stopped. Success needs the mapping, the view and the event all open. It
    /// also sets the last tick count to the int.MaxValue sentinel, meaning no update has been seen
    /// yet.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool irsdk_startup()
    {
        if (irsdkMemMapFile == null)
        {
            // The explicit trailing zero gives the ANSI API its terminator, and fixed pins the
            // byte array for the duration of the call.
            fixed (byte* name = System.Text.Encoding.ASCII.GetBytes("Local\\IRSDKMemMapFileName\0"))
            {
                irsdkMemMapFile = OpenFileMappingA(4u, 0, (sbyte*)name);
            }
        }
        if (irsdkMemMapFile != null && irsdkSharedMemory == null)
        {
            // Maps the whole block read-only; the header starts at the view's first byte, so
            // irsdkHeader and irsdkSharedMemory share one address.
            irsdkSharedMemory = (sbyte*)MapViewOfFile(irsdkMemMapFile, 4u, 0u, 0u, 0u);
            irsdkHeader = irsdkSharedMemory;
        }
        if (irsdkSharedMemory != null && irsdkDataValidEvent == null)
        {
            fixed (byte* name = System.Text.Encoding.ASCII.GetBytes("Local\\IRSDKDataValidEvent\0"))
            {
                // Access 1048576 is SYNCHRONIZE, the only right WaitForSingleObject needs on the
                // event.
                irsdkDataValidEvent = OpenEventA(1048576u, 0, (sbyte*)name);
            }
        }

        irsdkInitialized = irsdkMemMapFile != null && irsdkSharedMemory != null && irsdkDataValidEvent != null;
        if (irsdkInitialized)
        {
            irsdkLastTickCount = int.MaxValue;
        }
        return irsdkInitialized;
    }

    /// <summary>
    /// Releases the event, then the view, then the mapping. It clears every static and the tick
    /// sentinel so a later irsdk_startup starts fresh; calling it when nothing is open just resets
    /// the fields.
    /// </summary>
    internal static void irsdk_shutdown()
    {
        if (irsdkDataValidEvent != null)
        {
            CloseHandle(irsdkDataValidEvent);
        }
        if (irsdkSharedMemory != null)
        {
            UnmapViewOfFile(irsdkSharedMemory);
        }
        if (irsdkMemMapFile != null)
        {
            CloseHandle(irsdkMemMapFile);
        }
        irsdkDataValidEvent = null;
        irsdkSharedMemory = null;
        irsdkHeader = null;
        irsdkMemMapFile = null;
        irsdkInitialized = false;
        irsdkLastTickCount = int.MaxValue;
    }

    /// <summary>
    /// Returns true and copies a buffer only when a newer tick than the last accepted one is
    /// present. Bit 0 of the int at header offset 4 must be set; otherwise the sentinel is reset.
    /// Buffer count is at offset 32, data length at 36, and 16-byte buffer entries start at 48 with
    /// the tick at +0 and the data offset at +4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool irsdk_getNewData(sbyte* data)
    {
        if (!irsdkInitialized)
        {
            return false;
        }
        if ((*(int*)((nint)irsdkHeader + 4) & 1) == 0)
        {
            irsdkLastTickCount = int.MaxValue;
            return false;
        }

        int latest = 0;
        for (int index = 1; index < *(int*)((nint)irsdkHeader + 32); index++)
        {
            // Keeps the entry with the highest tick; on a tie the earlier entry stays. With ticks
            // 10, 12 and 11 the loop picks entry 1, tick 12.
            if (*(int*)((nint)irsdkHeader + index * 16 + 48) > *(int*)((nint)irsdkHeader + latest * 16 + 48))
            {
                latest = index;
            }
        }

        int tickCount = *(int*)((nint)irsdkHeader + latest * 16 + 48);
        // The sentinel accepts the first reading whatever its tick. Later a tick must be strictly
        // greater, so an equal tick returns false and copies nothing.
        if (irsdkLastTickCount == int.MaxValue || tickCount > irsdkLastTickCount)
        {
            if (data != null)
            {
                // A null data pointer skips the copy but still advances the tick and timestamp,
                // which lets a caller mark data as seen without copying it.
                memmove(data, (sbyte*)(*(int*)((nint)irsdkHeader + latest * 16 + 52) + (nint)irsdkSharedMemory), (uint)*(int*)((nint)irsdkHeader + 36));
            }
            irsdkLastTickCount = tickCount;
            irsdkLastValidTime = _time64(null);
            return true;
        }
        // A smaller tick means the producer's counter went backwards; the sentinel is restored so
        // the next call accepts whatever is present.
        if (tickCount < irsdkLastTickCount)
        {
            irsdkLastTickCount = int.MaxValue;
        }
        return false;
    }

    /// <summary>
    /// If the memory cannot be opened it sleeps for the timeout, skipped when the timeout is 0 or
    /// negative, and returns false. Otherwise it takes new data at once if present, or waits up to
    /// timeOut milliseconds on the event. A second irsdk_getNewData then decides the result,
    /// whether the wait was signalled or timed out; a negative timeOut becomes an infinite wait.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool irsdk_waitForDataReady(int timeOut, sbyte* data)
    {
        if (!irsdkInitialized && !irsdk_startup())
        {
            if (timeOut > 0)
            {
                Sleep((uint)timeOut);
            }
            return false;
        }

        if (irsdk_getNewData(data))
        {
            return true;
        }

        WaitForSingleObject(irsdkDataValidEvent, (uint)timeOut);
        return irsdk_getNewData(data);
    }

    /// <summary>
    /// Connected means status bit 0 is set and fewer than 30 whole seconds have passed since
    /// irsdk_getNewData last accepted an update. The elapsed time is truncated to int before the
    /// comparison.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool irsdk_isConnected()
    {
        if (irsdkInitialized)
        {
            int elapsed = (int)_difftime64(_time64(null), irsdkLastValidTime);
            return (*(int*)((nint)irsdkHeader + 4) & 1) > 0 && elapsed < 30d;
        }
        return false;
    }

    /// <summary>
    /// The address is the view base plus the data offset stored at header offset 52 plus index
    /// times 16; index 2 reads its offset at header offset 84.
    /// </summary>
    internal static sbyte* irsdk_getData(int index)
    {
        if (irsdkInitialized)
        {
            return (sbyte*)(*(int*)((nint)irsdkHeader + index * 16 + 52) + (nint)irsdkSharedMemory);
        }
        return null;
    }

    /// <summary>
    /// The session information starts at the view base plus the offset stored at header offset 20.
    /// </summary>
    internal static sbyte* irsdk_getSessionInfoStr()
    {
        if (irsdkInitialized)
        {
            return (sbyte*)(*(int*)((nint)irsdkHeader + 20) + (nint)irsdkSharedMemory);
        }
        return null;
    }

    /// <summary>
    /// The variable-header table starts at the view base plus the offset stored at header offset
    /// 28.
    /// </summary>
    internal static irsdk_varHeader* irsdk_getVarHeaderPtr()
    {
        if (irsdkInitialized)
        {
            return (irsdk_varHeader*)(*(int*)((nint)irsdkHeader + 28) + (nint)irsdkSharedMemory);
        }
        return null;
    }

    /// <summary>
    /// Entries are 144 bytes each and their count sits at header offset 24; index 3 lies 432 bytes
    /// into the table. Out-of-range indexes and an uninitialized client give null.
    /// </summary>
    internal static irsdk_varHeader* irsdk_getVarHeaderEntry(int index)
    {
        if (irsdkInitialized && index >= 0 && index < *(int*)((nint)irsdkHeader + 24))
        {
            return (irsdk_varHeader*)(*(int*)((nint)irsdkHeader + 28) + index * 144 + (nint)irsdkSharedMemory);
        }
        return null;
    }

    /// <summary>
    /// Scans the entries in order and returns the first whose 32-byte name field at entry offset 16
    /// matches; strncmp stops at the NUL, so shorter names must match exactly. A null name or no
    /// match gives -1.
    /// </summary>
    internal static int irsdk_varNameToIndex(sbyte* name)
    {
        if (name != null)
        {
            for (int index = 0; index < *(int*)((nint)irsdkHeader + 24); index++)
            {
                irsdk_varHeader* header = irsdk_getVarHeaderEntry(index);
                if (header != null && strncmp(name, (sbyte*)((nint)header + 16), 32u) == 0)
                {
                    return index;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Same scan as irsdk_varNameToIndex, but returns the int at entry offset 4 of the matching
    /// header; -1 means not found.
    /// </summary>
    internal static int irsdk_varNameToOffset(sbyte* name)
    {
        if (name != null)
        {
            for (int index = 0; index < *(int*)((nint)irsdkHeader + 24); index++)
            {
                irsdk_varHeader* header = irsdk_getVarHeaderEntry(index);
                if (header != null && strncmp(name, (sbyte*)((nint)header + 16), 32u) == 0)
                {
                    return *(int*)((nint)header + 4);
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Registers the message name once and caches the id, with 0 meaning not yet registered. It
    /// posts to 0xFFFF, HWND_BROADCAST. wParam carries msg in its low 16 bits and var1 in its high
    /// 16, so msg 3 with var1 5 gives 0x00050003; var2 goes out as lParam.
    /// </summary>
    internal static void irsdk_broadcastMsg(irsdk_BroadcastMsg msg, int var1, int var2)
    {
        if (broadcastMessageId == 0u)
        {
            fixed (byte* name = System.Text.Encoding.ASCII.GetBytes("IRSDK_BROADCASTMSG\0"))
            {
                broadcastMessageId = RegisterWindowMessageA((sbyte*)name);
            }
        }
        SendNotifyMessageA((HWND__*)0xFFFF, broadcastMessageId, (uint)((ushort)msg | (ushort)var1 << 16), var2);
    }

    /// <summary>
    /// Packs var2 into the low 16 bits and var3 into the high 16 bits of one lParam; var2 1 with
    /// var3 2 gives 0x00020001.
    /// </summary>
    internal static void irsdk_broadcastMsg(irsdk_BroadcastMsg msg, int var1, int var2, int var3)
    {
        irsdk_broadcastMsg(msg, var1, (ushort)var3 << 16 | (ushort)var2);
    }

    /// <summary>
    /// Counts the digits of num: 1 up to 9, 2 up to 99, 3 above that. A nonzero zero returns
    /// (digits plus zero) times 1000 plus num, so num 7 with zero 2 gives 3007; a zero of 0 returns
    /// num unchanged.
    /// </summary>
    internal static int irsdk_padCarNum(int num, int zero)
    {
        int digits;
        if (num > 99)
        {
            digits = 3;
        }
        else if (num > 9)
        {
            digits = 2;
        }
        else
        {
            digits = 1;
        }

        int result = num;
        if (zero != 0)
        {
            result = (digits + zero) * 1000 + num;
        }
        return result;
    }

    internal static float fabsf(float value)
    {
        return Math.Abs(value);
    }

    internal static float abs(float value)
    {
        return Math.Abs(value);
    }

    /// <summary>
    /// Returns true when __native_dllmain_reason differs from uint.MaxValue, that is, when some
    /// reason has been recorded.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainReasonUnset()
    {
        return __native_dllmain_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessAttach()
    {
        return __native_dllmain_reason == 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessDetach()
    {
        return __native_dllmain_reason == 0u;
    }

    /// <summary>
    /// Managed code may run when no reason is recorded; once one is, it is refused during process
    /// attach, reason 1, and process detach, reason 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        if (!IsDllMainReasonUnset())
        {
            return true;
        }
        return !IsProcessAttach() && !IsProcessDetach();
    }

    /// <summary>
    /// Carries both the exception that failed the load and the one raised while cleaning up, so
    /// neither is lost.
    /// </summary>
    internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to the module uninitializer's list; RegisterUnloadEvents uses it to attach
    /// OnProcessExit.
    /// </summary>
    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Reads the native GUID fields in place: a 32-bit value at 0, 16-bit values at 4 and 6, and
    /// eight single bytes from 8 to 15.
    /// </summary>
    [SecuritySafeCritical]
    internal static Guid ToSystemGuid(_GUID* guid)
    {
        return new Guid(
            *(uint*)guid,
            *(ushort*)((nint)guid + 4),
            *(ushort*)((nint)guid + 6),
            *(byte*)((nint)guid + 8),
            *(byte*)((nint)guid + 9),
            *(byte*)((nint)guid + 10),
            *(byte*)((nint)guid + 11),
            *(byte*)((nint)guid + 12),
            *(byte*)((nint)guid + 13),
            *(byte*)((nint)guid + 14),
            *(byte*)((nint)guid + 15));
    }

    [SecuritySafeCritical]
    internal static int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// Initialization is needed when per-process initializers exist and have not run, or when
    /// native initializers exist, have not run, and the native startup state is still
    /// uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitialize()
    {
        return HasPerProcessInitializers() && !perProcessInitialized || HasNativeInitializers() && !nativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupComplete()
    {
        return startupComplete;
    }

    /// <summary>
    /// These helpers each return one progress or guard field to its starting value and do nothing
    /// else.
    /// </summary>
    internal static void ClearExitCallbackArmed()
    {
        exitCallbackArmed = 0;
    }

    internal static void ClearExitGuard()
    {
        exitGuard = 0;
    }

    internal static void ClearUnloadPending()
    {
        unloadPending = false;
    }

    internal static void ResetLoadState()
    {
        loadState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetRegisterState()
    {
        registerState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetDomainState()
    {
        domainState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    internal static void ResetInitState()
    {
        initState = CrtImplementationDetails.Progress.State.Uninitialized;
    }

    /// <summary>
    /// The failure message is stored in the handle before the work starts. If
    /// InitializeDefaultAppDomain throws, InitializeLanguageSupport reads this message back and
    /// reports it.
    /// </summary>
    [SecurityCritical]
    internal static void InitializeAppDomainSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        SetGCHandleTarget((gcroot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomain();
    }

    /// <summary>
    /// Sets its own failure message first for the same reason, then registers OnProcessExit.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* self)
    {
        SetGCHandleTarget((gcroot*)self, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnProcessExit));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs the module exit callbacks and clears per-process initialization. _cexit runs and the
    /// native startup state is reset only when this module started the native runtime; native
    /// initialization is marked undone either way.
    /// </summary>
    [SecurityCritical]
    internal static int ShutdownNativeRuntime(void* cookie)
    {
        _exit_callback();
        perProcessInitialized = false;
        if (nativeStartedByModule)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            nativeStartedByModule = false;
        }
        nativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// Interlocked.Exchange lets only the first armed caller through. The module count is
    /// decremented before the exit callback, and the module is uninitialized only when that
    /// decrement reached 0.
    /// </summary>
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnProcessExit(object source, EventArgs arguments)
    {
        if (exitCallbackArmed != 0 && Interlocked.Exchange(ref exitGuard, 1) == 0)
        {
            bool lastReference = Interlocked.Decrement(ref loadedModuleCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                UninitializeModule();
            }
        }
    }

    /// <summary>
    /// Undoes the count taken in InitializeLanguageSupport. Any exception during cleanup is
    /// rethrown together with innerException as a nested load exception.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void ReleaseLanguageSupport(CrtImplementationDetails.LanguageSupport* self, Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref loadedModuleCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                UninitializeModule();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Allocates the GC handle behind the message slot; it must exist before
    /// InitializeLanguageSupport or any SetGCHandleTarget call.
    /// </summary>
    [SecurityCritical]
    internal static CrtImplementationDetails.LanguageSupport* CreateLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
    {
        AllocGCHandle((gcroot*)self);
        return self;
    }

    [SecurityCritical]
    internal static void FreeLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
    {
        FreeGCHandle((gcroot*)self);
    }

    /// <summary>
    /// The increment sits in the finally of an empty try inside a constrained region, so it and the
    /// flag are set together without being cut off. On failure the count is released only if taken.
    /// The thrown ModuleLoadException carries the message last stored by whichever stage failed.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* self)
    {
        bool referenced = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetGCHandleTarget((gcroot*)self, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref loadedModuleCount);
                referenced = true;
            }
            InitializeModule(self);
        }
        catch (Exception exception)
        {
            if (referenced)
            {
                ReleaseLanguageSupport(self, exception);
            }
            ThrowModuleLoadException(GetGCHandleTarget((gcroot*)self), exception);
        }
        catch
        {
            if (referenced)
            {
                ReleaseLanguageSupport(self, null);
            }
            ThrowModuleLoadException(GetGCHandleTarget((gcroot*)self), null);
        }
    }

    /// <summary>
    /// Allocates a handle with no target and keeps its value as a 32-bit int in the first field.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static gcroot* AllocGCHandle(gcroot* self)
    {
        *(int*)self = (int)(IntPtr)GCHandle.Alloc(null);
        return self;
    }

    /// <summary>
    /// Frees the handle and zeroes the field; it must not be called twice for the same handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeGCHandle(gcroot* self)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)self);
        handle.Free();
        *(int*)self = 0;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static gcroot* SetGCHandleTarget(gcroot* self, string target)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)self);
        handle.Target = target;
        return self;
    }

    /// <summary>
    /// Returns the stored message, which SetGCHandleTarget last replaced.
    /// </summary>
    [SecuritySafeCritical]
    internal static string GetGCHandleTarget(gcroot* self)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)self);
        return (string)handle.Target;
    }

    /// <summary>
    /// A node holds the next pointer at offset 0 and the facet at offset 4.
    /// </summary>
    internal static std._Fac_node* FacNodeConstruct(std._Fac_node* self, std._Fac_node* next, std._Facet_base* facet)
    {
        *(int*)self = (int)next;
        *(int*)((nint)self + 4) = (int)facet;
        return self;
    }

    /// <summary>
    /// Pops nodes from the head one by one, destroying and freeing each, until the list is empty.
    /// </summary>
    internal static void TidyFacets(std._Fac_tidy_reg_t* self)
    {
        while (registeredFacets != null)
        {
            std._Fac_node* node = registeredFacets;
            registeredFacets = (std._Fac_node*)*(int*)registeredFacets;
            FacNodeDestruct(node);
            delete(node);
        }
    }

    /// <summary>
    /// The facet destructor always runs; bit 0 of flags decides whether the node's memory is also
    /// freed.
    /// </summary>
    internal static void* FacNodeDeletingDestruct(std._Fac_node* self, uint flags)
    {
        FacNodeDestruct(self);
        if ((flags & 1u) != 0u)
        {
            delete(self);
        }
        return self;
    }

    internal static void RegisterExitCallbacks()
    {
        _atexit_m(&ModuleExitCallback);
    }

    /// <summary>
    /// Pushes a new 8-byte node onto the head of registeredFacets, so the newest facet is found
    /// first and TidyFacets releases it first.
    /// </summary>
    internal static void RegisterFacet(std._Facet_base* facet)
    {
        std._Fac_node* node = (std._Fac_node*)@new(8u);
        bool constructed = false;
        std._Fac_node* result;
        try
        {
            if (node != null)
            {
                *(int*)node = (int)registeredFacets;
                *(int*)((nint)node + 4) = (int)facet;
                result = node;
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(node);
            }
        }
        registeredFacets = result;
    }

    /// <summary>
    /// Rebuilds the GCHandle from the raw token and returns it boxed; returns null when no token is
    /// stored.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ValueType GetGCHandleValue()
    {
        if (gcHandleToken != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(gcHandleToken));
        }
        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void SetGCHandleValue(object value)
    {
        gcHandleToken = null;
        SetLockObject(value);
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLockObject()
    {
        return GetLockObject() != null;
    }

    /// <summary>
    /// The first entry creates the lock object and restarts the count at 0, then every entry adds
    /// 1.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterRefCount()
    {
        if (!HasLockObject())
        {
            SetGCHandleValue(new object());
            referenceCount = 0;
        }
        referenceCount = referenceCount + 1;
    }

    /// <summary>
    /// Each exit subtracts 1, and the lock object is freed when the count reaches 0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitRefCount()
    {
        referenceCount = referenceCount - 1;
        if (referenceCount == 0)
        {
            FreeLockObject();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(GetLockObject());
    }

    /// <summary>
    /// Returns false without locking when no lock object exists; _atexit_helper then registers
    /// nothing and returns -1.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool entered = false;
        if (HasLockObject())
        {
            EnterLock();
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool exited = false;
        if (HasLockObject())
        {
            ExitLock();
            exited = true;
        }
        return exited;
    }

    /// <summary>
    /// Takes a reference and reports whether a lock object now exists; callers must balance it with
    /// EndStartupGuard.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BeginStartupGuard()
    {
        EnterRefCount();
        return HasLockObject();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EndStartupGuard()
    {
        ExitRefCount();
    }

    /// <summary>
    /// Appends func to an exit list whose begin and end pointers are stored encoded, and whose
    /// capacity is counted in 4-byte entries. It returns 0 on success. It returns -1 for a null
    /// func, a missing lock object, or when memory cannot be grown.
    /// </summary>
    [SecurityCritical]
    internal static int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }

        if (TryEnterLock())
        {
            try
            {
                try
                {
                    delegate*<void>* begin = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
                    delegate*<void>* end = (delegate*<void>*)DecodePointer(*__ponexitend_e);
                    int usedBytes = (int)((nint)end - (nint)begin);
                    // Grows when the used entry count reaches capacity. With a capacity of 32 and
                    // 128 used bytes, 31 is below 32, so the list grows before the new entry is
                    // written.
                    if (*__pexit_list_size - 1 < (uint)usedBytes >> 2)
                    {
                        try
                        {
                            // Grows by the current byte size but by at most 2048 bytes: 32 entries
                            // become 64, while 1024 entries grow by 512.
                            uint currentBytes = *__pexit_list_size * 4;
                            uint growBytes = currentBytes < 2048u ? currentBytes : 2048u;
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growBytes)));
                            end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
                            begin = (delegate*<void>*)grown.ToPointer();
                            uint currentSize = *__pexit_list_size;
                            *__pexit_list_size = currentSize + (512u < currentSize ? 512u : currentSize);
                        }
                        catch (OutOfMemoryException)
                        {
                            // If the larger block cannot be had, it retries with only 16 more
                            // bytes, four entries, and rebuilds end from its distance to the old
                            // begin.
                            IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                            end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                            begin = (delegate*<void>*)grown.ToPointer();
                            *__pexit_list_size = *__pexit_list_size + 4;
                        }
                    }

                    *end = func;
                    end++;
                    // registered becomes non-null only after the entry is written and both
                    // pointers are encoded back, so any failure before this point leads to -1.
                    registered = func;
                    *__ponexitbegin_e = (delegate*<void>*)EncodePointer(begin);
                    *__ponexitend_e = (delegate*<void>*)EncodePointer(end);
                }
                catch (OutOfMemoryException)
                {
                }
            }
            finally
            {
                TryExitLock();
            }

            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Allocates 128 bytes, room for 32 entries, and sets begin equal to end for an empty list. It
    /// returns 1 only when the startup guard yields a lock object, otherwise 0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_m()
    {
        int result = 0;
        if (BeginStartupGuard())
        {
            IntPtr list = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(list.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the app-domain list, but it returns 1 whether or not the lock object exists.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
        if (BeginStartupGuard())
        {
            IntPtr list = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(list.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the value as a metadata token, resolves it to a method in this module, and returns
    /// that method's native entry pointer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
