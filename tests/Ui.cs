using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UFIDA.U8.Pub.UFServerMgr;

/// <summary>
/// Opens MainForm over a fresh copy of the stand-in's service table, in a folder of its own,
/// and acts on it as a user does: clicks, selections and answers to its dialogs.
/// </summary>
public sealed class Ui : IDisposable
{
	public readonly MainForm Form;
	public readonly string Folder;

	public Ui(params string[] tableLines)
	{
		Folder = Path.Combine(Path.GetTempPath(), "ufservermgr-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Folder);
		string table = Path.Combine(Folder, "services.txt");
		if (tableLines.Length == 0)
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "services.txt"), table);
		else
			File.WriteAllLines(table, tableLines);
		Environment.SetEnvironmentVariable("SERVICE_TABLE", table);
		Environment.CurrentDirectory = Folder;
		Form = new MainForm();
		Form.Show();
		Application.DoEvents();
	}

	public T Get<T>(string field)
	{
		return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
	}

	public ListView List
	{
		get { return Get<ListView>("ListService"); }
	}

	/// <summary>
	/// Clicks a toolbar button: the toolbar raises ItemClicked, as a mouse click does.
	/// </summary>
	public void Click(string button)
	{
		ToolStrip toolStrip = Get<ToolStrip>("toolStrip");
		typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(toolStrip, new object[] { new ToolStripItemClickedEventArgs(toolStrip.Items[button]) });
	}

	public bool Enabled(string button)
	{
		return Get<ToolStrip>("toolStrip").Items[button].Enabled;
	}

	public void Select(string serviceID)
	{
		List.Items[serviceID].Selected = true;
		Application.DoEvents();
	}

	public string Cell(string serviceID, string column)
	{
		return List.Items[serviceID].SubItems["Service_" + column].Text;
	}

	/// <summary>
	/// The service's fields in the table: name, state, start type, account, executable, pause, pid.
	/// </summary>
	public string[] Service(string name)
	{
		return File.ReadAllLines(Environment.GetEnvironmentVariable("SERVICE_TABLE"))
			.Select(line => line.Split('|')).First(fields => fields[0] == name);
	}

	/// <summary>
	/// Answers the modal dialogs that the next action opens, one action each, in order.
	/// </summary>
	public static void Answer(params Action<Form>[] actions)
	{
		Queue<Action<Form>> queue = new Queue<Action<Form>>(actions);
		Timer timer = new Timer();
		Form last = null;
		timer.Interval = 100;
		timer.Tick += delegate
		{
			Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f != last);
			if (dialog == null)
				return;
			last = dialog;
			Action<Form> action = queue.Dequeue();
			if (queue.Count == 0)
				timer.Dispose();
			dialog.BeginInvoke((Action)(() => action(dialog)));
		};
		timer.Start();
	}

	public static IEnumerable<Control> Controls(Control parent)
	{
		return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
	}

	/// <summary>
	/// Presses the dialog's button that shows this text.
	/// </summary>
	public static void Press(Form dialog, string text)
	{
		Controls(dialog).OfType<Button>().First(b => b.Text == text).PerformClick();
	}

	public void Dispose()
	{
		Form.Dispose();
		Environment.CurrentDirectory = Path.GetTempPath();
		Directory.Delete(Folder, true);
	}
}
