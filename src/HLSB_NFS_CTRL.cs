/*
 * Drives an HLS-36NFS board through HlsNfs.dll, with each override of HLSB_TMP_CTRL forwarding to
 * the matching library call. Every call uses one device handle. init_hndl opens it from the
 * sequence number stored by set_seq_id, so set_seq_id and init_hndl must come before any register
 * access. Register reads and writes, the network start and the reset then use the handle, and
 * close_hndl releases it and sets it to null. The handle is static, so all instances of this class
 * share it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

//スタートアップ時等の機器情報取得コード
public unsafe class HLSB_NFS_CTRL : HLSB_TMP_CTRL {
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern ushort NFS_HlsGetVersion();
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void* NFS_HlsOpenHandle(int Index);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsSearchBoard(byte* find_count, byte* find_id_list);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsCloseHandle(void *hHandle);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern uint NFS_HlsGetLastError();
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsStartAutoTrans(void *hHandle, ushort monitoringTime);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsReadWord(void *hHandle, uint reg_add, ushort *reg_data);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsWriteWord(void *hHandle, uint reg_add, ushort reg_data);
	[DllImport("HlsNfs.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int NFS_HlsResetMKY36(void *hHandle);

	public static uint gui_lang;

	/// <summary>
	/// Shared by every instance. It is null until init_hndl succeeds, and null again after
	/// close_hndl.
	/// </summary>
	unsafe private static void* dev_hndl = (void*)0;

	public HLSB_NFS_CTRL(uint gui_lang_in)
	{
		// Because the handle is static, constructing another instance drops any handle an earlier
		// instance opened, without closing it.
		dev_hndl = (void*)0;

		gui_lang = gui_lang_in;
		board_name = "HLS-36NFS";
	}

	//デバイスハンドルの初期化
	public override void init_hndl()
	{
		dev_hndl = NFS_HlsOpenHandle((int)board_seq_id);//デバイス取得
		// The library returns -1 when it cannot open the board. The program then shows the message
		// in the GUI language (gui_lang 0 gives Japanese) and exits with code 1, so callers never
		// continue with that handle.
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
		return NFS_HlsSearchBoard(board_count, board_id_list);
	}

	//ライブラリバージョン取得
	public override void chk_envi() {
		dll_version = NFS_HlsGetVersion();
	}

	//レジスター読み込み
	public override int get_reg_sts(uint addr_to_read, ushort* rslt_data) {
		return NFS_HlsReadWord(dev_hndl, addr_to_read, rslt_data);
	}

	//レジスター書き込み
	public override int set_reg_sts(uint addr_to_write, ushort set_data) {
		return NFS_HlsWriteWord(dev_hndl, addr_to_write, set_data);
	}

	//デバイスハンドルのクローズ
	public override int close_hndl() {
		int err_rtn = NFS_HlsCloseHandle(dev_hndl);
		// Set to null so that later calls pass a null handle to the library rather than the closed
		// one.
		dev_hndl = (void*)0;
		return err_rtn;
	}

	//T-NETの稼働開始
	public override int strt_net() {
		// Passes 400 as the monitoring time. Unlike the PCI2 and PCIE classes, this class calls
		// the library to start transfers.
		return NFS_HlsStartAutoTrans(dev_hndl, 400);
	}

	//動作中エラーチェック
	public override uint get_last_error(){
		return NFS_HlsGetLastError();
	}

	//ボードリセット
	public override int rst_board() {
		int err_rtn = NFS_HlsResetMKY36(dev_hndl);
		// Waits 100 ms after the reset before returning the library's result.
		Thread.Sleep( 100 );
		return err_rtn;
	}
}
