/*
 * Declares native entry points and implements the string, locale and time-vector helpers built on
 * them. A string keeps its characters either inline from offset 4 or behind a heap pointer stored
 * there, its size at offset 20 and its reserve at offset 24; a reserve of 16 or more selects the
 * heap form. CopyString first sets the empty inline form and then calls AssignString. AssignString
 * reads the source through StringSize and StringCStr, grows storage with AllocateChars and
 * DeallocateChars (malloc and free from msvcrt.dll), copies with MoveChars and ends the text with
 * AssignChar. CopyLocale lets copies share one locale implementation by raising its reference
 * count.
 */
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Threading;

internal partial class Module {
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int ImpersonateLoggedOnUser(void* token);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int LogonUserA(sbyte* userName, sbyte* domain, sbyte* password, uint logonType, uint logonProvider, void** token);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int memcmp(void* first, void* second, uint count);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReleaseLockit(std._Lockit* lockit);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe std._Lockit* AcquireLockit(std._Lockit* lockit, int kind);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strcmp(sbyte* first, sbyte* second);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* handle);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetEnvironmentVariableA(sbyte* name, sbyte* buffer, uint size);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int TerminateThread(void* thread, uint exitCode);

    /// <summary>
    /// Declared cdecl from msvcrt.dll; MoveChars goes through it, and memmove copies overlapping
    /// source and destination ranges correctly.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* destination, void* source, uint count);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "free")]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* block);

    /// <summary>
    /// Bound to malloc; the size is in bytes, which equals the character count for the sbyte
    /// strings here.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "malloc")]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ThrowLengthError(std._String_base* stringBase);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int state);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buffer);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ThrowRangeError(std._String_base* stringBase);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern uint _mainCRTStartup();


    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint strlen(sbyte* str);

    /// <summary>
    /// Ends any impersonation on the calling thread; CreateErrorFile calls it before it writes.
    /// </summary>
    [DllImport("advapi32.dll")]
    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int RevertToSelf();

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int stricmp(sbyte* first, sbyte* second);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int time(int* timer);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strcat(sbyte* destination, sbyte* source);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int atoi(sbyte* str);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern int rand();

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void srand(uint seed);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strchr(sbyte* str, int ch);

    [MethodImpl(MethodImplOptions.Unmanaged|MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strstr(sbyte* str, sbyte* search);

    public static unsafe void AssignChar(sbyte* _Left, sbyte* _Right) {
        *_Left = *_Right;
    }

    public static unsafe sbyte* MoveChars(sbyte* _First1, sbyte* _First2, uint _Count) {
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// Copies nothing and returns x; ConstructStringVal and CopyCharAllocator behave the same way.
    /// </summary>
    [SpecialName]
    public static unsafe std.allocator* CopyAllocator(std.allocator* x, std.allocator* other) {
        return x;
    }

    /// <summary>
    /// Moves the single word at the start of _Right into x and zeros it in _Right, so only x holds
    /// the value afterwards; AssignTimevec does the same.
    /// </summary>
    [SpecialName]
    public static unsafe std._Timevec* MoveTimevec(std._Timevec* x, std._Timevec* _Right) {
        *(int*)x = *(int*)_Right;
        *(int*)_Right = 0;
        return x;
    }

    public static unsafe std._Timevec* AssignTimevec(std._Timevec* x, std._Timevec* _Right) {
        *(int*)x = *(int*)_Right;
        *(int*)_Right = 0;
        return x;
    }

    [SpecialName]
    public static unsafe std.locale* CopyLocale(std.locale* x, std.locale* _Right) {
        // The pointer is read from _Right and stored in x, so both share one implementation, which
        // AddLocaleReference then counts once more for x.
        void* implementation = *(void**)_Right;
        *(void**)x = implementation;
        AddLocaleReference(implementation);
        return x;
    }

    /// <summary>
    /// Adds one reference to the locale implementation, whose count is the word at its offset 4.
    /// </summary>
    public static unsafe void AddLocaleReference(void* implementation) {
        // Interlocked keeps increments from being lost when copies are made on several threads at
        // once.
        Interlocked.Increment(ref *(int*)((byte*)implementation + 4));
    }

    /// <summary>
    /// x is first set to the empty inline form, with 15 at offset 24, size 0 and a zero byte at
    /// offset 4. StringCStr reads that form as an empty string, and it is in place before the
    /// AssignString call.
    /// </summary>
    [SpecialName]
    public static unsafe std.basic_string* CopyString(std.basic_string* x, std.basic_string* _Right) {
        *(int*)((byte*)x + 24) = 15;
        *(int*)((byte*)x + 20) = 0;
        *((sbyte*)x + 4) = 0;
        // A count of uint.MaxValue takes everything from offset 0, because AssignString clamps
        // count to the characters available.
        AssignString(x, _Right, 0u, uint.MaxValue);
        return x;
    }

    /// <summary>
    /// Assigns to x the characters of _Right from offset on, count of them or as many as _Right
    /// holds past offset. Storage that is too small is replaced by size + 1 characters from
    /// AllocateChars.
    /// </summary>
    public static unsafe void AssignString(std.basic_string* x, std.basic_string* _Right, uint offset, uint count) {
        // With offset 0, as CopyString passes it, size starts as the full length of _Right.
        uint size = StringSize(_Right) - offset;
        if (count < size) {
            size = count;
        }
        // reserve is the capacity without the terminator; it is 15 for the inline form that
        // CopyString sets up.
        uint reserve = (uint)(*(int*)((byte*)x + 24));
        if (reserve < size) {
            // Example: x is inline (reserve 15) and _Right holds 20 characters, so 21 bytes are
            // allocated and no old block is freed, since 15 is below 16. Offset 4 takes the new
            // pointer and reserve becomes 20, which switches StringPtr to the heap form.
            sbyte* buffer = AllocateChars((std.char_allocator*)x, size + 1);
            // Only the heap form owns a block; an inline buffer lies inside x itself and is not
            // freed.
            if (16u <= reserve) {
                DeallocateChars((std.char_allocator*)x, StringPtr(x), reserve + 1);
            }
            *(sbyte**)((byte*)x + 4) = buffer;
            *(int*)((byte*)x + 24) = (int)size;
        }
        // This runs after any reallocation, so StringPtr(x) already points at the current storage.
        MoveChars(StringPtr(x), StringCStr(_Right) + offset, size);
        *(int*)((byte*)x + 20) = (int)size;
        // The terminator goes at index size, which the size + 1 allocation or the reserve + 1
        // capacity leaves room for; for inline storage that is at most offset 19, just before the
        // size word.
        sbyte end = 0;
        AssignChar(StringPtr(x) + size, &end);
    }

    public static unsafe uint StringSize(std.basic_string* x) {
        return (uint)(*(int*)((byte*)x + 20));
    }

    /// <summary>
    /// The word at offset 24 selects storage. At 16 or more, offset 4 holds a pointer to the
    /// characters; below 16, the characters sit inline from offset 4.
    /// </summary>
    public static unsafe sbyte* StringCStr(std.basic_string* x) {
        sbyte* buffer;
        if (16u <= (uint)(*(int*)((byte*)x + 24))) {
            buffer = *(sbyte**)((byte*)x + 4);
        } else {
            buffer = (sbyte*)x + 4;
        }
        return buffer;
    }

    [SpecialName]
    public static unsafe std._String_val* ConstructStringVal(std._String_val* x, std.char_allocator* _Al) {
        return x;
    }

    [SpecialName]
    public static unsafe std.char_allocator* CopyCharAllocator(std.char_allocator* x, std.char_allocator* other) {
        return x;
    }

    /// <summary>
    /// Makes the same choice as StringCStr; AssignString writes through this one and reads _Right
    /// through StringCStr.
    /// </summary>
    public static unsafe sbyte* StringPtr(std.basic_string* x) {
        sbyte* buffer;
        if (16u <= (uint)(*(int*)((byte*)x + 24))) {
            buffer = *(sbyte**)((byte*)x + 4);
        } else {
            buffer = (sbyte*)x + 4;
        }
        return buffer;
    }

    /// <summary>
    /// count is ignored, because free needs only the pointer.
    /// </summary>
    public static unsafe void DeallocateChars(std.char_allocator* x, sbyte* _Ptr, uint count) {
        delete(_Ptr);
    }

    /// <summary>
    /// A fixed limit of uint.MaxValue - 1, the same whatever x is.
    /// </summary>
    public static unsafe uint StringMaxSize(std.basic_string* x) {
        return 4294967294u;
    }

    /// <summary>
    /// Returns a malloc block of _Count bytes without consulting the allocator argument.
    /// </summary>
    public static unsafe sbyte* AllocateChars(std.char_allocator* x, uint _Count) {
        return (sbyte*)@new(_Count);
    }

    public static unsafe uint AllocatorMaxSize(std.char_allocator* x) {
        return uint.MaxValue;
    }

    /// <summary>
    /// hint is ignored; this works like AllocateChars without an allocator.
    /// </summary>
    public static unsafe sbyte* AllocateBytes(uint _Count, sbyte* hint) {
        return (sbyte*)@new(_Count);
    }
}
