/*
 * Offers the same control interface without any native calls. board_chk reports one board with id
 * 1, version and last-error queries return 0xFF, and handle and reset methods only return fixed
 * codes.
 */
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

//スタートアップ時等の機器情報取得コード
public class HLSB_RAM_CTRL : HLSB_TMP_CTRL {
	public static uint gui_lang;

	uint nfs_cunet_seq_id;


	unsafe private static void* dev_hndl = (void*)0;

	public unsafe HLSB_RAM_CTRL(uint gui_lang_in)
	{
		dev_hndl = (void*)0;

		gui_lang = gui_lang_in;
		board_name = "TEST Mode";
	}

	//デバイスハンドルの初期化
	public override unsafe void init_hndl()
	{
	}

	//遠隔入出力モジュール情報のセット
	public override void set_seq_id(int board_id) {
		nfs_cunet_seq_id = (uint)board_id;
	}

	//遠隔入出力モジュール情報取得
	public override unsafe int board_chk(byte *board_count, byte *board_id_list) {
		int err_rtn = 1;

		*board_count = 1;
		board_id_list[0] = 1;

		return err_rtn;
	}

	//ライブラリ・ファームウェアバージョン取得
	public override void chk_envi() {
		dll_version = 0xFF;
	}

	//デバイスハンドルのクローズ
	public override int close_hndl() {
		int err_rtn = 1;
		return err_rtn;
	}

	//T-NETの稼働開始
	public override int strt_net() {
		int err_rtn = 1;
		return err_rtn;
	}

	//動作中エラーチェック
	public override uint get_last_error(){
		return 0xFF;
	}

	//プログラムモジュールのリセット
	public override int set_int_sts() {

		// This class does not override set_reg_sts or get_reg_sts, so both status methods use the
		// inherited versions on register 0x0586.
		int err_rtn = this.set_reg_sts(0x0586, 0xFFFF);

		return err_rtn;
	}

	//内部ステータス情報取得
	public override unsafe int get_int_sts(ushort* rslt_data) {
		int err_rtn = get_reg_sts(0x0586, rslt_data);
		return err_rtn;
	}
	//ボードリセット
	public override int rst_board() {
		int err_rtn = 0;
		return err_rtn;
	}
	//指定したチップに切り替える
	public override int sel_chip(ushort chip_no) {
		int err_rtn = 1;
		return err_rtn;
	}

	unsafe private void IMemberCleanup()
	{
	}

	[HandleProcessCorruptedStateExceptions]
	protected override unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				this.IMemberCleanup();
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}
		
}
