/*
 * Checks Module's helpers and two comparers through independent xUnit facts. The pointer tests lay
 * out native structures by hand, such as a 28-byte string with its pointer or inline characters at
 * offset 4, size at 20 and reserve at 24, then read the results back through Module's accessors.
 * The compression fact sizes its output with compressBound, then packs with compress2 and restores
 * with uncompress. It also checks the error code returned when the output buffer is too small.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public class ModuleTests {
    [Fact]
    public void ConnectSocketConnectsToTheListener() {
        // Port 0 lets the system pick a free port, which is read back on the next lines.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        try {
            Socket s = Module.ConnectSocket("127.0.0.1", port);
            Assert.True(s.Connected);
            s.Close();
        }
        finally {
            listener.Stop();
        }
        // The listener has stopped, so this fact expects a failed connection to give null instead
        // of throwing.
        Assert.Null(Module.ConnectSocket("127.0.0.1", port));
    }

    [Fact]
    public void PowfAndPowRaiseToThePower() {
        Assert.Equal(1024f, Module.powf(2f, 10f));
        // 9 raised to 0.5 is exactly 3, so the float comparison is exact.
        Assert.Equal(3f, Module.pow(9f, 0.5f));
    }

    [Fact]
    public void KeyMixityMixLiftsBytesToNineOrMore() {
        byte[] key = new byte[16];
        byte[] iv = new byte[16];
        iv[1] = 2;
        Module.KeyMixityMix(key, iv);
        Assert.Equal(15, iv[1]);
        Assert.Equal(254, key[1]);
        Assert.Equal(13, iv[0]);
        Assert.Equal(18, key[0]);
    }

    [Fact]
    public void CreateErrorFileReplacesTheFileWithAsciiText() {
        string path = Path.GetTempFileName();
        // The old contents are longer than the new text, so the check also shows the file is
        // truncated. The "é" comes back as "?" because it has no ASCII form.
        File.WriteAllText(path, "an older and longer message");
        Module.CreateErrorFile(path, "caf\u00e9");
        Assert.Equal("caf?", File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void OrgInfoDateComparerSortsDescending() {
        ArrayList list = new ArrayList { "2019-05-01", "2021-01-01", "2020-12-31" };
        list.Sort(new OrgInfoDateComparer());
        Assert.Equal(new object[] { "2021-01-01", "2020-12-31", "2019-05-01" }, list.ToArray());
    }

    [Fact]
    public void ServerDateComparerSortsDescendingByCharacters15To19() {
        // The names sort alphabetically in a different order than the times, so only a comparison
        // of "10:00", "09:30" and "11:45" at characters 15 to 19 gives the expected order.
        ArrayList list = new ArrayList { "a-server-name  10:00 x", "z-server-name  09:30 x", "m-server-name  11:45 x" };
        list.Sort(new ServerDateComparer());
        Assert.Equal(new object[] { "m-server-name  11:45 x", "a-server-name  10:00 x", "z-server-name  09:30 x" }, list.ToArray());
    }

    [Fact]
    public unsafe void CopyStringCopiesShortAndLongStrings() {
        foreach (string text in new[] { "short", "a text of sixteen characters or more" }) {
            byte* source = stackalloc byte[28];
            byte* copy = stackalloc byte[28];
            IntPtr characters = Marshal.StringToHGlobalAnsi(text);
            *(IntPtr*)(source + 4) = characters;
            *(int*)(source + 20) = text.Length;
            *(int*)(source + 24) = text.Length;
            // Text under 16 characters is copied inline over the pointer field, with reserve 15.
            // Longer text keeps the pointer, with reserve equal to its length. Both branches of
            // CopyString are covered this way.
            if (text.Length < 16) {
                Buffer.MemoryCopy((void*)characters, source + 4, 16, text.Length + 1);
                *(int*)(source + 24) = 15;
            }
            Module.CopyString((std.basic_string*)copy, (std.basic_string*)source);
            Assert.Equal((uint)text.Length, Module.StringSize((std.basic_string*)copy));
            Assert.Equal(text, new string(Module.StringCStr((std.basic_string*)copy)));
            Marshal.FreeHGlobal(characters);
        }
    }

    [Fact]
    public unsafe void MoveCharsMovesOverlappingRanges() {
        sbyte* chars = Module.AllocateChars(null, 7);
        Marshal.Copy(Encoding.ASCII.GetBytes("abcdef\0"), 0, (IntPtr)chars, 7);
        // The ranges overlap. Moving "abcd" two places right must give "ababcd", while a plain
        // forward copy would give "ababab".
        Module.MoveChars(chars + 2, chars, 4);
        Assert.Equal("ababcd", new string(chars));
        Module.DeallocateChars(null, chars, 7);
    }

    [Fact]
    public unsafe void MoveTimevecLeavesTheSourceZero() {
        int x = 0;
        int source = 42;
        // After the move the destination holds 42 and the source reads 0.
        Module.MoveTimevec((std._Timevec*)&x, (std._Timevec*)&source);
        Assert.Equal(42, x);
        Assert.Equal(0, source);
    }

    [Fact]
    public unsafe void CopyLocaleSharesTheImplementationAndCountsIt() {
        // The second int is the count. The copy must point at the same block and raise the count
        // from 1 to 2.
        int* implementation = stackalloc int[2];
        implementation[1] = 1;
        void* source = implementation;
        void* copy = null;
        Module.CopyLocale((std.locale*)&copy, (std.locale*)&source);
        Assert.True(copy == implementation);
        Assert.Equal(2, implementation[1]);
    }

    [Fact]
    public unsafe void Compress2AndUncompressRoundTrip() {
        byte[] text = Encoding.ASCII.GetBytes("some words some words some words some words");
        byte[] packed = new byte[Module.compressBound((uint)text.Length)];
        // packedLength goes in as the buffer's capacity and comes back as the packed size.
        uint packedLength = (uint)packed.Length;
        Assert.Equal(0, Module.compress2(ref packed[0], &packedLength, ref text[0], (uint)text.Length, 9));
        Assert.True(packedLength < text.Length);
        byte[] restored = new byte[text.Length];
        uint restoredLength = (uint)restored.Length;
        Assert.Equal(0, Module.uncompress(ref restored[0], &restoredLength, ref packed[0], packedLength));
        Assert.Equal(text, restored);
        uint shortLength = 4;
        // Room for only 4 bytes is too little for the restored text, and -5 is the expected
        // result.
        Assert.Equal(-5, Module.uncompress(ref restored[0], &shortLength, ref packed[0], packedLength));
    }
}
