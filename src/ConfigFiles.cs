/*
 * Returns the paths of two config files and a host name: normally the system directory and the
 * local DNS host name, or relative file names and a fixed address after SetDebugEnvironment is
 * called.
 */
namespace UFIDA.U8.Pub.UFServerMgr {
    internal static class ConfigFiles {
        private static bool _isDebugEnvironment = false;
        /// <summary>
        /// The flag is never reset, so call this before any property is read.
        /// </summary>
        internal static void SetDebugEnvironment() {
            _isDebugEnvironment = true;
        }
        public static string U8ProductPath {
            get {
                if (_isDebugEnvironment)
                    return "U8Product.xml";

                // The relative name in debug mode resolves against the process's current
                // directory.
                return System.IO.Path.Combine(System.Environment.SystemDirectory, "U8Product.xml");
            }
        }

        public static string U8ServicePath {
            get {
                if (_isDebugEnvironment)
                    return "U8Service.cfg";

                return System.IO.Path.Combine(System.Environment.SystemDirectory, "U8Service.cfg");
            }
        }

        public static string UFNetHost {
            get {
                if (_isDebugEnvironment)
                    return "10.11.65.44";

                return System.Net.Dns.GetHostName();
            }
        }
    }
}
