/*
 * Sends custom control codes to the U8TaskService Windows service to list-start, start or stop its
 * tasks. The static constructor numbers each task element of U8TaskService.xml from 1 in document
 * order. Start and stop add that number to a base code, and ExeCommand then finds the service by
 * name and delivers the code.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Xml;

namespace UFIDA.U8.Pub.UFServerMgr.Utility
{
    internal static class ServiceCtrlUtility
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ServiceCtrlUtility));
        /// <summary>
        /// Windows accepts custom control codes only from 128 to 255, so every command sets bit
        /// 128: start codes are 144 plus the task number, and stop codes are 192 plus it.
        /// </summary>
        private const int USER_DEFINE_CODE = 128;
        private const int USER_TASK_START = (USER_DEFINE_CODE | 0x10);
        private const int USER_TASK_STOP = (USER_DEFINE_CODE | 0x40);

        static ServiceCtrlUtility()
        {
            try
            {
                string sConfigFilePath = Path.Combine(U8Environment.GetU8InstallPath(), @"U8TaskService.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(sConfigFilePath);
                var tasks = doc.SelectNodes("//tasks/task");
                // Numbering starts at 1, so the first task gets start code 145 and stop code 193.
                // A repeated name makes Add throw, which leaves only the tasks read before it.
                int task_index = 1;
                foreach (XmlElement task in tasks)
                {
                    string sTaskName = task.GetAttribute("name");
                    dicMapIndex.Add(sTaskName, task_index++);
                }
            }
            catch (Exception ex)
            {
                // On failure the map keeps whatever was added before it; a name that is not in the
                // map makes start and stop only log a warning.
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Field initializers run before the static constructor body, so this map already exists
        /// when the constructor above fills it.
        /// </summary>
        private static Dictionary<string, int> dicMapIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public static void Exec_U8TaskService_ListStart()
        {
            // 128 | 0x05 gives code 133.
            int iCommand = USER_DEFINE_CODE | 0x05;
            ExeCommand("U8TaskService", iCommand);
        }

        public static void Exec_U8TaskService_StopTask_RefreshLogin()
        {
            Exec_U8TaskService_StopTask("RefreshLogin");
        }

        public static void Exec_U8TaskService_StopTask(string sTaskName)
        {
            int TaskIndex;
            if(!dicMapIndex.TryGetValue(sTaskName, out TaskIndex))
            {
                log.WarnFormat("RefreshLogin not in U8TaskService.xml");
                return;
            }
            int iCommand = USER_TASK_STOP + TaskIndex;
            ExeCommand("U8TaskService", iCommand);
        }

        public static void Exec_U8TaskService_StartTask_RefreshLogin()
        {
            Exec_U8TaskService_StartTask("RefreshLogin");
        }

        public static void Exec_U8TaskService_StartTask(string sTaskName)
        {
            int TaskIndex;
            if (!dicMapIndex.TryGetValue(sTaskName, out TaskIndex))
            {
                log.WarnFormat("RefreshLogin not in U8TaskService.xml");
                return;
            }
            int iCommand = USER_TASK_START + TaskIndex;
            ExeCommand("U8TaskService", iCommand);
        }

        private static bool isDevelopEnv = false;
        private static Dictionary<string, string> dicDebugServiceMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Looks the service up among all installed services, and any failure is logged rather than
        /// thrown to the caller.
        /// </summary>
        private static void ExeCommand(string sSrvName, int command)
        {
            ServiceController[] services = new ServiceController[0];
            try
            {
                services = ServiceController.GetServices();
                var serviceController = services.FirstOrDefault(x => IsServiceNameEquals(x.ServiceName, sSrvName));
                if (serviceController == null)
                {
                    log.WarnFormat("cannot found windows service: {0}", sSrvName);
                    return;
                }

                serviceController.ExecuteCommand(command);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            {
                // Every controller returned by GetServices holds a handle, so all of them are
                // closed, not only the one that was used.
                foreach (ServiceController service in services)
                    service.Close();
            }
        }

        private static bool IsServiceNameEquals(string sCurrentServiceName, string sCompareName)
        {
            bool r = StringComparer.Ordinal.Equals(sCurrentServiceName, sCompareName);
            string sDebugServiceName;
            // The debug name map is checked only when the exact ordinal match fails and
            // isDevelopEnv is true.
            if (!r && isDevelopEnv && dicDebugServiceMap.TryGetValue(sCurrentServiceName, out sDebugServiceName))
            {
                r = StringComparer.Ordinal.Equals(sDebugServiceName, sCompareName);
            }
            return r;
        }
    }
}
