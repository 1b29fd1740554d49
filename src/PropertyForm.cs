/*
 * Builds a fixed-size dialog for one service. The constructor reads the service ID from the
 * service's XML element. It asks the service control manager for the start type, executable path
 * and account, then lays out read-only rows for these and for the XML's localized name,
 * description and start advice. The mode combo lists MainForm.ServiceModelHash's names in the
 * sorted order of their native codes, and m_Modes keeps that order so an index maps back to a
 * code. OK writes a changed start mode under the database lock and closes the dialog only if that
 * write succeeds or nothing changed.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace UFIDA.U8.Pub.UFServerMgr
{
	/// <summary>
	/// Shows one service's details from UFServices.xml and the service control manager, and
	/// changes its start mode.
	/// </summary>
	public class PropertyForm : System.Windows.Forms.Form
	{
		private System.Resources.ResourceManager m_ResMgr;
		private string m_ServiceID;
		/// <summary>
		/// Start type as the service control manager reported it when the dialog opened; OK
		/// compares the chosen mode with it to decide whether to write anything.
		/// </summary>
		private int m_StartType;
		private string m_Exe;
		private string m_Account;
		/// <summary>
		/// The native start types in the order of cbMode's entries.
		/// </summary>
		private ArrayList m_Modes;
		/// <summary>
		/// How many rows AddRow has placed.
		/// </summary>
		private int m_Rows;

		private System.Windows.Forms.ComboBox cbMode;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public PropertyForm(string serviceXml, MainForm mainForm)
		{
			m_ResMgr = new System.Resources.ResourceManager("UFIDA.U8.Pub.UFServerMgr.MainRes",this.GetType().Assembly);
			XmlDocument dom = new XmlDocument();
			dom.LoadXml(serviceXml);
			m_ServiceID = dom.DocumentElement.GetAttribute("ID");
			// This must run before InitializeComponent, because the executable and account rows
			// show what it reads.
			QueryConfig();
			// The keys are sorted so cbMode's entry i and m_Modes[i] name the same start type;
			// btnOK_Click relies on this to turn the selected index back into a native code.
			m_Modes = new ArrayList(mainForm.ServiceModelHash.Keys);
			m_Modes.Sort();
			InitializeComponent(dom.DocumentElement);
			foreach (int mode in m_Modes)
				this.cbMode.Items.Add(mainForm.ServiceModelHash[mode]);
			this.cbMode.SelectedIndex = m_Modes.IndexOf(m_StartType);
		}

		private void QueryConfig()
		{
			IntPtr manager = MainForm.OpenSCManager(null,null,MainForm.SC_MANAGER_ENUMERATE_SERVICE);
			IntPtr service = MainForm.OpenService(manager,m_ServiceID,MainForm.SERVICE_QUERY_CONFIG);
			try
			{
				if (service == IntPtr.Zero)
					throw new Win32Exception();
				// The first call only tells the size of the record and its strings.
				int needBytes;
				// This call passes a zero-length buffer, so it fails and only fills needBytes; its
				// result is ignored on purpose, and the second call below does the real read.
				MainForm.QueryServiceConfig(service,null,0,out needBytes);
				byte[] cfgBuffer = new byte[needBytes];
				// The record's string pointers point into this buffer, so the buffer is pinned
				// before the call and stays pinned until they are copied out, so they stay valid
				// even if the garbage collector runs meanwhile.
				GCHandle gchandle = GCHandle.Alloc(cfgBuffer,GCHandleType.Pinned);
				try
				{
					if (!MainForm.QueryServiceConfig(service,cfgBuffer,needBytes,out needBytes))
						throw new Win32Exception();
					MainForm.QUERY_SERVICE_CONFIG qsc = new MainForm.QUERY_SERVICE_CONFIG();
					// The overload that takes an object fills the existing qsc in place instead of
					// returning a new one.
					Marshal.PtrToStructure(gchandle.AddrOfPinnedObject(),qsc);
					m_StartType = qsc.dwStartType;
					m_Exe = Marshal.PtrToStringAuto(qsc.lpBinaryPathName);
					m_Account = Marshal.PtrToStringAuto(qsc.lpServiceStartName);
				}
				finally
				{
					// Safe to unpin here because PtrToStringAuto has already copied both strings
					// into managed memory.
					gchandle.Free();
				}
			}
			finally
			{
				MainForm.CloseServiceHandle(service);
				MainForm.CloseServiceHandle(manager);
			}
		}

		/// <summary>
		/// A changed start mode is written while the service database is locked; every other
		/// setting is left as it is. A failure keeps the dialog open.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			int startType = (int)m_Modes[this.cbMode.SelectedIndex];
			// If the mode is unchanged, no handle is opened and the dialog closes with OK.
			if (startType != m_StartType)
			{
				// LockServiceDatabase needs a manager handle opened with lock access.
				IntPtr manager = MainForm.OpenSCManager(null,null,MainForm.SC_MANAGER_LOCK);
				IntPtr scLock = IntPtr.Zero;
				IntPtr service = IntPtr.Zero;
				try
				{
					scLock = MainForm.LockServiceDatabase(manager);
					if (scLock == IntPtr.Zero)
						throw new Win32Exception();
					service = MainForm.OpenService(manager,m_ServiceID,MainForm.SERVICE_CHANGE_CONFIG);
					// SERVICE_NO_CHANGE for service type and error control, plus null or zero for
					// path, group, tag, dependencies, account, password and display name, leaves
					// all of these as they are, so only the start type changes.
					if (service == IntPtr.Zero || !MainForm.ChangeServiceConfig(service,MainForm.SERVICE_NO_CHANGE,(uint)startType,
						MainForm.SERVICE_NO_CHANGE,null,null,IntPtr.Zero,null,null,null,null))
						throw new Win32Exception();
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message,"",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					// The finally block still unlocks and closes the handles before this return.
					// DialogResult stays unset, so the dialog remains open for another try or
					// Cancel.
					return;
				}
				finally
				{
					if (scLock != IntPtr.Zero)
						MainForm.UnlockServiceDatabase(scLock);
					MainForm.CloseServiceHandle(service);
					MainForm.CloseServiceHandle(manager);
				}
			}
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Places one caption and its field as the next row of the dialog.
		/// </summary>
		private void AddRow(string caption, Control field)
		{
			// Rows are 28 pixels apart from y=12: the seventh row (the mode combo, m_Rows 6) sits
			// at 12+6*28=180, above the buttons at 220. The label sits 3 pixels lower so its text
			// lines up with the field.
			int top = 12 + m_Rows++ * 28;
			Label label = new Label();
			label.AutoSize = true;
			label.Location = new System.Drawing.Point(12, top + 3);
			// caption is a resource key, not the text shown.
			label.Text = m_ResMgr.GetString(caption);
			field.Location = new System.Drawing.Point(110, top);
			this.Controls.Add(label);
			this.Controls.Add(field);
		}

		private static TextBox ReadOnlyText(string value)
		{
			TextBox text = new TextBox();
			text.ReadOnly = true;
			text.Width = 300;
			text.Text = value;
			return text;
		}

		private void InitializeComponent(XmlElement service)
		{
			// The XML names are read in the language the list shows, as MainForm narrows it.
			string langid = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			if (langid != "zh-CN" && langid != "zh-TW")
				langid = "en-US";
			this.cbMode = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			AddRow("StringID",ReadOnlyText(m_ServiceID));
			AddRow("StringName",ReadOnlyText(service.GetAttribute(langid)));
			AddRow("StringDescription",ReadOnlyText(((XmlElement)service.SelectSingleNode("description")).GetAttribute(langid)));
			AddRow("StringStartDesc",ReadOnlyText(((XmlElement)service.SelectSingleNode("StartAdvice")).GetAttribute(langid)));
			AddRow("StringExe",ReadOnlyText(m_Exe));
			AddRow("StringIdentity",ReadOnlyText(m_Account));
			// 
			// cbMode
			// 
			this.cbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbMode.Name = "cbMode";
			this.cbMode.Width = 150;
			AddRow("StringMode",this.cbMode);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(254, 220);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = m_ResMgr.GetString("StringOK");
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(335, 220);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = m_ResMgr.GetString("StringCancel");
			// 
			// PropertyForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(422, 255);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PropertyForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = m_ResMgr.GetString("StringTsProperty");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
