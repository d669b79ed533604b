/*
 * Drives the board selection dialog nfs_hls_select and the monitoring windows it opens, against
 * the boards listed by Boards. The tests cover the board list and its refresh, the language
 * switch, and opening with and without initialising. For the PCI2 board they check one window per
 * chip, each writing typed DO values and showing scanned data. Modal questions are answered by a
 * timer, and windows left open are disposed after each test.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using assist_hlsc;
using Xunit;

public unsafe class WindowTests : IDisposable {
	public WindowTests() { Boards.set(Boards.all); }

	// Monitoring windows are disposed without closing them, since closing ends the application.
	public void Dispose() {
		// ToList copies the open forms first, because disposing a window removes it from
		// Application.OpenForms during the loop.
		foreach (var win in Application.OpenForms.OfType<assist_hls_form_ctrl>().ToList()) {
			win.scan_background.CancelAsync();
			win.Dispose();
		}
	}

	static T find<T>(Control parent, string name) where T : Control {
		// Searches nested controls by Name and throws if none matches.
		return (T)parent.Controls.Find(name, true)[0];
	}

	static string[] items(nfs_hls_select dlg) {
		return find<ListBox>(dlg, "board_sel_list").Items.Cast<string>().ToArray();
	}

	static assist_hls_form_ctrl[] windows() {
		return Application.OpenForms.OfType<assist_hls_form_ctrl>().ToArray();
	}

	// Runs open and answers the initialisation question that it shows; gives the question's text.
	static string answer(string button_name, Action open) {
		string question = null;
		// A Windows Forms timer ticks on the UI thread, inside the modal loop of the question that
		// open shows. That lets it find and click the dialog while open is blocked.
		var tm = new Timer { Interval = 50 };
		tm.Tick += (s, e) => {
			var form = Application.OpenForms.OfType<sel_form>().FirstOrDefault();
			// Keeps polling every 50 ms until the question appears. question stays null if none
			// ever does.
			if (form == null) return;
			tm.Stop();
			question = find<Label>(form, "msg_label").Text;
			find<Button>(form, button_name).PerformClick();
		};
		tm.Start();
		open();
		tm.Dispose();
		return question;
	}

	static ushort sa_do(HLSB_TMP_CTRL ctrl, byte sa) {
		ushort data;
		ctrl.get_sat_do(sa, &data);
		return data;
	}

	static object cell(assist_hls_form_ctrl win, int col, int sa) {
		return find<DataGridView>(win, "sa_grid")[col, sa].Value;
	}

	[Fact]
	public void start_lists_every_board_then_test_mode() {
		// One entry for each line of Boards.all, as board name and ID, followed by the test mode
		// entry.
		Assert.Equal(new[] { "HLS-36USB ID1", "HLS-36USB ID2", "HLS-36NFS ID3", "HLSB-36PCI1 ID4",
			"HLSB-36PCIE ID5", "HLSB-36PCI2 ID6", "TEST Mode ID1" }, items(new nfs_hls_select()));
	}

	[Fact]
	public void refresh_follows_boards_plugged_and_pulled() {
		var dlg = new nfs_hls_select();
		var list = find<ListBox>(dlg, "board_sel_list");
		list.SelectedIndex = 2;
		dlg.rfsh_board_list();
		// Refreshing with an unchanged list keeps the selection.
		Assert.Equal(2, list.SelectedIndex);

		Boards.set(Boards.all.Concat(new[] { "PCIE 9" }).ToArray());
		dlg.rfsh_board_list();
		// PCIE 9 is listed after PCIE 5, which moves PCI2 6 down one place.
		Assert.Equal("HLSB-36PCIE ID9", items(dlg)[5]);
		list.SelectedIndex = 5;
		Assert.Equal(9, dlg.get_board_sel_num());

		Boards.set(Boards.all.Skip(1).ToArray());
		dlg.rfsh_board_list();
		// Without USB 1, the list starts at USB 2.
		Assert.Equal("HLS-36USB ID2", items(dlg)[0]);
	}

	[Fact]
	public void nothing_selected_opens_nothing() {
		var dlg = new nfs_hls_select();
		dlg.add_nfs_cunet_form();
		// The dialog stays open and no window opens.
		Assert.False(dlg.IsDisposed);
		Assert.Empty(windows());
	}

	[Fact]
	public void english_open_without_initialising_keeps_the_board() {
		var dlg = new nfs_hls_select();
		find<RadioButton>(dlg, "english_button").Checked = true;
		Assert.Equal("Select board", dlg.Text);
		Assert.Equal(1u, HLSB_USB_CTRL.gui_lang);
		// USB sequence 1 is USB 2, the board selected below at index 1.
		var usb = Boards.open(new HLSB_USB_CTRL(0), 1);
		usb.set_sat_do(2, 0x0F0F);

		find<ListBox>(dlg, "board_sel_list").SelectedIndex = 1;
		Assert.StartsWith("Do you initialize", answer("no_btn", dlg.add_nfs_cunet_form));
		Assert.True(dlg.IsDisposed);
		var win = windows().Single();
		Assert.Equal("HLS-36USB ID2", win.Text);
		// Answering no keeps 0x0F0F in SA 2's DO, and the window shows it.
		Assert.Equal("0F0F", cell(win, 2, 2));
		Assert.Equal("Output(DO)", find<DataGridView>(win, "sa_grid").Columns[2].HeaderText);
		Assert.Equal(0x0F0F, sa_do(usb, 2));
	}

	[Fact]
	public void initialising_resets_the_board_and_applies_the_settings() {
		var dlg = new nfs_hls_select();
		var nfs = Boards.open(new HLSB_NFS_CTRL(0), 0);
		nfs.set_sat_do(2, 0x0F0F);
		var win = (assist_hls_form_ctrl)dlg.start_main_window(nfs, 0, 3, nfs.board_name, 0, 1, null);
		ushort data;
		nfs.get_reg_sts(0x058E, &data);
		// Initialising applies the configured settings, 0x0013 in channel control and continuous
		// scan up to SA 63, and clears SA 2's DO.
		Assert.Equal(0x0013, data);
		nfs.get_reg_sts(0x0580, &data);
		Assert.Equal(0x003F, data);
		Assert.Equal(0, sa_do(nfs, 2));
		Assert.Equal("HLS-36NFS ID3", win.Text);
		Assert.Equal("出力(DO)", find<DataGridView>(win, "sa_grid").Columns[2].HeaderText);
	}

	[Fact]
	public void pci2_opens_a_window_per_chip_that_scans_and_writes_its_own_chip() {
		var dlg = new nfs_hls_select();
		find<ListBox>(dlg, "board_sel_list").SelectedIndex = 5;
		Assert.StartsWith("アプリケーションの初期化", answer("yes_btn", dlg.add_nfs_cunet_form));
		var wins = windows();
		Assert.Equal(new[] { "HLSB-36PCI2 ID6 CHIP1", "HLSB-36PCI2 ID6 CHIP2" }, wins.Select(w => w.Text));
		// Each chip's window points to the other's through winparent.
		Assert.Same(wins[1], wins[0].winparent);
		Assert.Same(wins[0], wins[1].winparent);
		// Both chips' controllers have checked the library.
		Assert.All(wins, w => Assert.StartsWith("DLL 0100", find<Label>(w, "sts_label").Text));

		// Each window writes the DO typed into its grid to its own chip.
		for (int chip = 0; chip < 2; chip++) {
			var grid = find<DataGridView>(wins[chip], "sa_grid");
			grid.CurrentCell = grid[2, 4];
			grid.BeginEdit(true);
			// Hex parsing ignores case: 1a1 becomes 0x01A1 on chip 1 and 2B2 becomes 0x02B2 on
			// chip 2.
			grid.EditingControl.Text = chip == 0 ? "1a1" : "2B2";
			grid.EndEdit();
		}
		// New controllers read the chips back. chip2 uses the handle that chip1 reopens.
		var chip1 = Boards.open(new HLSB_PCI2_CTRL(0), 0);
		var chip2 = new HLSB_PCI2_CTRL(0);
		chip2.sel_chip(2);
		Assert.Equal(0x01A1, sa_do(chip1, 4));
		Assert.Equal(0x02B2, sa_do(chip2, 4));

		// Text that is no word is not written.
		var grid2 = find<DataGridView>(wins[1], "sa_grid");
		grid2.CurrentCell = grid2[2, 4];
		grid2.BeginEdit(true);
		grid2.EditingControl.Text = "12345";
		grid2.EndEdit();
		// 12345 is above 0xFFFF, so chip 2 still holds 0x02B2.
		Assert.Equal(0x02B2, sa_do(chip2, 4));

		// The background scan shows what the board holds now.
		chip2.set_sat_do(9, 0x0909);
		// Pumps messages up to 40 times at 50 ms each, two seconds in all, so queued
		// ProgressChanged reports can run. The DI column of SA 9 is expected to show the DO value
		// just written.
		for (int wait = 0; wait < 40 && !"0909".Equals(cell(wins[1], 3, 9)); wait++) {
			Application.DoEvents();
			System.Threading.Thread.Sleep(50);
		}
		Assert.Equal("0909", cell(wins[1], 3, 9));
		// Chip 1's window is unaffected.
		Assert.Equal("0000", cell(wins[0], 3, 9));
	}
}

public class QuestionTests {
	static void click(sel_form form, string button_name) {
		// Clicks once the dialog is visible; ShowDialog returns after the button calls Close.
		form.Shown += (s, e) => ((Button)form.Controls.Find(button_name, true)[0]).PerformClick();
		form.ShowDialog();
	}

	[Fact]
	public void answers_give_one_zero_or_the_default() {
		var yes = new sel_form("t", "m", "YES", "NO", 5);
		click(yes, "yes_btn");
		Assert.Equal(1, yes.sel_result);
		var no = new sel_form("t", "m", "YES", "NO", 5);
		click(no, "no_btn");
		Assert.Equal(0, no.sel_result);
		var closed = new sel_form("t", "m", "YES", "NO", 5);
		// Closing without a button leaves the constructor's default of 5.
		closed.Shown += (s, e) => closed.Close();
		closed.ShowDialog();
		Assert.Equal(5, closed.sel_result);
	}
}
