/*
 * Derives a server ID string from the hardware code that the native U8AllClient library writes for
 * a server.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System;

namespace UFIDA.U8.Pub.UFServerMgr.Utility
{
    internal static class UFNetUtility
    {
        [DllImport("U8AllClient.dll", EntryPoint = "GetLocalHardwareCode", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern int GetLocalHardwareCode(string szServer, byte[] szBuf);

        internal static string Utility_GetServerCurrentID(string szServer)
        {
            byte[] pszBuf = new byte[10240];
            GetLocalHardwareCode(szServer, pszBuf);
            // The native text ends at its first zero byte and is read as Base64. The decoded bytes
            // must number at least 164 for the 32-byte copy from offset 132.
            int iLen = Array.FindIndex<byte>(pszBuf, x => x == 0);
            string sBuf = System.Text.Encoding.Default.GetString(pszBuf, 0, iLen);
            sBuf = sBuf.TrimEnd();
            byte[] pszBuf2 = Convert.FromBase64String(sBuf);
            byte[] pszKey = new byte[32];
            Array.Copy(pszBuf2, 132, pszKey, 0, 32);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // The MD5 digest is printed as 32 lowercase hex digits; for example, the bytes AB 0F
            // become "ab0f".
            return BitConverter.ToString(md5.ComputeHash(pszKey)).Replace("-", "").ToLower();
        }

    }
}
