/*
 * Declares stdcall entry points of the native UFPAClient library and marshals every string as
 * ANSI. Inputs pass in as strings, and results come back in StringBuilder buffers that the native
 * code fills, so callers set each buffer's capacity before the call.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace UFIDA.U8.Pub.UFServerMgr
{
    internal static class UFPAClientNative
    {
        /// <summary>
        /// The reply text is written into szOut, and the int comes back from the native call as is.
        /// </summary>
        [DllImport("UFPAClient.dll", EntryPoint = "RPCCall", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int RPCCall([MarshalAs(UnmanagedType.LPStr)] string szServer,
            [MarshalAs(UnmanagedType.LPStr)] string szCommand,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder szOut);

        [DllImport("UFPAClient.dll", EntryPoint = "GetCurrentID", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void GetCurrentID([MarshalAs(UnmanagedType.LPStr)]StringBuilder szID);

        [DllImport("UFPAClient.dll", EntryPoint = "RegSlaveSrv", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int RegSlaveSrv([MarshalAs(UnmanagedType.LPStr)]string szServer, [MarshalAs(UnmanagedType.LPStr)]StringBuilder szOut);
    }
}
