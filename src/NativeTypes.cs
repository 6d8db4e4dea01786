using System.Runtime.InteropServices;

// The native layouts that Module handles through pointers, each sized as in the native module.
namespace std {
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Lockit {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _String_base {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator {
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct _Timevec {
    }

    /// <summary>
    /// One pointer to the locale's implementation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct locale {
    }

    /// <summary>
    /// The native string: 16 bytes of inline characters or a pointer at offset 4, the size at 20
    /// and the reserve at 24.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct basic_string {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _String_val {
    }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct char_allocator {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo {
}
