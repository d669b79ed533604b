/*
 * Base class for the board controllers. It declares the handle, search, network, error and reset
 * operations each board must supply, and builds every SA and control-register operation on
 * get_reg_sts and set_reg_sts. The default pair keeps registers in reg_image; board classes
 * override the pair, and the same helpers then reach the hardware. Register words sit at even byte
 * addresses: SA status from 0x000, DO from 0x080, DI from 0x100, scan at 0x0580, internal status
 * at 0x0586 and channel control at 0x058E.
 */
using System;

//各ボード制御モジュールの基底クラス
public unsafe abstract class HLSB_TMP_CTRL : IDisposable {
	public string board_name;
	public int dll_version;

	protected uint board_seq_id;

	//デバイスを持たないボードのレジスターイメージ(0x0000～0x05FF)
	private ushort[] reg_image = new ushort[0x0600 / 2];

	//0-日本語、1-英語
	public int is_japanese(uint gui_lang) {
		return gui_lang == 0 ? 1 : 0;
	}

	public abstract void init_hndl();
	public abstract int board_chk(byte* board_count, byte* board_id_list);
	public abstract void chk_envi();
	public abstract int close_hndl();
	public abstract int strt_net();
	public abstract uint get_last_error();
	public abstract int rst_board();

	//遠隔入出力モジュール情報のセット
	public virtual void set_seq_id(int board_id) {
		board_seq_id = (uint)board_id;
	}

	//指定したチップに切り替える
	public virtual int sel_chip(ushort chip_no) {
		int err_rtn = 1;
		return err_rtn;
	}

	//レジスター読み込み
	public virtual int get_reg_sts(uint addr_to_read, ushort* rslt_data) {
		*rslt_data = reg_image[addr_to_read / 2];
		return 1;
	}

	//レジスター書き込み
	public virtual int set_reg_sts(uint addr_to_write, ushort set_data) {
		reg_image[addr_to_write / 2] = set_data;
		return 1;
	}

	//プログラムモジュールのリセット
	public virtual int set_int_sts() {
		return set_reg_sts(0x0586, 0xFFFF);
	}

	//内部ステータス情報取得
	public virtual int get_int_sts(ushort* rslt_data) {
		return get_reg_sts(0x0586, rslt_data);
	}

	//チャンネル制御レジスターデータのセット
	public virtual int basic_ctrl_reg_set(byte hub_num, int full_dup, byte bps_num) {
		// bps_num goes in bits 0-1, full_dup in bit 4 and hub_num in bits 8-10. For example, hub
		// 3, full_dup 1 and bps 2 give 0x0002 | 0x0010 | 0x0300 = 0x0312.
		ushort set_data = (ushort)((bps_num & 0x03) | ((hub_num & 0x07) << 8));
		if (full_dup != 0) set_data |= 0x0010;
		return set_reg_sts(0x058E, set_data);
	}

	//単発スキャンレジスタへのデータセット
	public virtual int set_single_scan(byte last_sa_to_scan) {
		// The last SA goes in bits 8-13: 63 gives 0x3F00 and 10 gives 0x0A00. Values above 63 are
		// cut to 6 bits.
		return set_reg_sts(0x0580, (ushort)((last_sa_to_scan & 0x3F) << 8));
	}

	//連続スキャン開始
	public virtual int set_continuous_scan(byte last_sa_to_scan) {
		// Here the last SA goes in bits 0-5, so 63 gives 0x003F.
		return set_reg_sts(0x0580, (ushort)(last_sa_to_scan & 0x3F));
	}

	//指定SAのON/OFF情報取得
	public virtual int get_sat_sts(byte sa_to_read, ushort* sa_ctrl) {
		return get_reg_sts((uint)(sa_to_read * 2), sa_ctrl);
	}

	//入力SAデータの読み込み(16bit単位)
	public virtual int get_sat_di(byte sa_to_read, ushort* sa_di) {
		return get_reg_sts((uint)(sa_to_read * 2 + 0x100), sa_di);
	}

	//出力SAデータの読み込み(16bit単位)
	public virtual int get_sat_do(byte sa_to_read, ushort* sa_do) {
		return get_reg_sts((uint)(sa_to_read * 2 + 0x80), sa_do);
	}

	//全SAのON/OFF情報取得
	public virtual int get_all_sat_sts(void* all_sa_ctrl) {
		int err_rtn = 0;
		ushort* dst = (ushort*)all_sa_ctrl;
		// Fills 64 words from the SA status area, so all_sa_ctrl must hold 64 ushorts. Only the
		// result of the last read, for SA 63, is returned.
		for (byte sa = 0; sa < 64; sa++) {
			err_rtn = get_sat_sts(sa, dst + sa);
		}
		return err_rtn;
	}

	//指定SAのDoデータ出力
	public virtual int set_sat_do(byte sa_to_read, ushort sa_do) {
		return set_reg_sts((uint)(sa_to_read * 2 + 0x80), sa_do);
	}

	//レジスター・メモリの初期化(全SAのステータス・DO・DIと内部ステータス)
	public int init_reg() {
		// Clears the status, DO and DI areas (0x000 to 0x17F), then writes 0xFFFF to the internal
		// status word. The value returned is that last write's result.
		for (uint addr = 0; addr < 0x0180; addr += 2) {
			set_reg_sts(addr, 0);
		}
		return set_int_sts();
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing) {
	}
}
