// Stand-in for the framework's System.ServiceProcess on machines without a Windows service
// control manager: only the members this program calls, working through the advapi32 stand-in
// (stubs/advapi32.c) as the real class works through advapi32.dll.
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException(string message) : base(message)
		{
		}
	}

	public class ServiceController
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct ENUM_SERVICE_STATUS
		{
			public IntPtr lpServiceName;
			public IntPtr lpDisplayName;
			public int dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode,
				dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
		}

		private const int SC_MANAGER_ALL_ACCESS = 0xF003F;
		private const int SERVICE_ALL_ACCESS = 0xF01FF;
		private const int SERVICE_WIN32 = 0x30;
		private const int SERVICE_STATE_ALL = 3;
		private const int SERVICE_CONTROL_STOP = 1;
		private const int SERVICE_CONTROL_PAUSE = 2;
		private const int SERVICE_CONTROL_CONTINUE = 3;
		private const int SERVICE_ACCEPT_STOP = 1;
		private const int SERVICE_ACCEPT_PAUSE_CONTINUE = 2;

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenSCManager(string machineName, string databaseName, int access);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr OpenService(IntPtr databaseHandle, string serviceName, int access);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool CloseServiceHandle(IntPtr handle);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool QueryServiceStatusEx(IntPtr serviceHandle, int infoLevel, int[] buffer, int size, out int needed);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool StartService(IntPtr serviceHandle, int argc, IntPtr argv);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool ControlService(IntPtr serviceHandle, int control, int[] status);

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool EnumServicesStatus(IntPtr databaseHandle, int serviceType, int serviceState,
			IntPtr buffer, int size, out int needed, out int returned, ref int resumeHandle);

		public ServiceController(string name)
		{
			ServiceName = name;
		}

		public string ServiceName { get; private set; }

		/// <summary>
		/// Queries the service control manager on every read; the framework class caches the status
		/// until Refresh is called.
		/// </summary>
		public ServiceControllerStatus Status
		{
			get { return (ServiceControllerStatus)QueryStatus()[1]; }
		}

		public bool CanStop
		{
			get { return (QueryStatus()[2] & SERVICE_ACCEPT_STOP) != 0; }
		}

		public bool CanPauseAndContinue
		{
			get { return (QueryStatus()[2] & SERVICE_ACCEPT_PAUSE_CONTINUE) != 0; }
		}

		public void Start()
		{
			Call("start", service => StartService(service, 0, IntPtr.Zero));
		}

		/// <summary>
		/// Sends only the stop control; the framework class first stops running dependent services.
		/// </summary>
		public void Stop()
		{
			Control(SERVICE_CONTROL_STOP, "stop");
		}

		public void Pause()
		{
			Control(SERVICE_CONTROL_PAUSE, "pause");
		}

		public void Continue()
		{
			Control(SERVICE_CONTROL_CONTINUE, "resume");
		}

		public void ExecuteCommand(int command)
		{
			Control(command, "control");
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			WaitForStatus(desiredStatus, TimeSpan.MaxValue);
		}

		/// <summary>
		/// Accepts any desiredStatus value; the framework class throws InvalidEnumArgumentException
		/// for one outside the enumeration.
		/// </summary>
		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime start = DateTime.UtcNow;
			while (Status != desiredStatus)
			{
				if (DateTime.UtcNow - start > timeout)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Does nothing here; the framework class disconnects the instance and frees its resources.
		/// </summary>
		public void Close()
		{
		}

		public static ServiceController[] GetServices()
		{
			IntPtr manager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			int needed, returned, resume = 0;
			EnumServicesStatus(manager, SERVICE_WIN32, SERVICE_STATE_ALL, IntPtr.Zero, 0, out needed, out returned, ref resume);
			IntPtr buffer = Marshal.AllocHGlobal(needed);
			try
			{
				if (!EnumServicesStatus(manager, SERVICE_WIN32, SERVICE_STATE_ALL, buffer, needed, out needed, out returned, ref resume))
					throw new Win32Exception(Marshal.GetLastWin32Error());
				ServiceController[] services = new ServiceController[returned];
				int size = Marshal.SizeOf(typeof(ENUM_SERVICE_STATUS));
				for (int i = 0; i < returned; i++)
				{
					ENUM_SERVICE_STATUS entry = (ENUM_SERVICE_STATUS)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(ENUM_SERVICE_STATUS));
					services[i] = new ServiceController(Marshal.PtrToStringAnsi(entry.lpServiceName));
				}
				return services;
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
				CloseServiceHandle(manager);
			}
		}

		private int[] QueryStatus()
		{
			int[] status = new int[9];
			int needed;
			Call("query", service => QueryServiceStatusEx(service, 0, status, status.Length * 4, out needed));
			return status;
		}

		private void Control(int control, string verb)
		{
			Call(verb, service => ControlService(service, control, new int[7]));
		}

		/// <summary>
		/// Opens the service, runs one native call on it and turns a failure into the
		/// InvalidOperationException that the real class throws, with the Win32 error inside.
		/// </summary>
		private void Call(string verb, Func<IntPtr, bool> action)
		{
			IntPtr manager = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
			IntPtr service = OpenService(manager, ServiceName, SERVICE_ALL_ACCESS);
			try
			{
				if (service == IntPtr.Zero)
					throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.",
						new Win32Exception(Marshal.GetLastWin32Error()));
				if (!action(service))
					throw new InvalidOperationException("Cannot " + verb + " " + ServiceName + " service on computer '.'.",
						new Win32Exception(Marshal.GetLastWin32Error()));
			}
			finally
			{
				CloseServiceHandle(service);
				CloseServiceHandle(manager);
			}
		}
	}
}
