/*
 * Drives a PCI-attached board through a native library. The caller picks a board index with
 * set_seq_id, opens it with init_hndl, then reads and writes 16-bit registers through one static
 * handle until close_hndl releases it. SA methods turn an SA number into a register address, and
 * the setters pack their arguments into one word before the write. Native int statuses are passed
 * back unchanged; methods making several calls keep only the last one.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

//スタートアップ時等の機器情報取得コード
public unsafe class HLSB_PCI_CTRL : HLSB_TMP_CTRL {
	/// <summary>
	/// Native entry points use cdecl and take the raw handle as void*; apart from the version, open
	/// and last-error calls, each returns an int status.
	/// </summary>
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern ushort PCI_HlsGetVersion();

	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern void* PCI_HlsOpenHandle(int Index);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsGetInt0StatusInfo(void* hHandle, byte* status);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsClearInt0Counter(void* hHandle);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsClearInt0StatusInfo(void *hHandle);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsSearchBoard(byte *find_count, byte *find_id_list);

	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsCloseHandle(void *hHandle);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern uint PCI_HlsGetLastError();
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsReadWord(void *hHandle, uint reg_add, ushort *reg_data);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsWriteWord(void *hHandle, uint reg_add, ushort reg_data);
	[DllImport("HlsPCI.dll", CallingConvention = CallingConvention.Cdecl)]
	public static extern int PCI_HlsResetBoard(void *hHandle);


	public int fw_version;
	public static uint gui_lang;

	/// <summary>
	/// Board index that init_hndl opens; it stays 0 unless set_seq_id runs first.
	/// </summary>
	uint nfs_cunet_seq_id;


	/// <summary>
	/// Static, so all instances share one handle; the constructor resets it to null, so init_hndl
	/// must run after construction and before any register access.
	/// </summary>
	unsafe private static void* dev_hndl = (void*)0;

	public unsafe HLSB_PCI_CTRL(uint gui_lang_in)
	{
		dev_hndl = (void*)0;

		gui_lang = gui_lang_in;
		board_name = "HLSB-36PCI1";
	}

	//デバイスハンドルの初期化
	public override unsafe void init_hndl()
	{
		// -1 is the open-failure value; the message language follows is_japanese(gui_lang), and
		// the process exits with code 1, so no caller continues with a failed handle.
		dev_hndl = PCI_HlsOpenHandle((int)nfs_cunet_seq_id);//デバイス取得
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

	//遠隔入出力モジュール情報のセット
	public override void set_seq_id(int board_id) {
		nfs_cunet_seq_id = (uint)board_id;
	}

	//遠隔入出力モジュール情報取得
	public override unsafe int board_chk(byte *board_count, byte*board_id_list) {
		int err_rtn = PCI_HlsSearchBoard(board_count, board_id_list);

		return err_rtn;
	}

	//ライブラリ・ファームウェアバージョン取得
	public override void chk_envi() {
		dll_version = PCI_HlsGetVersion();
	}

	//チャンネル制御レジスターデータのセット
	public override unsafe int basic_ctrl_reg_set(byte hub_num, int full_dup, byte bps_num) {
		ushort	set_data = 0;
		// bps_num goes in bits 0-1, hub_num in bits 8-10, and full duplex sets bit 4: hub_num 3,
		// full_dup 1, bps_num 2 gives 0x0002 + 0x0300 + 0x0010 = 0x0312.
		set_data = (ushort)(bps_num & 0x03);
		set_data+= (ushort)((hub_num & 0x07) << 8);
		if(full_dup != 0) set_data+= 0x0010;
		int err_rtn = PCI_HlsWriteWord(dev_hndl, 0x058E, set_data);
		return err_rtn;
	}

	//単発スキャンレジスタへのデータセット
	public override unsafe int set_single_scan(byte last_sa_to_scan) {
		ushort set_data = 0;
		// The limit is masked to 6 bits and put in the high byte, so 63 becomes 0x3F00; continuous
		// scan writes the same register with it in the low byte.
		set_data = (ushort)((last_sa_to_scan & 0x3F) << 8);
		int err_rtn = PCI_HlsWriteWord(dev_hndl, 0x0580, set_data);
		return err_rtn;
	}

	//連続スキャン開始
	public override unsafe int set_continuous_scan(byte last_sa_to_scan){
		ushort set_data = 0;
		set_data = (ushort)(last_sa_to_scan & 0x3F);
		int err_rtn = PCI_HlsWriteWord(dev_hndl, 0x0580, set_data);
		return err_rtn;
	}

	//指定SAのON/OFF情報取得
	public override unsafe int get_sat_sts(byte sa_to_read, ushort* sa_ctrl) {
		ushort addr_sa;

		// Each SA is one 16-bit word at byte address 2n: status words from 0, outputs from 0x80
		// and inputs from 0x100, so SA 5 maps to 0x0A, 0x8A and 0x10A.
		addr_sa = (ushort)(sa_to_read * 2);
		int err_rtn = PCI_HlsReadWord(dev_hndl, addr_sa, sa_ctrl);

		return err_rtn;
	}

	//入力SAデータの読み込み(16bit単位)
	public override unsafe int get_sat_di(byte sa_to_read, ushort* sa_di) {
		ushort addr_sa;

		addr_sa = (ushort)(sa_to_read * 2 + 0x100);
		int err_rtn = PCI_HlsReadWord(dev_hndl, addr_sa, sa_di);

		return err_rtn;
	}


	//出力SAデータの読み込み(16bit単位)
	public override unsafe int get_sat_do(byte sa_to_read, ushort* sa_di) {
		ushort addr_sa;

		addr_sa = (ushort)(sa_to_read * 2 + 0x80);
		int err_rtn = PCI_HlsReadWord(dev_hndl, addr_sa, sa_di);

		return err_rtn;
	}

	//レジスター読み込み
	public override unsafe int get_reg_sts(uint addr_to_read, ushort* rslt_data) {
		int err_rtn = PCI_HlsReadWord(dev_hndl, addr_to_read, rslt_data);
		return err_rtn;
	}

	//レジスター書き込み
	public override unsafe int set_reg_sts(uint addr_to_write, ushort set_data) {
		int err_rtn = PCI_HlsWriteWord(dev_hndl, addr_to_write, set_data);

		return err_rtn;
	}
	//レジスター読み込み
	public override unsafe int get_all_sat_sts(void* all_sa_ctrl) {
		int err_rtn = 0;
		ushort* dst = (ushort*)all_sa_ctrl;
		// Reads 64 words at addresses 0, 2, ... 126 into consecutive ushorts, so the buffer must
		// hold 64; only the last read's status is returned.
		for(int addr_sa = 0; addr_sa < 128; addr_sa = addr_sa + 2){
			err_rtn = PCI_HlsReadWord(dev_hndl, (ushort)addr_sa, dst);
			dst = dst + 1;
		}
		return err_rtn;
	}
	//指定SAのDoデータ出力
	public override unsafe int set_sat_do(byte sa_to_read, ushort sa_do) {
		ushort addr_sa;

		addr_sa = (ushort)(sa_to_read * 2 + 0x80);

		int err_rtn = PCI_HlsWriteWord(dev_hndl, addr_sa, sa_do);
		return err_rtn;
	}

	//デバイスハンドルのクローズ
	public override unsafe int close_hndl() {
		int err_rtn = PCI_HlsCloseHandle(dev_hndl);
		// The handle is nulled whatever the close returns, so later calls pass null until
		// init_hndl runs again.
		dev_hndl = (void*)0;
		return err_rtn;
	}

	//T-NETの稼働開始
	public override int strt_net() {
		int err_rtn = 0;
		return err_rtn;
	}

	//動作中エラーチェック
	public override uint get_last_error(){
		return PCI_HlsGetLastError();
	}

	//プログラムモジュールのリセット
	public override unsafe int set_int_sts() {

		// Clears status info and counter, then writes 0xF800 to 0x0586; only the write's status
		// survives.
		int err_rtn = PCI_HlsClearInt0StatusInfo(dev_hndl);
		err_rtn = PCI_HlsClearInt0Counter(dev_hndl);
		err_rtn = PCI_HlsWriteWord(dev_hndl, 0x0586, 0xF800);

		return err_rtn;
	}

	//内部ステータス情報取得
	public override unsafe int get_int_sts(ushort* rslt_data) {
		int err_rtn = PCI_HlsGetInt0StatusInfo(dev_hndl, (byte*)rslt_data);
		return err_rtn;
	}
	//ボードリセット
	public override unsafe int rst_board() {
		int err_rtn = PCI_HlsResetBoard(dev_hndl);
		// Blocks the calling thread for 100 ms after the reset, whatever its result.
		Thread.Sleep(100);
		return err_rtn;
	}
	//指定したチップに切り替える
	public override int sel_chip(ushort chip_no) {
		// Ignores chip_no and always returns 1.
		int err_rtn = 1;
		return err_rtn;
	}

	private void IMemberCleanup()
	{
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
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
