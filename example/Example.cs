using System;
using System.Text;

internal class Example {
    /// <summary>
    /// Compresses the arguments joined into one text, restores it and prints both lengths and the
    /// restored text.
    /// </summary>
    public static unsafe void Main(string[] args) {
        byte[] text = Encoding.ASCII.GetBytes(string.Join(" ", args));
        byte[] packed = new byte[Module.compressBound((uint)text.Length)];
        uint packedLength = (uint)packed.Length;
        Module.compress2(ref packed[0], &packedLength, ref text[0], (uint)text.Length, 9);
        byte[] restored = new byte[text.Length];
        uint restoredLength = (uint)restored.Length;
        Module.uncompress(ref restored[0], &restoredLength, ref packed[0], packedLength);
        Console.WriteLine("text: " + text.Length + " bytes, packed: " + packedLength + " bytes");
        Console.WriteLine(Encoding.ASCII.GetString(restored, 0, (int)restoredLength));
    }
}
