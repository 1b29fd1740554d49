/*
 * Exercises MainForm through Ui against the service table file: start-up contents, the state
 * filter, refresh, export, toolbar commands and the context menu's enabled entries. Each test gets
 * a fresh table and folder from Ui, so changes a test makes to services do not carry over into the
 * next one.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
	[Fact]
	public void StartShowsTheTreeAndTheInstalledServices()
	{
		using (Ui ui = new Ui())
		{
			TreeView tree = ui.Get<TreeView>("TreeService");
			Assert.Equal(new[] { "services", "number" }, tree.Nodes["root"].Nodes.Cast<TreeNode>().Select(n => n.Name));
			// Names are sorted because the list's own order is not what is tested.
			Assert.Equal(new[] { "U8TaskService", "U8WebPool", "UFNet" }, ui.List.Items.Cast<ListViewItem>().Select(i => i.Name).OrderBy(n => n));
			Assert.Equal("Running", ui.Cell("UFNet", "Status"));
			Assert.Equal("Automatic", ui.Cell("UFNet", "Model"));
			Assert.Equal("LocalSystem", ui.Cell("UFNet", "AccID"));
			Assert.Equal(@"C:\U8SOFT\UFNet\UFNet.exe", ui.Cell("UFNet", "Appfile"));
			Assert.Equal("1204", ui.Cell("UFNet", "Pid"));
			Assert.Equal("Disabled", ui.Cell("U8TaskService", "Model"));
		}
	}

	[Fact]
	public void StateFilterListsOnlyTheServicesInThatState()
	{
		using (Ui ui = new Ui())
		{
			ToolStripComboBox filter = ui.Get<ToolStripComboBox>("tsCStatus");
			// Index 2 of the filter leaves only U8WebPool, index 1 two services, index 0 all
			// three.
			filter.SelectedIndex = 2;
			Assert.Equal(new[] { "U8WebPool" }, ui.List.Items.Cast<ListViewItem>().Select(i => i.Name));
			Assert.Equal("1", ui.List.Items[0].SubItems[1].Text);
			filter.SelectedIndex = 1;
			Assert.Equal(2, ui.List.Items.Count);
			filter.SelectedIndex = 0;
			Assert.Equal(3, ui.List.Items.Count);
		}
	}

	[Fact]
	public void RefreshShowsWhatChangedOutside()
	{
		using (Ui ui = new Ui())
		{
			string table = System.Environment.GetEnvironmentVariable("SERVICE_TABLE");
			// The table is edited behind the form's back; the changes show only after Refresh, and
			// start type Demand is shown as Manual.
			File.WriteAllText(table, File.ReadAllText(table).Replace("U8WebPool|Stopped|Auto", "U8WebPool|Running|Demand"));
			ui.Click("tsBRefresh");
			Assert.Equal("Running", ui.Cell("U8WebPool", "Status"));
			Assert.Equal("Manual", ui.Cell("U8WebPool", "Model"));
		}
	}

	[Fact]
	public void ExportWritesTheListedRowsToATextFile()
	{
		using (Ui ui = new Ui())
		{
			string file = Path.Combine(ui.Folder, "list.txt");
			Ui.Answer(dialog =>
			{
				// In the save dialog, the file name box is the editable combo box. The second
				// dialog that follows the save is closed with OK.
				Ui.Controls(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
				Ui.Press(dialog, "Save");
			}, dialog => Ui.Press(dialog, "OK"));
			ui.Click("tsBOutput");
			string[] lines = File.ReadAllLines(file);
			Assert.Equal(3, lines.Length);
			// Fields are comma-separated in list order, ending with the start type shown a second
			// time.
			Assert.Contains(@"1,UFNet,UFNet Service,Reads the serial number and serves the clients,Running,Automatic,LocalSystem,C:\U8SOFT\UFNet\UFNet.exe,1204,Automatic", lines);
		}
	}

	[Fact]
	public void ToolbarStartsPausesContinuesAndStopsTheSelectedService()
	{
		using (Ui ui = new Ui())
		{
			ui.Select("UFNet");
			Assert.False(ui.Enabled("tsBStart"));
			Assert.True(ui.Enabled("tsBPause"));
			ui.Click("tsBPause");
			Assert.Equal("Paused", ui.Cell("UFNet", "Status"));
			Assert.Equal("Paused", ui.Service("UFNet")[1]);
			Assert.True(ui.Enabled("tsBContinue"));
			ui.Click("tsBContinue");
			Assert.Equal("Running", ui.Cell("UFNet", "Status"));
			ui.Click("tsBStop");
			Assert.Equal("Stopped", ui.Cell("UFNet", "Status"));
			// A stopped service shows pid 0; after Start it gets a new pid, different from both 0
			// and 1204.
			Assert.Equal("0", ui.Cell("UFNet", "Pid"));
			Assert.True(ui.Enabled("tsBStart"));
			Assert.False(ui.Enabled("tsBStop"));
			ui.Click("tsBStart");
			Assert.Equal("Running", ui.Service("UFNet")[1]);
			Assert.NotEqual("0", ui.Cell("UFNet", "Pid"));
			Assert.NotEqual("1204", ui.Cell("UFNet", "Pid"));
		}
	}

	[Fact]
	public void StartingTheWebPoolStartsItsStoppedWorkers()
	{
		using (Ui ui = new Ui())
		{
			ui.Select("U8WebPool");
			ui.Click("tsBStart");
			Assert.Equal("Running", ui.Cell("U8WebPool", "Status"));
			// Neither worker service is listed in the form, yet both start with the pool.
			Assert.Equal("Running", ui.Service("U8WorkerService1")[1]);
			Assert.Equal("Running", ui.Service("U8WorkerService2")[1]);
		}
	}

	[Fact]
	public void StartAllAndStopAllActOnEveryListedServiceButAStoppedDisabledOne()
	{
		using (Ui ui = new Ui())
		{
			ui.Click("tsBStopAll");
			Assert.Equal(new[] { "Stopped", "Stopped", "Stopped" }, new[] { "UFNet", "U8WebPool", "U8TaskService" }.Select(s => ui.Cell(s, "Status")));
			ui.Click("tsBStartAll");
			// Stop All also stops the disabled U8TaskService, but Start All leaves it stopped.
			Assert.Equal(new[] { "Running", "Running", "Stopped" }, new[] { "UFNet", "U8WebPool", "U8TaskService" }.Select(s => ui.Cell(s, "Status")));
		}
	}

	[Fact]
	public void ADisabledServiceCanOnlyBeStoppedWhileItRuns()
	{
		using (Ui ui = new Ui())
		{
			ui.Select("U8TaskService");
			// In order Start, Stop, Pause, Continue: a running disabled service can only be
			// stopped.
			Assert.Equal(new[] { false, true, false, false }, new[] { "tsBStart", "tsBStop", "tsBPause", "tsBContinue" }.Select(ui.Enabled));
			ui.Click("tsBStop");
			Assert.Equal("Stopped", ui.Cell("U8TaskService", "Status"));
			Assert.False(ui.Enabled("tsBStop"));
			ui.Click("tsBStart");
			// Even though the Start click reaches the form, the table still shows the disabled
			// service stopped.
			Assert.Equal("Stopped", ui.Service("U8TaskService")[1]);
		}
	}

	[Theory]
	[InlineData("UFNet", "Running", "yes", "Auto", false, true, true, false)]
	[InlineData("UFNet", "Running", "no", "Auto", false, true, false, false)]
	[InlineData("UFNet", "Paused", "yes", "Auto", false, true, false, true)]
	[InlineData("UFNet", "Stopped", "yes", "Auto", true, false, false, false)]
	[InlineData("UFNet", "Paused", "yes", "Disabled", false, true, false, false)]
	[InlineData("UFNet", "Stopped", "yes", "Disabled", false, false, false, false)]
	public void ContextMenuEnablesTheEntriesTheServiceStateAllows(string name, string state, string pause, string start,
		bool canStart, bool canStop, bool canPause, bool canContinue)
	{
		// A one-line table with fields name, state, start type, account, executable, pause and
		// pid. Pause "no" means the service does not accept pause, so Pause stays off even while
		// it runs.
		using (Ui ui = new Ui(string.Join("|", name, state, start, "LocalSystem", "ufnet.exe", pause, "8")))
		{
			ui.Select(name);
			ContextMenuStrip menu = ui.Get<ContextMenuStrip>("contextMenuStrip1");
			menu.Show(ui.List, 10, 10);
			// Lets the menu finish opening before its entries' Enabled flags are read.
			Application.DoEvents();
			Assert.Equal(new[] { canStart, canStop, canPause, canContinue },
				new[] { "itemStartService", "itemStopService", "itemPauseService", "itemResumeService" }.Select(i => menu.Items[i].Enabled));
			menu.Close();
		}
	}
}
