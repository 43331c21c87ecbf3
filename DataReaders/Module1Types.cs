/*
 * Adds static state to Module1: fields for an irsdk header, shared memory, a data-valid event, a
 * memory-mapped file, tick and time bookkeeping, and module startup flags. It also declares
 * methods whose bodies are implemented in unmanaged code. Most of the structs below declare no
 * fields, only a byte Size, so pointers to them can be typed and the right amount of memory
 * reserved without reading inside. irsdk_varHeader is the one struct with explicit field offsets.
 * The CrtImplementationDetails types add module-load exceptions and a helper that hooks handlers
 * onto process exit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static value-type field at one address for its lifetime, so
    /// unmanaged code can hold a pointer to it; every field in this block carries the attribute.
    /// </summary>
    [FixedAddressValueType]
    internal static void* irsdkHeader;
    [FixedAddressValueType]
    internal static bool irsdkInitialized;
    [FixedAddressValueType]
    internal static sbyte* irsdkSharedMemory;
    [FixedAddressValueType]
    internal static void* irsdkDataValidEvent;
    [FixedAddressValueType]
    internal static void* irsdkMemMapFile;
    [FixedAddressValueType]
    internal static int irsdkLastTickCount;
    [FixedAddressValueType]
    internal static long irsdkLastValidTime;
    [FixedAddressValueType]
    internal static uint broadcastMessageId;
    /// <summary>
    /// Typed as a pointer to _Fac_node, the same type FacNodeDestruct takes.
    /// </summary>
    [FixedAddressValueType]
    internal static std._Fac_node* registeredFacets;
    [FixedAddressValueType]
    internal static int loadedModuleCount;
    /// <summary>
    /// Together with the begin and end pointers below, this describes a table of parameterless
    /// function pointers; _atexit_m takes an entry of that same type.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_m;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_m;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_m;
    [FixedAddressValueType]
    internal static bool nativeStartedByModule;
    [FixedAddressValueType]
    internal static bool perProcessInitialized;
    [FixedAddressValueType]
    internal static bool startupComplete;
    [FixedAddressValueType]
    internal static bool nativeInitialized;
    [FixedAddressValueType]
    internal static int initialConversionState;
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason;
    /// <summary>
    /// The enum's only named member, __uninitialized, is zero, which is also the value a static
    /// field starts with.
    /// </summary>
    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;

    /// <summary>
    /// Unmanaged with PreserveSig means the body lives in native code and the signature is used
    /// exactly as declared. The bool is marshalled as U1, a single byte, rather than the four-byte
    /// default.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void StringTidy(std.basic_string* self, [MarshalAs(UnmanagedType.U1)] bool built, uint newSize);

    /// <summary>
    /// The three StringAssign overloads differ only by their source: a range of another string
    /// given by position and count, a count of bytes from a buffer, or one character repeated count
    /// times.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_string* StringAssign(std.basic_string* self, std.basic_string* other, uint position, uint count);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_string* StringAssign(std.basic_string* self, sbyte* text, uint count);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.basic_string* StringAssign(std.basic_string* self, uint count, sbyte character);

    /// <summary>
    /// The two stream destructors take pointers to the 100-byte input stream struct and the
    /// 116-byte output stream struct declared below.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InputFileStreamDestruct(std.basic_ifstream* self);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void OutputFileStreamDestruct(std.basic_ofstream* self);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern std.codecvt* GetCodecvt(std.locale* locale);

    /// <summary>
    /// Both checks return a one-byte bool marshalled as U1.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool HasPerProcessInitializers();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool HasNativeInitializers();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeDefaultAppDomain();

    /// <summary>
    /// Receives a pointer to the four-byte LanguageSupport struct.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeModule(CrtImplementationDetails.LanguageSupport* self);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void UninitializeModule();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void FacNodeDestruct(std._Fac_node* self);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ModuleExitCallback();

    /// <summary>
    /// SetLockObject, GetLockObject and FreeLockObject pass a managed object through these native
    /// entries.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SetLockObject(object value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern object GetLockObject();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void FreeLockObject();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _exit_callback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _app_exit_callback();

    /// <summary>
    /// Registers a parameterless function pointer and returns an int result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _atexit_m(delegate*<void> func);
}

/// <summary>
/// Declares no fields; Size alone sets the 32 bytes that a value or array element of this type
/// occupies.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct _iobuf
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gcroot
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct _SECURITY_ATTRIBUTES
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID
{
}

internal enum __enative_startup_state
{
    __uninitialized
}

/// <summary>
/// Has no named members, so its values come only from casts, and its default is 0.
/// </summary>
internal enum irsdk_BroadcastMsg
{
}

/// <summary>
/// Explicit offsets fix the 144-byte layout: type at 0, offset at 4, count at 8, countAsTime at 12
/// with bytes 13 to 15 unused, then name from 16 to 47, desc from 48 to 111 and unit from 112 to
/// 143.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 144)]
internal unsafe struct irsdk_varHeader
{
    [FieldOffset(0)]
    public int type;
    [FieldOffset(4)]
    public int offset;
    [FieldOffset(8)]
    public int count;
    [FieldOffset(12)]
    public bool countAsTime;
    /// <summary>
    /// The text buffers here hold single-byte sbyte characters, unlike the two-byte chars of the
    /// SPageFile structs.
    /// </summary>
    [FieldOffset(16)]
    public fixed sbyte name[32];
    [FieldOffset(48)]
    public fixed sbyte desc[64];
    [FieldOffset(112)]
    public fixed sbyte unit[32];
}

namespace std
{
    /// <summary>
    /// Each std struct only reserves its declared byte count. Those sized 1 hold no data, since an
    /// empty struct still takes one byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct basic_string
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct basic_streambuf
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct char_allocator
    {
    }

    /// <summary>
    /// Besides its 84-byte size, basic_filebuf carries the _Initfl enum, whose one value, _Openfl,
    /// is 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 84)]
    internal struct basic_filebuf
    {
        internal enum _Initfl
        {
            _Openfl = 1
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct basic_ios
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct basic_ostream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct basic_istream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 100)]
    internal struct basic_ifstream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 116)]
    internal struct basic_ofstream
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct codecvt
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct fpos
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _String_iterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct string_value
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct string_storage
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct da
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _String_const_iterator
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct az
    {
    }

    /// <summary>
    /// locale is four bytes and nests an 8-byte facet and _Locimp; GetCodecvt takes a pointer to
    /// it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct locale
    {
        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct id
        {
        }

        [StructLayout(LayoutKind.Sequential, Size = 8)]
        internal struct facet
        {
        }

        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct _Locimp
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct codecvt_base
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct ios_base
    {
        [StructLayout(LayoutKind.Sequential, Size = 1)]
        internal struct failure
        {
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct exception
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct exception_ptr
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct bad_cast
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct runtime_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct system_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _System_error
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct error_category
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct error_code
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct error_condition
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Fac_node
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Facet_base
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Fac_tidy_reg_t
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Container_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Container_base12
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Iterator_base0
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Iterator_base12
    {
    }
}

namespace CrtImplementationDetails
{
    internal class Progress
    {
        internal enum State
        {
            Uninitialized
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct LanguageSupport
    {
    }

    /// <summary>
    /// Both constructors forward straight to Exception, with or without an inner exception.
    /// </summary>
    internal class ModuleLoadException : Exception
    {
        internal ModuleLoadException(string message)
            : base(message)
        {
        }

        internal ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives from ModuleLoadException and forwards the message and inner exception to it.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
        }
    }

    internal class ModuleUninitializer
    {
        /// <summary>
        /// One shared instance, created when the type is first initialised.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        internal void AddHandler(EventHandler handler)
        {
            // Adding to ProcessExit makes each handler run when the process exits; a handler added
            // twice runs twice.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }

    internal class ThisModule
    {
    }
}

namespace msclr.interop.details
{
    /// <summary>
    /// Reserves four bytes and declares no fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct char_buffer
    {
    }
}
