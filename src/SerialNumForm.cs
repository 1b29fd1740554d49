/*
 * Reads and writes the serial number in the service configuration file and edits it in a small
 * dialog. The static methods read every key=value line or rewrite the file with only the SerialNum
 * line changed, keeping the other lines in their order. The dialog trims the entered number,
 * refuses an empty one, and writes it before closing with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace UFIDA.U8.Pub.UFServerMgr
{
	/// <summary>
	/// Adds or edits the serial number. The number is kept in the service configuration file
	/// (ConfigFiles.U8ServicePath) as one key=value line among the file's other lines.
	/// </summary>
	public class SerialNumForm : System.Windows.Forms.Form
	{
		private const string SERIALNUM_KEY = "SerialNum";

		private System.Resources.ResourceManager m_ResMgr;
		private System.Windows.Forms.Label lblNum;
		private System.Windows.Forms.TextBox txtNum;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public SerialNumForm(string serialNum)
		{
			m_ResMgr = new System.Resources.ResourceManager("UFIDA.U8.Pub.UFServerMgr.MainRes",this.GetType().Assembly);
			InitializeComponent();
			// This text is the dialog's starting value; whatever the user keeps here is what OK
			// writes.
			this.txtNum.Text = serialNum;
		}

		/// <summary>
		/// The file holds one number, so the old one is replaced whatever oldNum says.
		/// </summary>
		public SerialNumForm(string oldNum, string num) : this(num)
		{
		}

		/// <summary>
		/// Every key=value line of the file; empty when there is no file.
		/// </summary>
		public static Hashtable GetNumList()
		{
			Hashtable h = new Hashtable();
			if (!File.Exists(ConfigFiles.U8ServicePath))
				return h;
			foreach (string line in File.ReadAllLines(ConfigFiles.U8ServicePath))
			{
				// The line is split at the first '=': "a=b=c" gives key "a" and value "b=c". A
				// line with no '=' or one that starts with '=' is skipped, and a later duplicate
				// key overwrites an earlier one.
				int i = line.IndexOf('=');
				if (i > 0)
					h[line.Substring(0,i)] = line.Substring(i + 1);
			}
			return h;
		}

		public static string GetSerialNum()
		{
			object num = GetNumList()[SERIALNUM_KEY];
			return num == null ? "" : num.ToString();
		}

		public static void DeleteSerialNum()
		{
			WriteSerialNum(null);
		}

		/// <summary>
		/// Rewrites the file with the number's line replaced, or removed when num is null.
		/// </summary>
		private static void WriteSerialNum(string num)
		{
			List<string> lines = new List<string>();
			if (File.Exists(ConfigFiles.U8ServicePath))
				lines.AddRange(File.ReadAllLines(ConfigFiles.U8ServicePath));
			// Every SerialNum line is removed, duplicates included. The new one is appended at the
			// end, so "Port=4630" followed by a new number becomes "Port=4630" then
			// "SerialNum=SN-1".
			lines.RemoveAll(line => line.StartsWith(SERIALNUM_KEY + "="));
			if (num != null)
				lines.Add(SERIALNUM_KEY + "=" + num);
			// Creates the file if it did not exist, even when only removing, which then leaves it
			// empty.
			File.WriteAllLines(ConfigFiles.U8ServicePath, lines.ToArray());
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// " SN-1 " is stored as "SN-1". Input of only spaces trims to "" and is refused
			// without touching the file, and the dialog stays open.
			string num = this.txtNum.Text.Trim();
			if (num == "")
			{
				MessageBox.Show(m_ResMgr.GetString("StringNumEmpty"),m_ResMgr.GetString("StringNum"),MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			WriteSerialNum(num);
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			this.lblNum = new System.Windows.Forms.Label();
			this.txtNum = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblNum
			// 
			this.lblNum.AutoSize = true;
			this.lblNum.Location = new System.Drawing.Point(12, 15);
			this.lblNum.Name = "lblNum";
			this.lblNum.Text = m_ResMgr.GetString("StringSerialNum");
			// 
			// txtNum
			// 
			this.txtNum.Location = new System.Drawing.Point(110, 12);
			this.txtNum.Name = "txtNum";
			this.txtNum.Size = new System.Drawing.Size(240, 20);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(194, 45);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = m_ResMgr.GetString("StringOK");
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(275, 45);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = m_ResMgr.GetString("StringCancel");
			// 
			// SerialNumForm
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(362, 80);
			this.Controls.Add(this.lblNum);
			this.Controls.Add(this.txtNum);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SerialNumForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = m_ResMgr.GetString("StringNum");
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
