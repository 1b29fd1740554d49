/*
 * Drives the property and serial number dialogs through MainForm's toolbar with Ui. Each test
 * queues its answers with Ui.Answer before the click that opens the modal dialog, since the click
 * blocks until the dialog closes. Results are checked in both the list and the service table file
 * or the configuration file.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class DialogTests
{
	private static void ChooseMode(Form dialog, string mode)
	{
		// Single fails the test unless the dialog has exactly one combo box.
		ComboBox modes = Ui.Controls(dialog).OfType<ComboBox>().Single();
		modes.SelectedItem = mode;
	}

	[Fact]
	public void PropertyDialogChangesTheStartModeOnOkOnly()
	{
		using (Ui ui = new Ui())
		{
			ui.Select("UFNet");
			Ui.Answer(dialog =>
			{
				Assert.Contains(Ui.Controls(dialog).OfType<TextBox>(), t => t.Text == "Reads the serial number and serves the clients");
				ChooseMode(dialog, "Disabled");
				Ui.Press(dialog, "Cancel");
			});
			ui.Click("tsBProperty");
			// Cancel must leave the mode as it was, although Disabled had been chosen.
			Assert.Equal("Automatic", ui.Cell("UFNet", "Model"));
			Ui.Answer(dialog =>
			{
				ChooseMode(dialog, "Disabled");
				Ui.Press(dialog, "OK");
			});
			ui.Click("tsBProperty");
			Assert.Equal("Disabled", ui.Cell("UFNet", "Model"));
			// Field 2 of a table line is the start type, so the change reached the service and not
			// just the list.
			Assert.Equal("Disabled", ui.Service("UFNet")[2]);
			// UFNet keeps running after being disabled, so Start stays off and Stop stays on.
			Assert.False(ui.Enabled("tsBStart"));
			Assert.True(ui.Enabled("tsBStop"));
		}
	}

	[Fact]
	public void PropertyDialogShowsTheWin32ErrorAndStaysOpenWhileTheDatabaseIsLocked()
	{
		using (Ui ui = new Ui())
		{
			System.Type natives = typeof(UFIDA.U8.Pub.UFServerMgr.MainForm);
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
			// Access mask 8 is SC_MANAGER_LOCK; holding the database lock here makes the dialog's
			// own LockServiceDatabase fail.
			object manager = natives.GetMethod("OpenSCManager", flags).Invoke(null, new object[] { null, null, 8 });
			object scLock = natives.GetMethod("LockServiceDatabase", flags).Invoke(null, new[] { manager });
			string warning = null;
			string stillOpen = null;
			ui.Select("UFNet");
			Ui.Answer(dialog =>
			{
				ChooseMode(dialog, "Disabled");
				Ui.Press(dialog, "OK");
			}, dialog =>
			{
				warning = dialog.GetType().Name;
				Ui.Press(dialog, "OK");
			}, dialog =>
			{
				stillOpen = dialog.GetType().Name;
				Ui.Press(dialog, "Cancel");
			});
			ui.Click("tsBProperty");
			// The lock is released before the asserts run, so a failing assertion does not leave
			// it held.
			natives.GetMethod("UnlockServiceDatabase", flags).Invoke(null, new[] { scLock });
			Assert.Equal("MessageBoxForm", warning);
			Assert.Equal("PropertyForm", stillOpen);
			Assert.Equal("Automatic", ui.Cell("UFNet", "Model"));
		}
	}

	private static void EnterNumber(Form dialog, string number)
	{
		Ui.Controls(dialog).OfType<TextBox>().Single().Text = number;
		Ui.Press(dialog, "OK");
	}

	[Fact]
	public void SerialNumberIsAddedEditedAndDeletedAndUFNetRestarted()
	{
		using (Ui ui = new Ui())
		{
			System.Environment.SetEnvironmentVariable("DONGLE_ID", "0123456789abcdef");
			File.WriteAllText("U8Service.cfg", "Port=4630\n");
			ui.Get<TreeView>("TreeService").SelectedNode = ui.Get<TreeView>("TreeService").Nodes["root"].Nodes["number"];
			ListView numbers = ui.Get<ListView>("listNum");
			Assert.True(numbers.Visible);
			Ui.Answer(dialog =>
			{
				// The add dialog starts with the DONGLE_ID value in upper case.
				Assert.Equal("0123456789ABCDEF", Ui.Controls(dialog).OfType<TextBox>().Single().Text);
				EnterNumber(dialog, " SN-1 ");
			});
			ui.Click("tsBNumAdd");
			Assert.Equal("SN-1", numbers.Items[0].SubItems["SerialNum"].Text);
			// The existing Port line keeps its place and the trimmed number is appended after it.
			Assert.Equal(new[] { "Port=4630", "SerialNum=SN-1" }, File.ReadAllLines("U8Service.cfg"));
			Assert.Equal("Running", ui.Service("UFNet")[1]);
			string pid = ui.Service("UFNet")[6];
			// A pid other than the table's 1204 shows UFNet was restarted after the number was
			// written.
			Assert.NotEqual("1204", pid);

			Ui.Answer(dialog => EnterNumber(dialog, "SN-2"));
			ui.Click("tsBNumProp");
			Assert.Equal("SN-2", numbers.Items[0].SubItems["SerialNum"].Text);
			Assert.NotEqual(pid, ui.Service("UFNet")[6]);

			// Deleting opens two dialogs in turn, and both are answered with OK.
			Ui.Answer(dialog => Ui.Press(dialog, "OK"), dialog => Ui.Press(dialog, "OK"));
			ui.Click("tsBNumDelete");
			Assert.Empty(numbers.Items);
			Assert.Equal(new[] { "Port=4630" }, File.ReadAllLines("U8Service.cfg"));
			Assert.Equal("Running", ui.Service("UFNet")[1]);
		}
	}

	[Fact]
	public void AnEmptySerialNumberIsRefused()
	{
		using (Ui ui = new Ui())
		{
			string warning = null;
			string stillOpen = null;
			Ui.Answer(dialog => EnterNumber(dialog, "  "), dialog =>
			{
				warning = dialog.Text;
				Ui.Press(dialog, "OK");
			}, dialog =>
			{
				stillOpen = dialog.GetType().Name;
				Ui.Press(dialog, "Cancel");
			});
			ui.Click("tsBNumAdd");
			Assert.Equal("Serial Number", warning);
			Assert.Equal("SerialNumForm", stillOpen);
			// The refused number writes no file and leaves UFNet's pid at 1204, so no restart
			// happened.
			Assert.False(File.Exists("U8Service.cfg"));
			Assert.Equal("1204", ui.Service("UFNet")[6]);
		}
	}
}
