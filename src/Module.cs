/*
 * Managed helpers that share no state and need no call order. ConnectSocket connects a TCP socket
 * to the first reachable address of a host, and powf and pow wrap Math.Pow for floats.
 * KeyMixityMix mixes two byte arrays in place, and compression routines are declared from
 * jbsrvz30.dll. CreateErrorFile writes a message to a file under the process's own identity.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;

internal partial class Module {
    /// <summary>
    /// Tries the resolved addresses in order and returns the first socket that connects. Returns
    /// null when no resolved address connects.
    /// </summary>
    public static Socket ConnectSocket(string server, int port) {
        Socket tempSocket;
        IEnumerator addresses;
        IPEndPoint endPoint;
        Socket s = null;
        // Addresses are tried in the order the resolver returns them.
        addresses = Dns.Resolve(server).AddressList.GetEnumerator();
        while (addresses.MoveNext()) {
            endPoint = new IPEndPoint((IPAddress) addresses.Current, port);
            tempSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try {
                tempSocket.Connect(endPoint);
            }
            catch (SocketException) {
                // A failed connect closes that socket before moving on, so no handle stays open
                // for an address that failed.
                tempSocket.Close();
                continue;
            }
            if (tempSocket.Connected) {
                s = tempSocket;
                break;
            }
        }
        return s;
    }

    public static float powf(float _X, float _Y) { return (float)Math.Pow(_X, _Y); }
    public static float pow(float _X, float _Y) { return (float)Math.Pow(_X, _Y); }

    /// <summary>
    /// Walks indexes 0 to 15, so both arrays need at least 16 entries. Each step adds a third of
    /// the key byte to the IV byte, then a seventh of the new IV byte to the key byte, with the
    /// sign alternating by index and the byte casts wrapping modulo 256. Example at index 1 (sign
    /// -1) with key 3 and IV 0: IV becomes -1, stored as 255; key becomes 3 - 36 = -33, stored as
    /// 223.
    /// </summary>
    public static void KeyMixityMix(byte[] tdesKey, byte[] tdesIV) {
        int upflag = 1;
        for (int i = 0; i < 16; i++) {
            tdesIV[i] = (byte)((tdesKey[i] / 3) * upflag + tdesIV[i]);
            // Results below 9 are raised in steps of 13 until they reach at least 9; for example,
            // 2 becomes 15.
            if (tdesIV[i] < 9) {
                do {
                    tdesIV[i] = (byte)(tdesIV[i] + 13);
                }
                while (tdesIV[i] < 9);
            }
            tdesKey[i] = (byte)((tdesIV[i] / 7) * upflag + tdesKey[i]);
            if (tdesKey[i] < 9) {
                do {
                    tdesKey[i] = (byte)(tdesKey[i] + 17);
                }
                while (tdesKey[i] < 9);
            }
            upflag = -upflag;
        }
    }

    [DllImport("jbsrvz30.dll", PreserveSig=true)]
    public static extern unsafe int uncompress(ref byte bufOut, uint* pOutLen, ref byte bufIn, uint inLen);

    [DllImport("jbsrvz30.dll", PreserveSig=true)]
    public static extern unsafe int compress2(ref byte bufOut, uint* pOutLen, ref byte bufIn, uint inLen, int level);

    [DllImport("jbsrvz30.dll", PreserveSig=true)]
    public static extern int compressBound(uint length);

    public static void CreateErrorFile(string filePath, string aMsg) {
        try {
            // Reverting first means the file is written under the process identity and not an
            // impersonated one; a failure here is ignored and the write still runs.
            RevertToSelf();
        }
        catch (Exception) {
        }
        try {
            byte[] bytes;
            // FileMode.Create replaces any existing file, and FileShare.Read lets others read the
            // file while it is being written.
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            try {
                // Characters outside ASCII are written as '?'.
                bytes = new ASCIIEncoding().GetBytes(aMsg);
                fs.Write(bytes, 0, bytes.Length);
            }
            finally {
                fs.Close();
            }
        }
        catch (Exception) {
        }
    }

}
