/*
 * Tests each controller class against the attached boards. These are described by a temp file
 * whose path goes in HLS_BOARDS, one line per board giving its kind and ID. Each test resets the
 * list to all six boards and opens a board in the same order the selection window uses. It then
 * checks register round trips, the encoding helpers, resets and closing.
 */
using System;
using System.IO;
using Xunit;

// The boards file that the driver stand-ins (stubs/) read at each search and open.
static class Boards {
	/// <summary>
	/// Within a kind, the n-th line is sequence n-1; for example, USB 2 is USB sequence 1.
	/// </summary>
	public static readonly string[] all = { "USB 1", "USB 2", "NFS 3", "PCI 4", "PCIE 5", "PCI2 6" };
	static readonly string path = Path.GetTempFileName();

	public static void set(params string[] lines) {
		File.WriteAllLines(path, lines);
		Environment.SetEnvironmentVariable("HLS_BOARDS", path);
	}

	// Opens the seq-th board of the controller's kind, as add_nfs_cunet_form does.
	public static T open<T>(T ctrl, int seq) where T : HLSB_TMP_CTRL {
		ctrl.set_seq_id(seq);
		// Closes any handle left by an earlier open before init_hndl opens the board again.
		ctrl.close_hndl();
		ctrl.init_hndl();
		ctrl.chk_envi();
		return ctrl;
	}
}

public unsafe class ControllerTests {
	public ControllerTests() { Boards.set(Boards.all); }

	static ushort read(HLSB_TMP_CTRL ctrl, uint addr) {
		// 0xDEAD stays in place if the read writes nothing.
		ushort data = 0xDEAD;
		ctrl.get_reg_sts(addr, &data);
		return data;
	}

	[Fact]
	public void test_mode_keeps_its_registers_in_the_base() {
		var ctrl = new HLSB_RAM_CTRL(0);
		ushort data;
		ctrl.set_sat_do(5, 0x1234);
		ctrl.get_sat_do(5, &data);
		Assert.Equal(0x1234, data);
		Assert.Equal(0x1234, read(ctrl, 0x008A));
		ctrl.basic_ctrl_reg_set(3, 1, 2);
		// hub 3 in bits 8-10, full_dup in bit 4 and bps 2 in bits 0-1 give 0x0312.
		Assert.Equal(0x0312, read(ctrl, 0x058E));
		ctrl.set_single_scan(63);
		Assert.Equal(0x3F00, read(ctrl, 0x0580));
		ctrl.set_continuous_scan(63);
		Assert.Equal(0x003F, read(ctrl, 0x0580));
		ctrl.init_reg();
		ctrl.get_sat_do(5, &data);
		Assert.Equal(0, data);
	}

	static HLSB_TMP_CTRL make(string kind) {
		switch (kind) {
			case "USB": return new HLSB_USB_CTRL(0);
			case "NFS": return new HLSB_NFS_CTRL(0);
			case "PCI": return new HLSB_PCI_CTRL(0);
			case "PCIE": return new HLSB_PCIE_CTRL(0);
			default: return new HLSB_PCI2_CTRL(0);
		}
	}

	[Theory]
	[InlineData("USB", 2, 0xFFFF)]
	[InlineData("NFS", 3, 0xFFFF)]
	[InlineData("PCI", 4, 0xF800)]
	[InlineData("PCIE", 5, 0xFFFF)]
	[InlineData("PCI2", 6, 0xFFFF)]
	public void each_kind_drives_its_board(string kind, byte last_id, int int_sts) {
		var ctrl = make(kind);
		byte count;
		byte* ids = stackalloc byte[256];
		ctrl.board_chk(&count, ids);
		// The last ID found for a kind is that of the kind's last board in the list, such as 2 for
		// USB.
		Assert.Equal(last_id, ids[count - 1]);

		Boards.open(ctrl, count - 1);
		Assert.Equal(0x0100, ctrl.dll_version);
		ctrl.strt_net();
		ctrl.sel_chip(1);
		Assert.Equal(1, ctrl.set_sat_do(7, 0xA5A5));
		ushort sa_do, sa_di, sts;
		ctrl.get_sat_do(7, &sa_do);
		ctrl.get_sat_di(7, &sa_di);
		Assert.Equal(0xA5A5, sa_do);
		// DI is expected to read back the DO value just written.
		Assert.Equal(0xA5A5, sa_di);
		ctrl.set_single_scan(10);
		Assert.Equal(0x0A00, read(ctrl, 0x0580));
		ctrl.set_int_sts();
		ctrl.get_int_sts(&sts);
		// After 0xFFFF is written, the PCI board reads back 0xF800 and the other kinds 0xFFFF.
		Assert.Equal(int_sts, sts);

		ctrl.rst_board();
		ctrl.get_sat_do(7, &sa_do);
		Assert.Equal(0, sa_do);

		// A board that is closed no longer answers, and the library says why.
		ctrl.close_hndl();
		Assert.Equal(0, ctrl.get_reg_sts(0, &sts));
		Assert.NotEqual(0u, ctrl.get_last_error());
	}

	[Fact]
	public void pci2_chips_keep_their_own_data() {
		var chip1 = Boards.open(new HLSB_PCI2_CTRL(0), 0);
		// chip2 is never opened; it uses the static handle that chip1 opened.
		var chip2 = new HLSB_PCI2_CTRL(0);
		chip2.sel_chip(2);
		chip1.set_sat_do(1, 0x1111);
		chip2.set_sat_do(1, 0x2222);
		Assert.Equal(0x1111, read(chip1, 0x0082));
		Assert.Equal(0x2222, read(chip2, 0x0082));
		chip2.rst_board();
		Assert.Equal(0x1111, read(chip1, 0x0082));
		Assert.Equal(0, read(chip2, 0x0082));
	}
}
