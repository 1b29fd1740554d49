/*
 * Hosts a Windows Forms window that lists the Windows services described in UFServices.xml, shows
 * each one's live state, start type, account, executable and process ID, and lets the user start,
 * stop, pause or continue them one at a time or all together. The constructor loads the XML and
 * opens a Service Control Manager handle, and every later query reuses that handle through
 * OpenService, QueryServiceStatusEx and QueryServiceConfig. The tree on the left switches between
 * the service list and a one-row serial-number list. Changing, adding or deleting the serial
 * number reopens SerialNumForm and then restarts the UFNet service. A four-second timer re-reads
 * every listed row and re-derives which toolbar buttons are enabled.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Diagnostics;

namespace UFIDA.U8.Pub.UFServerMgr
{
	public class MainForm : System.Windows.Forms.Form
	{
		#region Native
		/// <summary>
		/// Managed copy of the native SERVICE_STATUS_PROCESS record. The nine int fields are in
		/// native order, so Marshal.PtrToStructure can fill it straight from the buffer that
		/// QueryServiceStatusEx writes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal class SERVICE_STATUS_PROCESS 
		{
			public int dwServiceType = 0;
			public int dwCurrentState = 0;
			public int dwControlsAccepted = 0;
			public int dwWin32ExitCode = 0;
			public int dwServiceSpecificExitCode = 0;
			public int dwCheckPoint = 0;
			public int dwWaitHint = 0;
			public int dwProcessId = 0;
			public int dwServiceFlags = 0;
		}

		/// <summary>
		/// Managed copy of the fixed part of the native QUERY_SERVICE_CONFIG record. The IntPtr
		/// fields point at strings that QueryServiceConfig writes into the same caller buffer after
		/// this fixed part, so they are read with Marshal.PtrToStringAuto.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal class QUERY_SERVICE_CONFIG
		{
			public int dwServiceType = 0;
			public int dwStartType = 0;
			public int dwErrorControl = 0;
			public IntPtr lpBinaryPathName = IntPtr.Zero;
			public IntPtr lpLoadOrderGroup = IntPtr.Zero;
			public int dwTagId = 0;
			public IntPtr lpDependencies = IntPtr.Zero;
			public IntPtr lpServiceStartName = IntPtr.Zero;
			public IntPtr lpDisplayName = IntPtr.Zero; 
		}

		/// <summary>
		/// Access rights for OpenSCManager and OpenService. The query rights are OR-ed together,
		/// for example 4 | 1 = 5, when a handle must serve both the status query and the config
		/// query.
		/// </summary>
		internal const int SC_MANAGER_ENUMERATE_SERVICE = 0x0004;
		internal const int SC_MANAGER_LOCK = 0x0008;
		internal const int SERVICE_QUERY_STATUS = 4;
		internal const int SERVICE_QUERY_CONFIG = 1;
		internal const int SERVICE_CHANGE_CONFIG = 2;
		/// <summary>
		/// Info level for QueryServiceStatusEx. Zero asks for the SERVICE_STATUS_PROCESS layout
		/// declared above.
		/// </summary>
		internal const int SC_STATUS_PROCESS_INFO = 0;
		internal const int ERROR_INSUFFICIENT_BUFFER = 122;
		internal const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
		/// <summary>
		/// Native dwCurrentState values. InitRes maps each one to display text in StateHash, and
		/// any other value is shown as unknown.
		/// </summary>
		internal const int SERVICE_STOPPED = 0x00000001;
		internal const int SERVICE_START_PENDING = 0x00000002;
		internal const int SERVICE_STOP_PENDING = 0x00000003;
		internal const int SERVICE_RUNNING = 0x00000004;
		internal const int SERVICE_CONTINUE_PENDING = 0x00000005;
		internal const int SERVICE_PAUSE_PENDING = 0x00000006;
		internal const int SERVICE_PAUSED = 0x00000007;
		/// <summary>
		/// Native dwStartType values. InitRes maps them to display text in ModelHash, and
		/// GetServiceStartMode compares results against SERVICE_DISABLED.
		/// </summary>
		internal const int SERVICE_BOOT_START = 0x00000000;
		internal const int SERVICE_SYSTEM_START = 0x00000001;
		internal const int SERVICE_AUTO_START = 0x00000002;
		internal const int SERVICE_DEMAND_START = 0x00000003;
		internal const int SERVICE_DISABLED = 0x00000004;
		internal const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
		/// <summary>
		/// Name of the service that the serial-number actions restart after the number changes.
		/// </summary>
		internal const string UFNET = "UFNet";
		internal const string U8DISPATCHSERVICE = "U8DispatchService";

		/// <summary>
		/// Returns IntPtr.Zero on failure. Because SetLastError is true, Marshal.GetLastWin32Error
		/// reads the cause afterwards.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern IntPtr OpenSCManager(string machineName, string databaseName, int access);

		/// <summary>
		/// Fills lpBuffer with a SERVICE_STATUS_PROCESS when InfoLevel is SC_STATUS_PROCESS_INFO.
		/// The callers pass a 1024-byte buffer.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern bool QueryServiceStatusEx(IntPtr serviceHandle, int InfoLevel, byte[] lpBuffer, int cbBufSize, out int pcbBytesNeeded);

		/// <summary>
		/// Fails with ERROR_INSUFFICIENT_BUFFER when cbBufSize is too small and reports the needed
		/// size in pcbBytesNeeded. The callers use that size to retry once.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern bool QueryServiceConfig(IntPtr serviceHandle, byte[] lpBuffer, int cbBufSize, out int pcbBytesNeeded);

		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern bool CloseServiceHandle(IntPtr handle);

		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern IntPtr OpenService(IntPtr databaseHandle, string serviceName, int access);

		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern bool ChangeServiceConfig(IntPtr databaseHandle, uint dwServiceType, 
			uint dwStartType, uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup,
			IntPtr lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword, 
			string lpDisplayName);

		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern IntPtr LockServiceDatabase(IntPtr databaseHandle);

		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		internal static extern bool UnlockServiceDatabase(IntPtr ScLock);

		/// <summary>
		/// Returns the calling thread's last Win32 error code. The config queries compare it with
		/// ERROR_INSUFFICIENT_BUFFER.
		/// </summary>
		[DllImport("Kernel32.dll")]
		internal static extern uint GetLastError();

		/// <summary>
		/// Native function that fills an 8-byte array. AddSerialNum treats a return value of 0 as
		/// success.
		/// </summary>
		[DllImport("UMiscell.dll")]
		internal static extern int GetDogID(byte[] szDogId);
		#endregion

		/// <summary>
		/// Resolves localized strings from the MainRes resources for captions, column headers,
		/// tooltips and the state and mode texts.
		/// </summary>
		private System.Resources.ResourceManager m_ResMgr;
		/// <summary>
		/// UFServices.xml, loaded once in the constructor. Each Service element has an ID
		/// attribute, which is the service name, plus attributes named after the language IDs, and
		/// description and StartAdvice children carrying the same language attributes.
		/// </summary>
		private XmlDocument m_dom; 
		/// <summary>
		/// One of zh-CN, zh-TW or en-US after InitRes runs. It is used as the attribute name when
		/// reading localized text from UFServices.xml, and it also picks the help file.
		/// </summary>
		private string langid;
		private Timer m_Timer;
		/// <summary>
		/// Service Control Manager handle opened in the constructor and shared by every OpenService
		/// call in this form. The finalizer closes it.
		/// </summary>
		private IntPtr m_SrvMgrHandle;
		/// <summary>
		/// Maps a native start type (0 to 4) to its display text. RefreshListViewItem and
		/// LoadServices use it for the mode column.
		/// </summary>
		private Hashtable ModelHash;
		/// <summary>
		/// Maps a native current-state code (1 to 7) to its display text for the status column.
		/// </summary>
		private Hashtable StateHash;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton tsBStart;
		private System.Windows.Forms.ToolStripButton tsBPause;
		private System.Windows.Forms.ToolStripButton tsBStop;
		private System.Windows.Forms.ToolStripButton tsBContinue;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton tsBRefresh;
		private System.Windows.Forms.ToolStripButton tsBProperty;
		private System.Windows.Forms.ToolStripButton tsBOutput;
		private System.Windows.Forms.ToolStripButton tsBHelp;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripComboBox tsCStatus;
		private System.Windows.Forms.ToolStripProgressBar tsPProgress;
		private System.Windows.Forms.TreeView TreeService;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListView ListService;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolStripLabel toolStripLabel1;
		private System.Windows.Forms.ToolStripLabel tsLStatus;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.ListView listNum;
		private System.Windows.Forms.ToolStripButton tsBNumProp;
		private System.Windows.Forms.ToolStripButton tsBNumAdd;
		private System.Windows.Forms.ToolStripButton tsBNumDelete;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton tsBStartAll;
		private System.Windows.Forms.ToolStripButton tsBStopAll;
		private System.Windows.Forms.ToolStripButton tsB64Repair;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem itemStartService;
		private System.Windows.Forms.ToolStripMenuItem itemStopService;
		private System.Windows.Forms.ToolStripMenuItem itemPauseService;
		private System.Windows.Forms.ToolStripMenuItem itemResumeService;
		private System.Windows.Forms.ToolStripSeparator itemSeparator1;
		private System.Windows.Forms.ToolStripMenuItem itemStartTask;
		private System.Windows.Forms.ToolStripMenuItem itemStopTask;
		private System.Windows.Forms.ToolStripSeparator itemSeparator2;
		private System.Windows.Forms.ToolStripMenuItem itemProperty;
		private System.Windows.Forms.HelpProvider helpProvider1;

		/// <summary>
		/// Exposes the start-type text table to other forms. ShowProperty passes this form to
		/// PropertyForm.
		/// </summary>
		public Hashtable ServiceModelHash
		{
			get
			{
				return ModelHash;
			}
		}

		/// <summary>
		/// Status filter for LoadServices. The value -1 shows every service, and otherwise only
		/// rows whose native dwCurrentState equals this value are shown.
		/// tsCStatus_SelectedIndexChanged sets it.
		/// </summary>
		private int m_ServiceState = -1;
		/// <summary>
		/// These are action codes for ControlService only, not native service states.
		/// </summary>
		internal const int SERVICE_START = 0;
		internal const int SERVICE_STOP = 1;
		internal const int SERVICE_PAUSE = 2;
		internal const int SERVICE_CONTINUE = 3;
		/// <summary>
		/// Names given to the ListView subitems in LoadServices so that RefreshListViewItem can
		/// find each cell by key instead of by position.
		/// </summary>
		private const string SERVICE_SUBITEMS_NAME = "Service_Name";
		private const string SERVICE_SUBITEMS_STATUS = "Service_Status";
		private const string SERVICE_SUBITEMS_DESC = "Service_Desc";
		private const string SERVICE_SUBITEMS_MODEL = "Service_Model";
		private const string SERVICE_SUBITEMS_ACCID = "Service_AccID";
		private const string SERVICE_SUBITEMS_APPFILE = "Service_Appfile";
		private const string SERVICE_SUBITEMS_PID = "Service_Pid";
		private const string SERVICE_SUBITEMS_ADVICE = "Service_Advice";
		/// <summary>
		/// Wait limit in minutes for every WaitForStatus call. new TimeSpan(0, 1, 0) is one minute.
		/// </summary>
		internal const int SERVICE_TIMEOUT = 1;
		/// <summary>
		/// The order of the setup calls matters. InitRes must run before LoadTreeData and the first
		/// LoadServices, because LoadServices needs langid and both lookup tables. LoadTreeData
		/// must run before the services node is looked up.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();

			m_ResMgr = new System.Resources.ResourceManager("UFIDA.U8.Pub.UFServerMgr.MainRes",this.GetType().Assembly);
			m_dom = new XmlDocument();
			// Throws if UFServices.xml is missing from the startup folder or is malformed, so the
			// form cannot be built.
			m_dom.Load(Application.StartupPath + "\\UFServices.xml");
			// Enumerate access is enough for OpenService to ask for per-service query rights. The
			// handle is kept for the lifetime of the form.
			m_SrvMgrHandle = OpenSCManager(null,null,SC_MANAGER_ENUMERATE_SERVICE);
			if(m_SrvMgrHandle == IntPtr.Zero) 
			{
				throw new System.ComponentModel.Win32Exception();
			}
  
			InitRes();
			InitControl();
			LoadTreeData();
			// Simulates a click on the services node to show and fill the service list. Setting
			// SelectedNode next raises AfterSelect, which runs the same handler again.
			TreeService_NodeMouseClick(TreeService,new TreeNodeMouseClickEventArgs(TreeService.Nodes[0].Nodes["services"],MouseButtons.Left,1,-1,-1));
			TreeService.SelectedNode = TreeService.Nodes[0].Nodes["services"];
			this.Text = m_ResMgr.GetString("StringCaption");
			this.SizeChanged += new EventHandler(MainForm_SizeChanged);
			// Polls every 4000 ms so the status, PID and other columns follow changes made outside
			// this window.
			m_Timer = new Timer();
			m_Timer.Interval = 4000;
			m_Timer.Tick += new EventHandler(m_Timer_Tick);            
			m_Timer.Start();
        }

        /// <summary>
        /// Runs on the UI thread. It refreshes every row of the service list and then re-derives
        /// the toolbar buttons from the selected service, or disables them when nothing is
        /// selected. It is skipped while the serial-number view is showing. Any exception is only
        /// written to the trace, so a single bad poll does not stop the timer.
        /// </summary>
        private void m_Timer_Tick(object sender, EventArgs e)
        {
			try
			{
				if (!ListService.Visible)
					return;

				foreach (ListViewItem item in ListService.Items)
				{
					RefreshListViewItem(item);
				}

				if (ListService.SelectedItems.Count > 0)
				{
					ServiceController service = new System.ServiceProcess.ServiceController(ListService.SelectedItems[0].Name);
					SetTsStatus(service);
					service.Close();
				}
				else
					SetTsStatus(null);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}
        }

		private void MainForm_SizeChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Wires the list, context menu and toolbar events, and builds the columns. The column
		/// order must match the order in which LoadServices adds subitems: item text, index, ID,
		/// name, description, status, mode, account, executable, PID and start advice.
		/// </summary>
		private void InitControl()
		{
			TreeService.ImageList = this.imageList1;
			TreeService.NodeMouseClick += new TreeNodeMouseClickEventHandler(TreeService_NodeMouseClick);
			TreeService.AfterSelect += new TreeViewEventHandler(TreeService_AfterSelect);

			ListService.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(ListService_ItemSelectionChanged);
			ListService.MouseDoubleClick += new MouseEventHandler(ListService_MouseDoubleClick);
			ListService.KeyPress += new KeyPressEventHandler(ListService_KeyPress);
			ListService.Enter +=new EventHandler(ListService_Enter);
            ListService.Leave += new EventHandler(ListService_Leave);
            ListService.FullRowSelect = true;
			ListService.Sorting = System.Windows.Forms.SortOrder.Ascending;
            ListService.View = View.Details; 
			ListService.MultiSelect	= false;
			ListService.ContextMenuStrip = contextMenuStrip1;
			// The zero-width first column holds the item text, which is never set. The visible
			// data starts at subitem 1.
			ListService.Columns.Add("",0,System.Windows.Forms.HorizontalAlignment.Left);
			// A width of -2 sizes each column to fit its header text.
			ListService.Columns.Add(m_ResMgr.GetString("StringIndex"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringID"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringName"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringDescription"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringStatus"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringMode"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringIdentity"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringExe"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringProcessID"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			ListService.Columns.Add(m_ResMgr.GetString("StringStartDesc"),-2,System.Windows.Forms.HorizontalAlignment.Left);

			// The context menu items reuse the toolbar logic. Their Click handlers forward a
			// synthetic ToolStripItemClickedEventArgs for the matching toolbar button.
			this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
			this.itemStopService.Click += new System.EventHandler(this.itemStopService_Click);
			this.itemStopService.Text = m_ResMgr.GetString("StringTsStop");
            this.itemStartService.Click += new System.EventHandler(this.itemStartService_Click);
			this.itemStartService.Text = m_ResMgr.GetString("StringTsStart");
			this.itemResumeService.Click += new System.EventHandler(this.itemResumeService_Click);
			this.itemResumeService.Text = m_ResMgr.GetString("StringTsContinue");
			this.itemPauseService.Click += new System.EventHandler(this.itemPauseService_Click);
			this.itemPauseService.Text = m_ResMgr.GetString("StringTsPause");
			this.itemProperty.Click += new System.EventHandler(this.itemProperty_Click);
			this.itemProperty.Text = m_ResMgr.GetString("StringTsProperty");

			// The serial-number list shows one zero-width column and then an index column and a
			// serial-number column, matching what LoadSerialNum adds.
			listNum.MouseDoubleClick +=new MouseEventHandler(listNum_MouseDoubleClick);
			listNum.KeyPress += new KeyPressEventHandler(listNum_KeyPress);
			listNum.FullRowSelect = true;
			listNum.Sorting = System.Windows.Forms.SortOrder.Ascending;
			listNum.View = View.Details;
			listNum.MultiSelect	= false;
			listNum.Columns.Add("",0,System.Windows.Forms.HorizontalAlignment.Left);
			listNum.Columns.Add(m_ResMgr.GetString("StringIndex"),-2,System.Windows.Forms.HorizontalAlignment.Left);
			listNum.Columns.Add(m_ResMgr.GetString("StringSerialNum"),-2,System.Windows.Forms.HorizontalAlignment.Left);

			// The progress bar stays hidden, because nothing in this form shows it again.
			toolStrip.Items["tsPProgress"].Visible = false;
			// The filter combo indexes map to filters in tsCStatus_SelectedIndexChanged: 0 is all
			// (empty text), 1 is running, 2 is stopped and 3 is paused.
			this.tsCStatus.Items.Add("");
			this.tsCStatus.Items.Add(m_ResMgr.GetString("StringRunning"));
			this.tsCStatus.Items.Add(m_ResMgr.GetString("StringStopped"));
			this.tsCStatus.Items.Add(m_ResMgr.GetString("StringPause"));
			this.tsCStatus.SelectedIndex = 0;
			this.tsBStart.ToolTipText = m_ResMgr.GetString("StringTsStart");
			this.tsBStop.ToolTipText = m_ResMgr.GetString("StringTsStop");
			this.tsBContinue.ToolTipText = m_ResMgr.GetString("StringTsContinue");
			this.tsBPause.ToolTipText = m_ResMgr.GetString("StringTsPause");
			this.tsBRefresh.ToolTipText = m_ResMgr.GetString("StringTsRefresh");
			this.tsBOutput.ToolTipText = m_ResMgr.GetString("StringTsOutput");
			this.tsBProperty.ToolTipText = m_ResMgr.GetString("StringTsProperty");
			this.tsLStatus.Text = m_ResMgr.GetString("StringStatus");
			this.tsLStatus.ToolTipText = m_ResMgr.GetString("StringStatus");
			toolStrip.ItemClicked +=new ToolStripItemClickedEventHandler(toolStrip_ItemClicked);
			tsCStatus.SelectedIndexChanged +=new System.EventHandler(this.tsCStatus_SelectedIndexChanged);
			tsBNumAdd.ToolTipText = m_ResMgr.GetString("StringNumAdd");
			tsBNumDelete.ToolTipText = m_ResMgr.GetString("StringNumDelete");
			tsBNumProp.ToolTipText = m_ResMgr.GetString("StringNumEdit");
			tsBStartAll.ToolTipText = m_ResMgr.GetString("StringStartAll");
			tsBStopAll.ToolTipText = m_ResMgr.GetString("StringStopAll");
			tsB64Repair.Text = m_ResMgr.GetString("String64Repair");
			tsB64Repair.ToolTipText = m_ResMgr.GetString("String64Tooltip");

			// The repair button gets its localized text here but starts out hidden.
			this.tsB64Repair.Visible = false;
		}

        /// <summary>
        /// Forwards to toolStrip_ItemClicked as if tsBProperty had been clicked, so the menu and
        /// the toolbar share one code path and one error handler.
        /// </summary>
        private void itemProperty_Click(object sender, EventArgs e)
        {
            this.toolStrip_ItemClicked(sender, new ToolStripItemClickedEventArgs(tsBProperty));
        }

		private void itemPauseService_Click(object sender, EventArgs e)
		{
			this.toolStrip_ItemClicked(sender, new ToolStripItemClickedEventArgs(tsBPause));
		}

		private void itemResumeService_Click(object sender, EventArgs e)
        {
            this.toolStrip_ItemClicked(sender, new ToolStripItemClickedEventArgs(tsBContinue));
		}

		private void itemStartService_Click(object sender, EventArgs e)
        {
            this.toolStrip_ItemClicked(sender, new ToolStripItemClickedEventArgs(tsBStart));
        }

		private void itemStopService_Click(object sender, EventArgs e)
        {
            this.toolStrip_ItemClicked(sender, new ToolStripItemClickedEventArgs(tsBStop));
		}

		/// <summary>
		/// Enables the context menu items from the live state of the selected service, using the
		/// same rules as SetTsStatus. With no selection the menu does not open at all. The task
		/// items and their separator are always hidden.
		/// </summary>
		private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (ListService.SelectedItems.Count == 0)
			{
				e.Cancel = true;
				return;
			}

			ServiceController serviceController = new ServiceController(ListService.SelectedItems[0].Name);

			this.itemStartTask.Visible = false;
			this.itemStopTask.Visible = false;
			this.itemSeparator2.Visible = false;
			// A disabled service, or one that is not installed (GetServiceStartMode reports that
			// as disabled), may only be stopped, and only while it is running or paused.
			if (this.GetServiceStartMode(serviceController) == SERVICE_DISABLED)
			{
				this.itemStartService.Enabled = false;
                this.itemPauseService.Enabled = false;
                this.itemResumeService.Enabled = false;
				this.itemStartTask.Enabled = false;
				this.itemStopTask.Enabled = false;
                if (serviceController.Status == ServiceControllerStatus.Running
                    || serviceController.Status == ServiceControllerStatus.Paused)
                {
                    this.itemStopService.Enabled = true;
                }
                else
                {
                    this.itemStopService.Enabled = false;
                }
                return;
			}

			// Only the Running, Paused and Stopped states enable anything. Pending states fall
			// through to default, which disables all four actions until a later refresh.
			switch(serviceController.Status) 
			{
				case ( ServiceControllerStatus.Running ):
					this.itemStartService.Enabled = false;
					this.itemStopService.Enabled = true;
					this.itemResumeService.Enabled = false;
					if(serviceController.CanPauseAndContinue == true ) 
					{
						this.itemPauseService.Enabled = true;
					}
					else 
					{
						this.itemPauseService.Enabled = false;                   
					}
					break;
				case ( ServiceControllerStatus.Paused ):
					this.itemStartService.Enabled = false; 
					this.itemStopService.Enabled = true ;
					this.itemResumeService.Enabled = true;
					this.itemPauseService.Enabled = false ;
					break;
				case ( ServiceControllerStatus.Stopped):
					this.itemStartService.Enabled = true; 
					this.itemStopService.Enabled = false ;
					this.itemResumeService.Enabled = false;
					this.itemPauseService.Enabled = false;                   
					break;
				default:
                    this.itemStartService.Enabled = false;
                    this.itemStopService.Enabled = false;
                    this.itemResumeService.Enabled = false;
                    this.itemPauseService.Enabled = false;
                    break;
			}
		}

		/// <summary>
		/// Sends "ServiceCtrl U8TaskService StartTask &lt;name&gt;" to a hidden cmd.exe, using the
		/// clicked item's Name as the task name.
		/// </summary>
		private void item_StartClick(object sender, EventArgs e)
        {           
            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
            {
                return;
            }
            // The name is pasted into a cmd.exe command line, so any name that contains one of
            // these operator, quote, percent or line-break characters is ignored rather than run.
            if (item.Name.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) >= 0)
            {
                return;
            }

            string cmdText = @"ServiceCtrl U8TaskService StartTask " + item.Name;

            Process process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.Start();
            // The command and then "exit" are written to cmd's standard input. Reading standard
            // output to the end blocks until cmd has finished and closed its output.
            process.StandardInput.WriteLine(cmdText);
            process.StandardInput.WriteLine("exit");
            process.StandardOutput.ReadToEnd();
            process.Close();
        }

        /// <summary>
        /// Same as item_StartClick, except that the StopTask command is sent. Names containing
        /// cmd.exe metacharacters are ignored in the same way.
        /// </summary>
        private void item_StopClick(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (item == null)
            {
                return;
            }
            if (item.Name.IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%', '\r', '\n' }) >= 0)
            {
                return;
            }

            string cmdText = @"ServiceCtrl U8TaskService StopTask " + item.Name;

            Process process = new Process(); 

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.FileName = "cmd.exe";
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.StandardInput.WriteLine(cmdText);
            process.StandardInput.WriteLine("exit");
            process.StandardOutput.ReadToEnd();
            process.Close();
        }

		/// <summary>
		/// Any key pressed in the serial-number list opens the editor, not only Enter.
		/// </summary>
		private void listNum_KeyPress(object sender, KeyPressEventArgs e)
		{
			EditSerialNum();
		}

		private void listNum_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			EditSerialNum();
		}

		/// <summary>
		/// Character 13 is Enter. Only Enter opens the property dialog from the service list.
		/// </summary>
		private void ListService_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == 13)
				ShowProperty();
		}

		private void ListService_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			ShowProperty();
		}

		/// <summary>
		/// Runs only for the newly selected item. It updates the toolbar and re-reads that one row
		/// so the user sees current values right away.
		/// </summary>
		private void ListService_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if (e.IsSelected)
			{
				ServiceController service = new System.ServiceProcess.ServiceController(e.Item.Name);
				SetTsStatus(service);
				RefreshListViewItem(e.Item);
				service.Close();
			}
		}

		/// <summary>
		/// Re-reads one service list row in place: the localized name and description from the XML,
		/// then the state and process ID from QueryServiceStatusEx, and the start type, account and
		/// executable from QueryServiceConfig. If the service is no longer in the XML, the whole
		/// list is rebuilt instead. If the service is not installed, the row is left unchanged
		/// after its name and description are updated.
		/// </summary>
		private void RefreshListViewItem(ListViewItem item)
		{
			if (item == null)
				return;

			string serviceID = item.Name;
			// XPath lookup by the item's Name, which LoadServices set to the Service ID attribute.
			XmlNode serviceNode = m_dom.SelectSingleNode("//Service[@ID='" + item.Name + "']");

			if (serviceNode == null)
            {
                LoadServices();
				SetTsStatus(null);
				return;                               
            }

			// The subitems are found by the names LoadServices gave them, so this only works on
			// rows that LoadServices built.
			item.SubItems[MainForm.SERVICE_SUBITEMS_NAME].Text = serviceNode.Attributes.GetNamedItem(langid).InnerText;
			XmlNode node = serviceNode.SelectSingleNode("description");
			item.SubItems[MainForm.SERVICE_SUBITEMS_DESC].Text = node.Attributes.GetNamedItem(langid).InnerText;
			// Opens the service with both query rights through the shared SCM handle. The handle
			// is closed again after the two queries.
			IntPtr serviceHandle = OpenService(m_SrvMgrHandle,serviceID,SERVICE_QUERY_STATUS |SERVICE_QUERY_CONFIG);
			if(serviceHandle == IntPtr.Zero)
			{
				// A service listed in the XML but not installed is not an error. The row simply
				// keeps its earlier values.
				if (Marshal.GetLastWin32Error() == ERROR_SERVICE_DOES_NOT_EXIST)
					return;
				else
					throw new System.ComponentModel.Win32Exception();
			}

			SERVICE_STATUS_PROCESS ssp = new SERVICE_STATUS_PROCESS();
			byte[] buffer = new byte[1024];
			int needBytes;
			// Pins the buffer so that its address, taken below with AddrOfPinnedObject, stays
			// valid while the bytes are copied into the class.
			GCHandle gchandle1 = GCHandle.Alloc(buffer,GCHandleType.Pinned);
			try 
			{
				if(!QueryServiceStatusEx(serviceHandle, SC_STATUS_PROCESS_INFO, buffer, 1024, out needBytes)) 
				{
					throw new System.ComponentModel.Win32Exception();
				}

				// Copies the leading bytes of the buffer into ssp. This needs the field layout of
				// SERVICE_STATUS_PROCESS declared above.
				Marshal.PtrToStructure(gchandle1.AddrOfPinnedObject(),ssp);
			}
			finally 
			{
				gchandle1.Free();
			}

			QUERY_SERVICE_CONFIG qsc = new QUERY_SERVICE_CONFIG();
			byte[] cfgBuffer = new byte[1024];
			GCHandle gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
			try 
			{
				if(!QueryServiceConfig(serviceHandle, cfgBuffer, 1024, out needBytes)) 
				{
					// On ERROR_INSUFFICIENT_BUFFER the buffer is replaced with one of exactly
					// needBytes, pinned again, and the query is repeated once. For example, a
					// reported size of 1200 gives a new 1200-byte buffer. Any other error throws.
					if (GetLastError()==ERROR_INSUFFICIENT_BUFFER) 
					{
						gchandle2.Free();
						cfgBuffer = new byte[needBytes];
						gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
						QueryServiceConfig(serviceHandle, cfgBuffer, needBytes, out needBytes);
					}
					else 
					{
						throw new System.ComponentModel.Win32Exception();
					}
				}
				// Copies the fixed part of the record. Its pointer fields point into cfgBuffer
				// itself.
				Marshal.PtrToStructure(gchandle2.AddrOfPinnedObject(),qsc);
			}
			finally 
			{
				gchandle2.Free();
			}

			// close service handle
			CloseServiceHandle(serviceHandle);

			// State codes outside 1 to 7 show the localized unknown text instead of throwing.
			if (this.StateHash.Contains(ssp.dwCurrentState))
			{
				item.SubItems[MainForm.SERVICE_SUBITEMS_STATUS].Text = this.StateHash[ssp.dwCurrentState].ToString();
			}
			else
			{
				item.SubItems[MainForm.SERVICE_SUBITEMS_STATUS].Text = m_ResMgr.GetString("StringUnknown");
			}

			if (this.ModelHash.Contains(qsc.dwStartType))
			{
				item.SubItems[MainForm.SERVICE_SUBITEMS_MODEL].Text = this.ModelHash[qsc.dwStartType].ToString();
			}
			else
			{
				item.SubItems[MainForm.SERVICE_SUBITEMS_MODEL].Text = m_ResMgr.GetString("StringUnknown");
			}

			// The account name and binary path are read through the string pointers copied into
			// qsc.
			string username = Marshal.PtrToStringAuto(qsc.lpServiceStartName);
			item.SubItems[MainForm.SERVICE_SUBITEMS_ACCID].Text = username;

			// One leading quote and one trailing quote are removed. For example, "C:\a b\svc.exe"
			// becomes C:\a b\svc.exe. A path that has arguments after the closing quote keeps its
			// trailing text, and its leading quote is still removed.
			string exefilename = Marshal.PtrToStringAuto(qsc.lpBinaryPathName);
			if(exefilename.StartsWith("\""))
				exefilename = exefilename.Remove(0,1);
			if(exefilename.EndsWith("\""))
				exefilename = exefilename.Substring(0,exefilename.Length-1);
			item.SubItems[MainForm.SERVICE_SUBITEMS_APPFILE].Text = exefilename;
			item.SubItems[MainForm.SERVICE_SUBITEMS_PID].Text = ssp.dwProcessId.ToString();
		}

		/// <summary>
		/// Sets the Enabled state of the start, stop, continue, pause and property buttons from a
		/// service's current state. Passing null disables all five, which the callers do after a
		/// reload or when nothing is selected.
		/// </summary>
		private void SetTsStatus(ServiceController service)
		{
			if(service == null)
			{
				this.toolStrip.Items["tsBStart"].Enabled = false;
				this.toolStrip.Items["tsBStop"].Enabled = false;
				this.toolStrip.Items["tsBContinue"].Enabled = false;
				this.toolStrip.Items["tsBPause"].Enabled = false;
				this.toolStrip.Items["tsBProperty"].Enabled = false;
				return;
			}

			// A disabled or uninstalled service keeps the property button and may only be stopped
			// while it is running or paused. Start, pause and continue stay off.
			if (this.GetServiceStartMode(service) == SERVICE_DISABLED)
			{
				this.toolStrip.Items["tsBStart"].Enabled = false;
				this.toolStrip.Items["tsBContinue"].Enabled = false;
				this.toolStrip.Items["tsBPause"].Enabled = false;
				this.toolStrip.Items["tsBProperty"].Enabled = true;
                if (service.Status == ServiceControllerStatus.Running
                    || service.Status == ServiceControllerStatus.Paused)
                {
                    this.toolStrip.Items["tsBStop"].Enabled = true;
                }
                else
                {
                    this.toolStrip.Items["tsBStop"].Enabled = false;
                }
				return;
			}

			// Pause is enabled only while the service is running and reports CanPauseAndContinue.
			// Continue is enabled only while it is paused. Any pending state leaves only the
			// property button enabled.
			switch(service.Status) 
			{
				case ( ServiceControllerStatus.Running ):
					this.toolStrip.Items["tsBStart"].Enabled = false;
					this.toolStrip.Items["tsBStop"].Enabled = true;
					this.toolStrip.Items["tsBContinue"].Enabled = false;
					if(service.CanPauseAndContinue == true ) 
					{
						this.toolStrip.Items["tsBPause"].Enabled = true;
					}
					else 
					{
						this.toolStrip.Items["tsBPause"].Enabled = false;                   
					}
					this.toolStrip.Items["tsBProperty"].Enabled = true;
					break;
				case ( ServiceControllerStatus.Paused ):
					this.toolStrip.Items["tsBStart"].Enabled = false;
					this.toolStrip.Items["tsBStop"].Enabled = true ;
					this.toolStrip.Items["tsBContinue"].Enabled = true;
					this.toolStrip.Items["tsBPause"].Enabled = false ;
					this.toolStrip.Items["tsBProperty"].Enabled = true;
					break;
				case ( ServiceControllerStatus.Stopped):
					this.toolStrip.Items["tsBStart"].Enabled = true;
					this.toolStrip.Items["tsBStop"].Enabled = false ;
					this.toolStrip.Items["tsBContinue"].Enabled = false;
					this.toolStrip.Items["tsBPause"].Enabled = false;                   
					this.toolStrip.Items["tsBProperty"].Enabled = true;
					break;
				default:
					this.toolStrip.Items["tsBStart"].Enabled = false;
					this.toolStrip.Items["tsBStop"].Enabled = false;
					this.toolStrip.Items["tsBContinue"].Enabled = false;
					this.toolStrip.Items["tsBPause"].Enabled = false;                   
					this.toolStrip.Items["tsBProperty"].Enabled = true;
					break;
			}
		}

		/// <summary>
		/// Returns the native start type (0 to 4) of the service by querying its configuration
		/// through the shared SCM handle. A service that is not installed returns SERVICE_DISABLED
		/// (4), so every caller treats it like a disabled service. Other open failures throw a
		/// Win32Exception.
		/// </summary>
		private int GetServiceStartMode(ServiceController service)
		{
			IntPtr serviceHandle = OpenService(m_SrvMgrHandle, service.ServiceName, SERVICE_QUERY_STATUS | SERVICE_QUERY_CONFIG);
			if(serviceHandle == IntPtr.Zero) 
			{
				if(Marshal.GetLastWin32Error()==ERROR_SERVICE_DOES_NOT_EXIST) 
				{
					return MainForm.SERVICE_DISABLED;
				}
				else 
				{
					throw new System.ComponentModel.Win32Exception();
				}

			}

			QUERY_SERVICE_CONFIG qsc = new QUERY_SERVICE_CONFIG();
			byte[] cfgBuffer = new byte[1024];
			int needBytes;
			GCHandle gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
			try 
			{
				// Uses the same grow-once retry as RefreshListViewItem: on
				// ERROR_INSUFFICIENT_BUFFER the buffer is resized to needBytes and the query is
				// run again.
				if(!QueryServiceConfig(serviceHandle, cfgBuffer, 1024, out needBytes)) 
				{
					if (GetLastError()==ERROR_INSUFFICIENT_BUFFER) 
					{
						gchandle2.Free();
						cfgBuffer = new byte[needBytes];
						gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
						QueryServiceConfig(serviceHandle, cfgBuffer, needBytes, out needBytes);
					}
					else 
					{
						throw new System.ComponentModel.Win32Exception();
					}
				}
				Marshal.PtrToStructure(gchandle2.AddrOfPinnedObject(),qsc);
			}
			finally 
			{
				gchandle2.Free();
			}

			CloseServiceHandle(serviceHandle);
			// The handle has already been closed. Only the copied start type is returned.
			return qsc.dwStartType;
		}

		/// <summary>
		/// When focus comes back to the list, the toolbar is re-derived from the selected row,
		/// undoing the disabling done in ListService_Leave.
		/// </summary>
		private void ListService_Enter(object sender, EventArgs e)
		{
			if (ListService.SelectedItems.Count > 0)
			{
				ServiceController service = new System.ServiceProcess.ServiceController(ListService.SelectedItems[0].Name);
				SetTsStatus(service);
				service.Close();
			}
		}

        /// <summary>
        /// Disables the single-service buttons while the service list does not have focus.
        /// ListService_Enter turns them back on.
        /// </summary>
        private void ListService_Leave(object sender, EventArgs e)
        {
            this.toolStrip.Items["tsBStart"].Enabled = false;
            this.toolStrip.Items["tsBStop"].Enabled = false;
            this.toolStrip.Items["tsBContinue"].Enabled = false;
            this.toolStrip.Items["tsBPause"].Enabled = false;
            this.toolStrip.Items["tsBProperty"].Enabled = false;

        }

		/// <summary>
		/// Turns the combo index into the filter stored in m_ServiceState, then rebuilds the list
		/// and clears the toolbar state. ServiceControllerStatus values equal the native codes
		/// (Stopped 1, Running 4, Paused 7), so LoadServices can compare them directly with
		/// dwCurrentState.
		/// </summary>
		private void tsCStatus_SelectedIndexChanged(object sender, EventArgs e)
		{
			switch (this.tsCStatus.SelectedIndex)
			{
				case 0:
					m_ServiceState = -1;
					break;
				case 1:
					m_ServiceState = (int) System.ServiceProcess.ServiceControllerStatus.Running;
					break;
				case 2:
					m_ServiceState = (int) System.ServiceProcess.ServiceControllerStatus.Stopped;
					break;
				case 3:
					m_ServiceState = (int) System.ServiceProcess.ServiceControllerStatus.Paused;
					break;
			}
			LoadServices();
			SetTsStatus(null);
		}

		/// <summary>
		/// Central dispatcher for the toolbar and the forwarded context menu clicks, switching on
		/// the clicked item's Name. Any exception resets the cursor and is shown in a warning box
		/// with the exception's Source as its title.
		/// </summary>
		private void toolStrip_ItemClicked(object sender,ToolStripItemClickedEventArgs e)
		{
			try 
			{
				switch (e.ClickedItem.Name)
				{
					case "tsBRefresh":
						this.Cursor = Cursors.WaitCursor;
						if (ListService.Visible)
						{
							LoadServices();
							SetTsStatus(null);
						}
						else
						{
							LoadSerialNum();
						}
						this.Cursor = Cursors.Default;
						break;
					case "tsBStart":
						this.Cursor = Cursors.WaitCursor;
						// The single-service actions use the first selected row. MultiSelect is
						// false, so there is at most one. With no selection the indexer throws,
						// and the catch below reports it.
						ControlService(ListService.SelectedItems[0].Name,SERVICE_START);
						RefreshListViewItem(ListService.SelectedItems[0]);
						this.Cursor = Cursors.Default;
						break;
					case "tsBPause":
						this.Cursor = Cursors.WaitCursor;
						ControlService(ListService.SelectedItems[0].Name,SERVICE_PAUSE);
						RefreshListViewItem(ListService.SelectedItems[0]);
						this.Cursor = Cursors.Default;
						break;
					case "tsBStop":
						this.Cursor = Cursors.WaitCursor;
						ControlService(ListService.SelectedItems[0].Name,SERVICE_STOP);
						RefreshListViewItem(ListService.SelectedItems[0]);
						this.Cursor = Cursors.Default;
						break;
					case "tsBContinue":
						this.Cursor = Cursors.WaitCursor;
						ControlService(ListService.SelectedItems[0].Name,SERVICE_CONTINUE);
						RefreshListViewItem(ListService.SelectedItems[0]);
						this.Cursor = Cursors.Default;
						break;
					case "tsBProperty":
						ShowProperty();
						break;
					case "tsBOutput":
						OutputList();
						break;
					case "tsBNumAdd":
						AddSerialNum();
						break;
					case "tsBNumDelete":
						DeleteSerialNum();
						break;
					case "tsBNumProp":
						EditSerialNum();
						break;
					case "tsBStartAll":
						StartAllService();
						break;
					case "tsBStopAll":
						StopAllService();
						break;
					case "tsBHelp":
                        // Sends a simulated F1 key press so that the HelpProvider configured in
                        // InitRes opens the help file.
                        System.Windows.Forms.SendKeys.Send("{F1}");
						break;
				}
			}
			catch( Exception ex ) 
			{
				// A failure in the middle of an action leaves the wait cursor on, so it is reset
				// here before the message is shown.
				this.Cursor = Cursors.Default;
				MessageBox.Show(ex.Message,ex.Source,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Starts each row of the service list in order and refreshes it. Only the rows that pass
		/// the current status filter are touched. ControlService reports a timeout itself and moves
		/// on, but any other exception ends the loop and reaches the dispatcher's error box.
		/// </summary>
		private void StartAllService()
		{
			this.Cursor = Cursors.WaitCursor;
			foreach (ListViewItem item in ListService.Items)
			{
				ControlService(item.Name, SERVICE_START);
				RefreshListViewItem(item);
			}
			SetTsStatus(null);
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Stops each listed row in order, with the same filter and error behaviour as
		/// StartAllService.
		/// </summary>
		private void StopAllService()
		{
			this.Cursor = Cursors.WaitCursor;
			foreach (ListViewItem item in ListService.Items)
			{
				ControlService(item.Name, SERVICE_STOP);
				RefreshListViewItem(item);
			}
			SetTsStatus(null);
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Opens SerialNumForm to add a serial number, pre-filled from GetDogID when that call
		/// succeeds. After the dialog is confirmed, the list is reloaded and UFNet is restarted so
		/// that it picks up the change.
		/// </summary>
		private void AddSerialNum()
		{
			string SerialNum = "";
			byte[] szDogID= new byte[8];
			try
			{
				// On success the 8 bytes become 16 uppercase hex digits, two per byte in array
				// order. For example, bytes 0x01, 0xAB, 0x00 and so on give "01AB00...". A nonzero
				// return, or an exception such as a missing DLL, leaves the field empty.
				if (GetDogID(szDogID) == 0)
					SerialNum = String.Format("{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}{5:X02}{6:X02}{7:X02}"
						,szDogID[0]
						,szDogID[1]
						,szDogID[2]
						,szDogID[3]
						,szDogID[4]
						,szDogID[5]
						,szDogID[6]
						,szDogID[7]);				   
			}
			catch (Exception)
			{
				SerialNum = "";
			}
			SerialNumForm f = new SerialNumForm(SerialNum);
			if (f.ShowDialog() == DialogResult.Cancel)
				return;
			LoadSerialNum();
			// 重启服务
			this.Cursor = Cursors.WaitCursor;
			System.ServiceProcess.ServiceController s = new System.ServiceProcess.ServiceController(MainForm.UFNET);
			// UFNET is restarted only when it can be stopped. Each wait gives up after one minute
			// with a TimeoutException, which the toolbar shows.
			if (s.CanStop)
			{
				s.Stop();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, SERVICE_TIMEOUT, 0));
				s.Start();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));
			}
			s.Close();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Deletes the selected serial number, or the first one if none is selected. With an empty
		/// list it does nothing. A first prompt confirms the number, and if UFNet can be stopped a
		/// second prompt confirms the restart. Cancelling either prompt aborts before anything is
		/// deleted.
		/// </summary>
		private void DeleteSerialNum()
		{
			string SerialNum = "";
			if (listNum.SelectedItems.Count == 0)
			{
				if (listNum.Items.Count > 0)
				{
					SerialNum = listNum.Items[0].SubItems["SerialNum"].Text;
				}
				else
				{
					return;
				}
			}
			else
			{
				SerialNum = listNum.SelectedItems[0].SubItems["SerialNum"].Text;
			}
			if (MessageBox.Show(m_ResMgr.GetString("StringNumD") + SerialNum + "?",
				m_ResMgr.GetString("StringNum"),MessageBoxButtons.OKCancel,MessageBoxIcon.Question) == DialogResult.Cancel)
				return;
			System.ServiceProcess.ServiceController s = new System.ServiceProcess.ServiceController(MainForm.UFNET);
			if (s.CanStop)
			{
				if (MessageBox.Show(m_ResMgr.GetString("StringSerReStart"),
					m_ResMgr.GetString("StringNum"),MessageBoxButtons.OKCancel,MessageBoxIcon.Question) == DialogResult.Cancel)
					return;
			}
			this.Cursor = Cursors.WaitCursor;
			// The deletion happens only after both confirmations. The list is then reloaded before
			// the restart, so the view already reflects the change.
			SerialNumForm.DeleteSerialNum();
			LoadSerialNum();
			// 重启服务
			if (s.CanStop)
			{
				s.Stop();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, SERVICE_TIMEOUT, 0));
				s.Start();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));
			}
			s.Close();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Fills the serial-number list from SerialNumForm.GetNumList. Each key becomes the item
		/// name and each value becomes the SerialNum cell. The index column counts up from 1 in the
		/// Hashtable's enumeration order, which is unspecified.
		/// </summary>
		private void LoadSNumList()
		{
			listNum.Items.Clear();
			Hashtable h = SerialNumForm.GetNumList();
			int count = 1;
			foreach( object o in h.Keys)
			{
				ListViewItem item = new ListViewItem();
				item.Name = o.ToString();
				item.SubItems.Add(count.ToString());
				count++;
				item.SubItems.Add(h[o].ToString()).Name = "SerialNum";
				listNum.Items.Add(item);
			}
		}

		/// <summary>
		/// Shows the single value from SerialNumForm.GetSerialNum as row 1. An empty string leaves
		/// the list empty. The cell is named SerialNum so the edit and delete actions can find it.
		/// </summary>
		private void LoadSerialNum()
		{
			listNum.Items.Clear();
			string s = SerialNumForm.GetSerialNum();
			if (s == "")
				return ;
			ListViewItem item = new ListViewItem();
			item.Name = s;
			item.SubItems.Add("1");
			item.SubItems.Add(s).Name = "SerialNum";
			listNum.Items.Add(item);
		}

		/// <summary>
		/// Opens SerialNumForm on the selected number, or on the first one if none is selected,
		/// passing an empty string first and the current number second. Confirming the dialog
		/// reloads the list and restarts UFNet when it can be stopped. With an empty list nothing
		/// happens.
		/// </summary>
		private void EditSerialNum()
		{
			string oldNum ="";
			string num="";
			if (listNum.SelectedItems.Count > 0)
			{
				num = listNum.SelectedItems[0].SubItems["SerialNum"].Text;
			}
			else if (listNum.Items.Count > 0)
			{
				num = listNum.Items[0].SubItems["SerialNum"].Text;
			}
			else
			{
				return;
			}
			SerialNumForm f = new SerialNumForm(oldNum,num);
			if (f.ShowDialog() == DialogResult.Cancel)
				return;
			this.Cursor = Cursors.WaitCursor;
			LoadSerialNum();
			// 重启服务
			System.ServiceProcess.ServiceController s = new System.ServiceProcess.ServiceController(MainForm.UFNET);
			if (s.CanStop)
			{
				s.Stop();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, SERVICE_TIMEOUT, 0));
				s.Start();
				s.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));
			}
			s.Close();
			this.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Opens PropertyForm modally with the selected service's Service element as XML text and
		/// this form as its owner. Afterwards it re-reads the row and the toolbar, because the
		/// dialog may have changed the service. A missing XML node or any other failure is shown in
		/// a warning box.
		/// </summary>
		private void ShowProperty()
		{
			try
			{
				if (ListService.SelectedItems.Count > 0)
				{
					PropertyForm f = new PropertyForm(m_dom.SelectSingleNode("//Service[@ID='" + ListService.SelectedItems[0].Name + "']").OuterXml, this);
					f.ShowDialog();
					RefreshListViewItem(ListService.SelectedItems[0]);

					ServiceController service = new System.ServiceProcess.ServiceController(ListService.SelectedItems[0].Name);
					SetTsStatus(service);
					service.Close();
				}
			}
			catch( Exception ex ) 
			{
				MessageBox.Show(ex.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Exports the service list as comma-separated text, one line per visible row, to a file
		/// the user chooses. Cancelling the dialog writes nothing.
		/// </summary>
		private void OutputList()
		{
			this.saveFileDialog1.Filter = m_ResMgr.GetString("StringTextFile") + "(*.txt)|*.txt";
			this.saveFileDialog1.FileName = "ServiceList";
			if (this.saveFileDialog1.ShowDialog() == DialogResult.Cancel)
				return;
			StreamWriter sw = new StreamWriter(this.saveFileDialog1.FileName);
			try
			{
				for (int i = 0; i < ListService.Items.Count; i ++)
				{
					ListViewItem li = ListService.Items[i];
					string s = "";
					// Starts at subitem 1 so the empty item text is skipped. The trailing comma is
					// then cut off, so cells "1", "Svc" and "Running" become "1,Svc,Running".
					for (int j = 1; j < li.SubItems.Count; j ++)
					{
						s = s + li.SubItems[j].Text + ",";
					}
					s = s.Substring(0,s.Length - 1);
					sw.WriteLine(s);
				}
			}
			finally
			{
				sw.Close();
			}
			MessageBox.Show(m_ResMgr.GetString("StringOutputSuccess"),
				m_ResMgr.GetString("StringCaption"),MessageBoxButtons.OK,MessageBoxIcon.Information);
		}

		/// <summary>
		/// Performs one action code (SERVICE_START, SERVICE_STOP, SERVICE_PAUSE or
		/// SERVICE_CONTINUE) on the named service. Each action runs only from its matching state,
		/// for example stop only from Running or Paused, and otherwise just refreshes the toolbar.
		/// Every wait is limited to SERVICE_TIMEOUT minutes, and a timeout is reported in a message
		/// box rather than thrown to the caller.
		/// </summary>
		private void ControlService(string ServiceName, int ServiceAction)
		{
			ServiceController service = new ServiceController(ServiceName);
			
			// A disabled or uninstalled service that is not running or paused is left alone apart
			// from a toolbar refresh. One that is still running or paused passes through, so it
			// can still be stopped.
			if (this.GetServiceStartMode(service) == SERVICE_DISABLED)
			{
				if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.Paused)
				{
					SetTsStatus(service);
					service.Close();
					return;
				}
			}

			service.Close();

			try 
			{
				switch (ServiceAction)
				{
					case SERVICE_START:
						if (service.Status == ServiceControllerStatus.Stopped)
						{
							service.Start();
							service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));

							// workerservice
							if (string.Compare(service.ServiceName, "U8WebPool", true) == 0)
							{
								// Starting this pool service also starts every stopped service
								// whose name begins with the worker prefix, one at a time, waiting
								// for each to reach Running. Each enumerated controller is closed
								// whether or not it was started.
								foreach (var sc in ServiceController.GetServices())
								{
									if (sc.ServiceName.StartsWith("U8WorkerService") 
										&& sc.Status == ServiceControllerStatus.Stopped)
									{
										sc.Start();
										sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));
									}
									sc.Close();
								}
							}
						}
						SetTsStatus(service);
						break;
					case SERVICE_STOP:
						if (service.Status == ServiceControllerStatus.Running || service.Status == ServiceControllerStatus.Paused)
						{
							service.Stop();
							service.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0, SERVICE_TIMEOUT, 0));
						}
						SetTsStatus(service);
						break;
					case SERVICE_PAUSE:
						if (service.Status == ServiceControllerStatus.Running)
						{
							service.Pause();
							service.WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, SERVICE_TIMEOUT, 0));
						}
						SetTsStatus(service);
						break;
					case SERVICE_CONTINUE:
						if (service.Status == ServiceControllerStatus.Paused)
						{
							service.Continue();
							service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, SERVICE_TIMEOUT, 0));
						}
						SetTsStatus(service);
						break;
				}
			}
			catch (System.ServiceProcess.TimeoutException)
			{
				// Only a wait that exceeds the limit lands here. Other exceptions, such as failed
				// control requests, go up to the caller.
				MessageBox.Show(m_ResMgr.GetString("StringTimeout"),m_ResMgr.GetString("StringCaption"),
					MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Forwards selection changes, including those made with the keyboard, to the click handler
		/// so the right-hand view follows the selected node.
		/// </summary>
		private void TreeService_AfterSelect(object sender, TreeViewEventArgs e)
		{
			TreeService_NodeMouseClick(TreeService,new TreeNodeMouseClickEventArgs(e.Node, MouseButtons.Left, 1, -1, -1));
		}

		/// <summary>
		/// Switches the right-hand view by node name. Other nodes, such as the root and the
		/// profiler node, leave the view unchanged.
		/// </summary>
		private void TreeService_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			switch (e.Node.Name)
			{
				// The services view fills and shows the service list, shows its filter and export
				// controls, hides the serial-number buttons and starts with the single-service
				// buttons disabled.
				case "services":
					this.ListService.Visible = true;
					this.listNum.Visible = false;
					this.ListService.Dock = DockStyle.Fill;
					LoadServices();
					toolStrip.Items["tsBNumAdd"].Visible = false;
					toolStrip.Items["tsBNumDelete"].Visible = false;
					toolStrip.Items["tsBProperty"].Visible = true;
					toolStrip.Items["tsBOutput"].Visible = true;
					toolStrip.Items["tsLStatus"].Visible = true;
					toolStrip.Items["tsCStatus"].Visible = true;
					toolStrip.Items["tsBStart"].Enabled = false;
					toolStrip.Items["tsBStop"].Enabled = false;
					toolStrip.Items["tsBContinue"].Enabled = false;
					toolStrip.Items["tsBPause"].Enabled = false;
					toolStrip.Items["tsBProperty"].Enabled = false;
					SetTsStatus(null);
					break;
				// The serial-number view hides the service-only controls and disables the service
				// action buttons, leaving only the serial-number tools in use.
				case "number":
					this.ListService.Visible = false;
					this.listNum.Visible = true;
					this.listNum.Dock = DockStyle.Fill;
					LoadSerialNum();
					toolStrip.Items["tsBNumAdd"].Visible = true;
					toolStrip.Items["tsBNumDelete"].Visible = true;
					toolStrip.Items["tsBProperty"].Visible = false;
					toolStrip.Items["tsBOutput"].Visible = false;
					toolStrip.Items["tsLStatus"].Visible = false;
					toolStrip.Items["tsCStatus"].Visible = false;
					toolStrip.Items["tsBStart"].Enabled = false;
					toolStrip.Items["tsBStop"].Enabled = false;
					toolStrip.Items["tsBContinue"].Enabled = false;
					toolStrip.Items["tsBPause"].Enabled = false;
					break;
			}
		}

		/// <summary>
		/// The finalizer closes the shared SCM handle and stops the polling timer.
		/// </summary>
		~MainForm()
		{
			CloseServiceHandle(this.m_SrvMgrHandle);
			if (m_Timer != null)
				m_Timer.Stop();
		}

		/// <summary>
		/// Chooses the language and builds the lookup tables. With seven or more command-line
		/// entries (the program path counts as the first), element 6 sets the UI culture and
		/// langid. Otherwise both come from the registry default. Either way, CurrentCulture comes
		/// from the registry.
		/// </summary>
		private void InitRes()
		{
			string[] argv = System.Environment.GetCommandLineArgs();
			if (argv == null || argv.Length < 7)
			{
				langid = GetRegRes();
				System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(GetRegRes());
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(GetRegRes());
			}
			else
			{
				langid = argv[6];
				System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(argv[6]);
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(GetRegRes());
			}
            // Narrows langid to the three attribute names used in the XML, ignoring case. For
            // example, "ZH-cn" becomes zh-CN and "ja-JP" becomes en-US.
            if (string.Compare(langid, "zh-CN", true) == 0)
            {
				langid = "zh-CN";
            }
            else if (string.Compare(langid, "zh-TW", true) == 0)
            {

				langid = "zh-TW";
			}
            else
            {
				langid = "en-US";
            }
			// Keys are the native int codes, so Contains and the indexer match the dwStartType and
			// dwCurrentState values read from the query buffers.
			this.ModelHash = new Hashtable();
			this.ModelHash[SERVICE_BOOT_START]=m_ResMgr.GetString("StringBoot");
			this.ModelHash[SERVICE_SYSTEM_START]=m_ResMgr.GetString("StringSystem");
			this.ModelHash[SERVICE_AUTO_START]=m_ResMgr.GetString("StringAuto");
			this.ModelHash[SERVICE_DEMAND_START]=m_ResMgr.GetString("StringDemand");
			this.ModelHash[SERVICE_DISABLED]=m_ResMgr.GetString("StringDisabled");

			this.StateHash = new Hashtable();
			this.StateHash[SERVICE_STOPPED]=m_ResMgr.GetString("StringStopped");
			this.StateHash[SERVICE_START_PENDING]=m_ResMgr.GetString("StringStarting");
			this.StateHash[SERVICE_STOP_PENDING]=m_ResMgr.GetString("StringStopping");
			this.StateHash[SERVICE_RUNNING]=m_ResMgr.GetString("StringRunning");
			this.StateHash[SERVICE_CONTINUE_PENDING]=m_ResMgr.GetString("StringContinue");
			this.StateHash[SERVICE_PAUSE_PENDING]=m_ResMgr.GetString("StringPausing");
			this.StateHash[SERVICE_PAUSED]=m_ResMgr.GetString("StringPause");
            // The help file name follows the narrowed langid. For example, en-US gives
            // Help\PB_App_en-US.chm under the install path, or under the program's parent folder
            // when the install key or its value is absent.
            string sHelpPath = ((string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Selsaro\WF\V8.700\Install\CurrentInstPath", "", null) ?? Application.StartupPath + "\\..") + "\\Help\\PB_App_" + this.langid + ".chm";
            // Help opens at the table of contents for the whole form, and tsBHelp reaches it
            // through a simulated F1.
            this.helpProvider1.HelpNamespace = sHelpPath;
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TableOfContents);
			this.helpProvider1.SetShowHelp(this, true);
    	}

		/// <summary>
		/// Reads the default language from the setup key. It falls back to zh-CN both when the
		/// value is absent (through the default argument) and when the key itself is absent, in
		/// which case GetValue returns null and the ?? applies.
		/// </summary>
		private string GetRegRes()
		{
			return ((string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Selsaro\WF\V8.700\Setup",
				"DefaultLanguage", "zh-CN")) ?? "zh-CN";
		}

		/// <summary>
		/// Builds a root node with a services child and a number child. The profiler child is added
		/// only when the application-server install key exists. The key is only tested for presence
		/// and then closed.
		/// </summary>
		private void LoadTreeData()
		{
			TreeNode aNode = TreeService.Nodes.Add("root",m_ResMgr.GetString("StringConfig"),"ImgRoot","ImgRoot");
			aNode.Nodes.Add("services",m_ResMgr.GetString("StringService"),"ImgService");
			aNode.Nodes.Add("number",m_ResMgr.GetString("StringNum"),"ImgCode");
			Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SelsaRo\WF\V8.700\Install\Installed\AppServer");
			if (regKey != null)
			{
				string profiler = m_ResMgr.GetString("StringProfiler");
				aNode.Nodes.Add("profiler",profiler,"ImgService");
				regKey.Close();
			}
			TreeService.Nodes["root"].Expand();
		}

		/// <summary>
		/// Rebuilds the service list from every Service element in the XML. The name and
		/// description come from the langid attributes, and the live state, start type, account,
		/// executable and PID come from the Service Control Manager. Services that are not
		/// installed are skipped. A row is added only if it passes the m_ServiceState filter.
		/// </summary>
		private void LoadServices()
		{
			ListService.Items.Clear();

			// Matches Service elements at any depth in the document, in document order.
			XmlNodeList list = m_dom.SelectNodes("//Service");
			int iCount = 1;
            foreach (XmlNode node in list)
            {
                ListViewItem item = new ListViewItem();
				string serviceID = node.Attributes.GetNamedItem("ID").InnerText;
				item.Name = serviceID;
				item.SubItems.Add(iCount.ToString());
				item.SubItems.Add(serviceID);
				// Each subitem is named as it is added, so that RefreshListViewItem and OutputList
				// can address the cells later.
				item.SubItems.Add(node.Attributes.GetNamedItem(langid).InnerText).Name = MainForm.SERVICE_SUBITEMS_NAME;
				XmlNode cNode = node.SelectSingleNode("description");
				item.SubItems.Add(cNode.Attributes.GetNamedItem(langid).InnerText).Name = MainForm.SERVICE_SUBITEMS_DESC;
				IntPtr serviceHandle = OpenService(m_SrvMgrHandle,serviceID,SERVICE_QUERY_STATUS |SERVICE_QUERY_CONFIG);
				// A service missing from the system is silently skipped, so it produces no row at
				// all. Any other open failure throws and stops the rebuild.
				if(serviceHandle == IntPtr.Zero)
				{
					if(Marshal.GetLastWin32Error()!=ERROR_SERVICE_DOES_NOT_EXIST)
						throw new System.ComponentModel.Win32Exception();
				}
				else
				{
					SERVICE_STATUS_PROCESS ssp = new SERVICE_STATUS_PROCESS();
					byte[] buffer = new byte[1024];
					int needBytes;
					GCHandle gchandle1 = GCHandle.Alloc(buffer,GCHandleType.Pinned);
					try 
					{
						if(!QueryServiceStatusEx(serviceHandle, SC_STATUS_PROCESS_INFO, buffer, 1024, out needBytes)) 
						{
							throw new System.ComponentModel.Win32Exception();
						}
						Marshal.PtrToStructure(gchandle1.AddrOfPinnedObject(),ssp);
					}
					finally 
					{
						gchandle1.Free();
					}

					QUERY_SERVICE_CONFIG qsc = new QUERY_SERVICE_CONFIG();
					byte[] cfgBuffer = new byte[1024];
					GCHandle gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
					try 
					{
						// Same grow-once retry on ERROR_INSUFFICIENT_BUFFER as in
						// RefreshListViewItem.
						if(!QueryServiceConfig(serviceHandle, cfgBuffer, 1024, out needBytes)) 
						{
							if (GetLastError()==ERROR_INSUFFICIENT_BUFFER) 
							{
								gchandle2.Free();
								cfgBuffer = new byte[needBytes];
								gchandle2 = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
								QueryServiceConfig(serviceHandle, cfgBuffer, needBytes, out needBytes);
							}
							else 
							{
								throw new System.ComponentModel.Win32Exception();
							}
						}
						Marshal.PtrToStructure(gchandle2.AddrOfPinnedObject(),qsc);
					}
					finally 
					{
						gchandle2.Free();
					}

					// close service handle
					CloseServiceHandle(serviceHandle);

					if (this.StateHash.Contains(ssp.dwCurrentState))
					{
						item.SubItems.Add(this.StateHash[ssp.dwCurrentState].ToString()).Name = MainForm.SERVICE_SUBITEMS_STATUS;
					}
					else
					{
						item.SubItems.Add(m_ResMgr.GetString("StringUnknown")).Name = MainForm.SERVICE_SUBITEMS_STATUS;
					}

					if (this.ModelHash.Contains(qsc.dwStartType))
					{
						item.SubItems.Add(this.ModelHash[qsc.dwStartType].ToString()).Name = MainForm.SERVICE_SUBITEMS_MODEL;
					}
					else
					{
						item.SubItems.Add(m_ResMgr.GetString("StringUnknown")).Name = MainForm.SERVICE_SUBITEMS_MODEL;
					}

					string username = Marshal.PtrToStringAuto(qsc.lpServiceStartName);
					item.SubItems.Add(username).Name = MainForm.SERVICE_SUBITEMS_ACCID;
					// The same quote trimming as in RefreshListViewItem. Both places must agree,
					// because the timer refresh overwrites this cell.
					string exefilename = Marshal.PtrToStringAuto(qsc.lpBinaryPathName);
					if(exefilename.StartsWith("\""))
						exefilename = exefilename.Remove(0,1);
					if(exefilename.EndsWith("\""))
						exefilename = exefilename.Substring(0,exefilename.Length-1);
					item.SubItems.Add(exefilename).Name = MainForm.SERVICE_SUBITEMS_APPFILE;
					item.SubItems.Add(ssp.dwProcessId.ToString()).Name = MainForm.SERVICE_SUBITEMS_PID;
					// Every Service element needs a StartAdvice child carrying the langid
					// attribute, or this line throws.
					XmlNode vNode = node.SelectSingleNode("StartAdvice");
					item.SubItems.Add(vNode.Attributes.GetNamedItem(langid).InnerText).Name = MainForm.SERVICE_SUBITEMS_ADVICE;
					// iCount advances only for rows that are kept, so the index column runs 1, 2,
					// 3 with no gaps even when the filter hides services. For example, with filter
					// Running and only the second and fifth services running, those two rows get
					// indexes 1 and 2.
					if (this.m_ServiceState == -1 || this.m_ServiceState == ssp.dwCurrentState)
					{
						ListService.Items.Add(item);
						iCount ++;
					}
				}
			}
		}

		/// <summary>
		/// After a yes/no prompt, runs the repair program from the startup folder with a hidden
		/// window and blocks the UI until it exits, then shows a completion message.
		/// </summary>
		private void tsB64Repair_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show(m_ResMgr.GetString("StringPrompt"), "",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
				return;

			string repairExe = Application.StartupPath + @"\SelsaRo.U8.Framework.Repair64Processor.UI.exe";
			Process p = Process.Start(new ProcessStartInfo(repairExe) { WindowStyle = ProcessWindowStyle.Hidden });
			p.WaitForExit();//等待调整器退出
			MessageBox.Show(m_ResMgr.GetString("StringFinishAdjust"), "",
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Double-clicking the profiler node starts the performance tool from the startup folder,
		/// but only if that file exists. Other nodes do nothing here.
		/// </summary>
		private void TreeService_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Node.Name == "profiler")
			{
				Process p = new Process();
				p.StartInfo.FileName = Application.StartupPath + "\\UFIDA.U8.Admin.Performance.exe";
				if (File.Exists(p.StartInfo.FileName))
					p.Start();
			}

		}

		/// <summary>
		/// Pressing Enter on a selected tree node acts like a double-click, so the profiler can be
		/// opened from the keyboard.
		/// </summary>
		private void TreeService_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && TreeService.SelectedNode != null)
			{
				TreeService_NodeMouseDoubleClick(TreeService, new TreeNodeMouseClickEventArgs(TreeService.SelectedNode, MouseButtons.Left, 0, -1, -1));
			}
		}

		/// <summary>
		/// Disposes the designer components container, which owns the image list and the context
		/// menu, and then lets the base form dispose its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: creates the controls, applies the localized resources and docking, and
		/// wires the repair, tree double-click and tree key handlers. All other handlers and texts
		/// are set in InitControl.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.tsBStart = new System.Windows.Forms.ToolStripButton();
			this.tsBPause = new System.Windows.Forms.ToolStripButton();
			this.tsBStop = new System.Windows.Forms.ToolStripButton();
			this.tsBContinue = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.tsBStartAll = new System.Windows.Forms.ToolStripButton();
			this.tsBStopAll = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.tsBRefresh = new System.Windows.Forms.ToolStripButton();
			this.tsBProperty = new System.Windows.Forms.ToolStripButton();
			this.tsBNumProp = new System.Windows.Forms.ToolStripButton();
			this.tsBNumAdd = new System.Windows.Forms.ToolStripButton();
			this.tsBNumDelete = new System.Windows.Forms.ToolStripButton();
			this.tsBOutput = new System.Windows.Forms.ToolStripButton();
			this.tsBHelp = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.tsLStatus = new System.Windows.Forms.ToolStripLabel();
			this.tsCStatus = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
			this.tsPProgress = new System.Windows.Forms.ToolStripProgressBar();
			this.tsB64Repair = new System.Windows.Forms.ToolStripButton();
			this.TreeService = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.ListService = new System.Windows.Forms.ListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.listNum = new System.Windows.Forms.ListView();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.itemStartService = new System.Windows.Forms.ToolStripMenuItem();
			this.itemStopService = new System.Windows.Forms.ToolStripMenuItem();
			this.itemPauseService = new System.Windows.Forms.ToolStripMenuItem();
			this.itemResumeService = new System.Windows.Forms.ToolStripMenuItem();
			this.itemSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.itemStartTask = new System.Windows.Forms.ToolStripMenuItem();
			this.itemStopTask = new System.Windows.Forms.ToolStripMenuItem();
			this.itemSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.itemProperty = new System.Windows.Forms.ToolStripMenuItem();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.toolStrip.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip
			// 
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.tsBStart,
				this.tsBPause,
				this.tsBStop,
				this.tsBContinue,
				this.toolStripSeparator3,
				this.tsBStartAll,
				this.tsBStopAll,
				this.toolStripSeparator1,
				this.tsBRefresh,
				this.tsBProperty,
				this.tsBNumProp,
				this.tsBNumAdd,
				this.tsBNumDelete,
				this.tsBOutput,
				this.tsBHelp,
				this.toolStripSeparator2,
				this.tsLStatus,
				this.tsCStatus,
				this.toolStripLabel1,
				this.tsPProgress,
				this.tsB64Repair});
			resources.ApplyResources(this.toolStrip, "toolStrip");
			this.toolStrip.Name = "toolStrip";
			this.helpProvider1.SetShowHelp(this.toolStrip, ((bool)(resources.GetObject("toolStrip.ShowHelp"))));
			// 
			// tsBStart
			// 
			this.tsBStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBStart, "tsBStart");
			this.tsBStart.Name = "tsBStart";
			// 
			// tsBPause
			// 
			this.tsBPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBPause, "tsBPause");
			this.tsBPause.Name = "tsBPause";
			// 
			// tsBStop
			// 
			this.tsBStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBStop, "tsBStop");
			this.tsBStop.Name = "tsBStop";
			// 
			// tsBContinue
			// 
			this.tsBContinue.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBContinue, "tsBContinue");
			this.tsBContinue.Name = "tsBContinue";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// 
			// tsBStartAll
			// 
			this.tsBStartAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBStartAll, "tsBStartAll");
			this.tsBStartAll.Name = "tsBStartAll";
			// 
			// tsBStopAll
			// 
			this.tsBStopAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBStopAll, "tsBStopAll");
			this.tsBStopAll.Name = "tsBStopAll";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// tsBRefresh
			// 
			this.tsBRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBRefresh, "tsBRefresh");
			this.tsBRefresh.Name = "tsBRefresh";
			// 
			// tsBProperty
			// 
			this.tsBProperty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBProperty, "tsBProperty");
			this.tsBProperty.Name = "tsBProperty";
			// 
			// tsBNumProp
			// 
			this.tsBNumProp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBNumProp, "tsBNumProp");
			this.tsBNumProp.Name = "tsBNumProp";
			// 
			// tsBNumAdd
			// 
			this.tsBNumAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBNumAdd, "tsBNumAdd");
			this.tsBNumAdd.Name = "tsBNumAdd";
			// 
			// tsBNumDelete
			// 
			this.tsBNumDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBNumDelete, "tsBNumDelete");
			this.tsBNumDelete.Name = "tsBNumDelete";
			// 
			// tsBOutput
			// 
			this.tsBOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBOutput, "tsBOutput");
			this.tsBOutput.Name = "tsBOutput";
			// 
			// tsBHelp
			// 
			this.tsBHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.tsBHelp, "tsBHelp");
			this.tsBHelp.Name = "tsBHelp";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// tsLStatus
			// 
			this.tsLStatus.Name = "tsLStatus";
			resources.ApplyResources(this.tsLStatus, "tsLStatus");
			// 
			// tsCStatus
			// 
			this.tsCStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.tsCStatus.Name = "tsCStatus";
			resources.ApplyResources(this.tsCStatus, "tsCStatus");
			// 
			// toolStripLabel1
			// 
			this.toolStripLabel1.Name = "toolStripLabel1";
			resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
			// 
			// tsPProgress
			// 
			this.tsPProgress.Name = "tsPProgress";
			resources.ApplyResources(this.tsPProgress, "tsPProgress");
			// 
			// tsB64Repair
			// 
			this.tsB64Repair.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			resources.ApplyResources(this.tsB64Repair, "tsB64Repair");
			this.tsB64Repair.Name = "tsB64Repair";
			this.tsB64Repair.Click += new System.EventHandler(this.tsB64Repair_Click);
			// 
			// TreeService
			// 
			resources.ApplyResources(this.TreeService, "TreeService");
			this.TreeService.Name = "TreeService";
			this.helpProvider1.SetShowHelp(this.TreeService, ((bool)(resources.GetObject("TreeService.ShowHelp"))));
			this.TreeService.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.TreeService_NodeMouseDoubleClick);
			this.TreeService.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeService_KeyUp);
			// 
			// splitter1
			// 
			resources.ApplyResources(this.splitter1, "splitter1");
			this.splitter1.Name = "splitter1";
			this.helpProvider1.SetShowHelp(this.splitter1, ((bool)(resources.GetObject("splitter1.ShowHelp"))));
			this.splitter1.TabStop = false;
			// 
			// ListService
			// 
			this.ListService.HideSelection = false;
			resources.ApplyResources(this.ListService, "ListService");
			this.ListService.MultiSelect = false;
			this.ListService.Name = "ListService";
			this.helpProvider1.SetShowHelp(this.ListService, ((bool)(resources.GetObject("ListService.ShowHelp"))));
			this.ListService.UseCompatibleStateImageBehavior = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "ImgService");
			this.imageList1.Images.SetKeyName(1, "ImgRoot");
			this.imageList1.Images.SetKeyName(2, "ImgCode");
			// 
			// listNum
			// 
			this.listNum.HideSelection = false;
			resources.ApplyResources(this.listNum, "listNum");
			this.listNum.Name = "listNum";
			this.helpProvider1.SetShowHelp(this.listNum, ((bool)(resources.GetObject("listNum.ShowHelp"))));
			this.listNum.UseCompatibleStateImageBehavior = false;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemStartService,
				this.itemStopService,
				this.itemPauseService,
				this.itemResumeService,
				this.itemSeparator1,
				this.itemStartTask,
				this.itemStopTask,
				this.itemSeparator2,
				this.itemProperty});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.helpProvider1.SetShowHelp(this.contextMenuStrip1, ((bool)(resources.GetObject("contextMenuStrip1.ShowHelp"))));
			resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
			// 
			// itemStartService
			// 
			this.itemStartService.Name = "itemStartService";
			resources.ApplyResources(this.itemStartService, "itemStartService");
			// 
			// itemStopService
			// 
			this.itemStopService.Name = "itemStopService";
			resources.ApplyResources(this.itemStopService, "itemStopService");
			// 
			// itemPauseService
			// 
			this.itemPauseService.Name = "itemPauseService";
			resources.ApplyResources(this.itemPauseService, "itemPauseService");
			// 
			// itemResumeService
			// 
			this.itemResumeService.Name = "itemResumeService";
			resources.ApplyResources(this.itemResumeService, "itemResumeService");
			// 
			// itemSeparator1
			// 
			this.itemSeparator1.Name = "itemSeparator1";
			resources.ApplyResources(this.itemSeparator1, "itemSeparator1");
			// 
			// itemStartTask
			// 
			this.itemStartTask.Name = "itemStartTask";
			resources.ApplyResources(this.itemStartTask, "itemStartTask");
			// 
			// itemStopTask
			// 
			this.itemStopTask.Name = "itemStopTask";
			resources.ApplyResources(this.itemStopTask, "itemStopTask");
			// 
			// itemSeparator2
			// 
			this.itemSeparator2.Name = "itemSeparator2";
			resources.ApplyResources(this.itemSeparator2, "itemSeparator2");
			// 
			// itemProperty
			// 
			this.itemProperty.Name = "itemProperty";
			resources.ApplyResources(this.itemProperty, "itemProperty");
			// 
			// MainForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listNum);
			this.Controls.Add(this.ListService);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.TreeService);
			this.Controls.Add(this.toolStrip);
			this.Name = "MainForm";
			this.helpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
