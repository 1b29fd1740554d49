/*
 * Works out the path of the login BO config file and caches it for the process: under the
 * ConfigBase app setting when that has text, otherwise under the install path's AppServer folder.
 */
using System;
using System.Configuration;
using System.IO;

namespace UFIDA.U8.Pub.UFServerMgr.Utility
{
    public static class LoginBoConfigUtils
    {
        private static string s_str_login_bo_config_path;
        public static string get_login_bo_config_path(string sInstallPath)
        {
            // Only the first call's sInstallPath is used; later calls return the cached path and
            // ignore their argument.
            if (s_str_login_bo_config_path == null)
            {
                var sConfigBase = ConfigurationManager.AppSettings["ConfigBase"]?.Trim();
                s_str_login_bo_config_path = string.IsNullOrEmpty(sConfigBase)
                    ? Path.Combine(sInstallPath, @"AppServer\SelsaRo.U8.Framework.Login.BO.config")
                    : Path.Combine(sConfigBase, @"SelsaRo.U8.Framework.Login.BO.config");
            }
            return s_str_login_bo_config_path;
        }
    }
}
