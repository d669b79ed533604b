/*
 * Drives an HLSB-36PCI2 board, which carries two chips, through HlsPCI2.dll. One static handle,
 * opened by init_hndl, serves the whole board, while each instance keeps its own chip number and
 * passes it on every register read, write and reset. Two instances, one switched to chip 2 by
 * sel_chip, therefore address the two chips through the same handle. Only one of them needs to
 * call init_hndl, and closing the handle from either one ends access for both. strt_net makes no
 * library call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

//スタートアップ時等の機器情報取得コード
public unsafe class HLSB_PCI2_CTRL : HLSB_TMP_CTRL {
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern ushort PCI2_HlsGetVersion();
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void* PCI2_HlsOpenHandle(int Index);
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI2_HlsSearchBoard(byte* find_count, byte* find_id_list);
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI2_HlsCloseHandle(void *hHandle);
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern uint PCI2_HlsGetLastError();
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI2_HlsReadWord(void *hHandle, ushort chip_no, uint reg_add, ushort *reg_data);
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI2_HlsWriteWord(void *hHandle, ushort chip_no, uint reg_add, ushort reg_data);
	[DllImport("HlsPCI2.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI2_HlsResetChip(void *hHandle, ushort chip_no);

	public static uint gui_lang;

	//2つのチップで共有するため、コンストラクタではリセットしない
	unsafe private static void* dev_hndl = (void*)0;

	//このインスタンスが使用するチップ(1 または 2)
	private ushort chip_sel = 1;

	public HLSB_PCI2_CTRL(uint gui_lang_in)
	{
		gui_lang = gui_lang_in;
		board_name = "HLSB-36PCI2";
	}

	//デバイスハンドルの初期化
	public override void init_hndl()
	{
		dev_hndl = PCI2_HlsOpenHandle((int)board_seq_id);//デバイス取得
		// -1 means the library could not open the board. A message in the GUI language is shown
		// and the process exits with code 1.
		if ((int)dev_hndl == -1) {
			if (is_japanese(gui_lang) != 0)
			{
				System.Windows.Forms.MessageBox.Show("HLS を接続できません。");
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("Cannot to connect HLS");
			}
			Environment.Exit(1);
		}
	}

	//遠隔入出力モジュール情報取得
	public override int board_chk(byte *board_count, byte *board_id_list) {
		return PCI2_HlsSearchBoard(board_count, board_id_list);
	}

	//ライブラリバージョン取得
	public override void chk_envi() {
		dll_version = PCI2_HlsGetVersion();
	}

	//レジスター読み込み
	public override int get_reg_sts(uint addr_to_read, ushort* rslt_data) {
		return PCI2_HlsReadWord(dev_hndl, chip_sel, addr_to_read, rslt_data);
	}

	//レジスター書き込み
	public override int set_reg_sts(uint addr_to_write, ushort set_data) {
		return PCI2_HlsWriteWord(dev_hndl, chip_sel, addr_to_write, set_data);
	}

	//デバイスハンドルのクローズ
	public override int close_hndl() {
		// This sets the shared handle to null, so the other chip's instance loses it too.
		int err_rtn = PCI2_HlsCloseHandle(dev_hndl);
		dev_hndl = (void*)0;
		return err_rtn;
	}

	//T-NETの稼働開始
	public override int strt_net() {
		// PCI と同様、ネットワークの開始は不要
		int err_rtn = 0;
		// Returns 0 without calling the library.
		return err_rtn;
	}

	//動作中エラーチェック
	public override uint get_last_error(){
		return PCI2_HlsGetLastError();
	}

	//指定したチップに切り替える
	public override int sel_chip(ushort chip_no) {
		// Stores the number without checking it and always returns 1. The next read, write or
		// reset of this instance goes to that chip.
		chip_sel = chip_no;
		int err_rtn = 1;
		return err_rtn;
	}

	//ボードリセット(選択中のチップのみ)
	public override int rst_board() {
		// Only the selected chip is reset, so the other chip's registers keep their data. The
		// method then waits 100 ms before returning.
		int err_rtn = PCI2_HlsResetChip(dev_hndl, chip_sel);
		Thread.Sleep(100);
		return err_rtn;
	}
}
