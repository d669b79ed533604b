/*
 * Shows one chip's 64 SAs in a grid with status, DO and DI columns, plus a status line with the
 * library version and the control registers. After construction, load_configue writes the channel
 * and scan settings. init_all_window then builds the grid, fills it once and sets the title. From
 * then on, scan_background has the UI thread refill the grid through get_cur_sts. A DO value typed
 * into the grid is parsed as hex and written to the board. All hardware access goes through the
 * HLSB_TMP_CTRL passed in, so the window works the same for every board kind.
 */
namespace assist_hlsc {
    using System;
    using System.ComponentModel;
    using System.Configuration;
    using System.Globalization;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Monitoring window of one chip: status, DO and DI of the 64 SAs and the board's status line,
    /// kept current by scan_background. Closing it ends the application.
    /// </summary>
    public class assist_hls_form_ctrl : System.Windows.Forms.Form {

        private HLSB_TMP_CTRL sel_ctrl;
        private uint gui_lang;  // 0-日本語、1-英語
        private uint board_id;
        private string board_name;
        private uint board_no;  // 0-シングルチップ、1/2-PCI2のチップ番号

        // PCI2 の場合、もう一方のチップの画面
        public Form winparent;

        private System.Windows.Forms.DataGridView sa_grid;
        private System.Windows.Forms.DataGridViewTextBoxColumn sa_col;
        private System.Windows.Forms.DataGridViewTextBoxColumn sts_col;
        private System.Windows.Forms.DataGridViewTextBoxColumn do_col;
        private System.Windows.Forms.DataGridViewTextBoxColumn di_col;
        private System.Windows.Forms.Label sts_label;
        public System.ComponentModel.BackgroundWorker scan_background;

        public assist_hls_form_ctrl(HLSB_TMP_CTRL sel_ctrl_in, uint gui_lang_in, uint board_id_in,
            string board_name_in, uint board_no_in, Form parent_in)
        {
            InitializeComponent();
            sel_ctrl = sel_ctrl_in;
            gui_lang = gui_lang_in;
            board_id = board_id_in;
            board_name = board_name_in;
            board_no = board_no_in;
            winparent = parent_in;
        }

        // 設定ファイル(App.config)からボード番号ごとの設定を読み込み、ボードに設定する
        public void load_configue(uint board_no_in)
        {
            var settings = ConfigurationManager.AppSettings;
            // Each key carries the board number as a suffix, so board_no_in 1 reads hub_num1,
            // full_dup1, bps_num1 and last_sa1. A missing key converts to 0, and a non-numeric one
            // throws. The channel register is set before continuous scan starts.
            sel_ctrl.basic_ctrl_reg_set(Convert.ToByte(settings["hub_num" + board_no_in]),
                Convert.ToInt32(settings["full_dup" + board_no_in]),
                Convert.ToByte(settings["bps_num" + board_no_in]));
            sel_ctrl.set_continuous_scan(Convert.ToByte(settings["last_sa" + board_no_in]));
        }

        public void init_win()
        {
            // 0 selects Japanese; any other value gives English headers.
            if (gui_lang == 0)
            {
                sts_col.HeaderText = "ステータス";
                do_col.HeaderText = "出力(DO)";
                di_col.HeaderText = "入力(DI)";
            }
            else
            {
                sts_col.HeaderText = "Status";
                do_col.HeaderText = "Output(DO)";
                di_col.HeaderText = "Input(DI)";
            }
            // The rows are rebuilt so that the row index equals the SA number, which get_cur_sts
            // and sa_grid_CellEndEdit rely on.
            sa_grid.Rows.Clear();
            for (int sa = 0; sa < 64; sa++)
            {
                sa_grid.Rows.Add(sa.ToString());
            }
        }

        public unsafe void get_cur_sts()
        {
            // Stack buffer for get_all_sat_sts, which writes exactly 64 words.
            ushort* all_sts = stackalloc ushort[64];
            ushort sa_do, sa_di, ch_reg, scan_reg, int_sts;

            sel_ctrl.get_all_sat_sts(all_sts);
            for (byte sa = 0; sa < 64; sa++)
            {
                sel_ctrl.get_sat_do(sa, &sa_do);
                sel_ctrl.get_sat_di(sa, &sa_di);
                DataGridViewCellCollection cells = sa_grid.Rows[sa].Cells;
                // Cells 1 to 3 are status, DO and DI, in the column order set in
                // InitializeComponent. X4 shows 0x0312 as 0312.
                cells[1].Value = all_sts[sa].ToString("X4");
                // 編集中の DO は上書きしない
                if (!cells[2].IsInEditMode) cells[2].Value = sa_do.ToString("X4");
                cells[3].Value = sa_di.ToString("X4");
            }
            sel_ctrl.get_reg_sts(0x058E, &ch_reg);
            sel_ctrl.get_reg_sts(0x0580, &scan_reg);
            sel_ctrl.get_int_sts(&int_sts);
            // dll_version is set by chk_envi and shows 0000 if that was never called. ERR is the
            // library's last error.
            sts_label.Text = "DLL " + sel_ctrl.dll_version.ToString("X4") + "  CH " + ch_reg.ToString("X4")
                + "  SCAN " + scan_reg.ToString("X4") + "  INT " + int_sts.ToString("X4")
                + "  ERR " + sel_ctrl.get_last_error().ToString("X4");
        }

        public void disp_form_name()
        {
            // board_no 0 gives a title such as HLS-36NFS ID3. A value of 1 or 2 adds a chip
            // suffix, as in HLSB-36PCI2 ID6 CHIP1.
            Text = board_name + " ID" + board_id + (board_no != 0 ? " CHIP" + board_no : "");
        }

        // ボードを初期化せずに画面を表示する
        public void init_all_window()
        {
            // The grid must have its 64 rows before get_cur_sts indexes them.
            init_win();
            get_cur_sts();
            disp_form_name();
        }

        private void InitializeComponent()
        {
            this.sa_grid = new System.Windows.Forms.DataGridView();
            this.sa_col = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sts_col = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.do_col = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.di_col = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sts_label = new System.Windows.Forms.Label();
            this.scan_background = new System.ComponentModel.BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.sa_grid)).BeginInit();
            this.SuspendLayout();
            // 
            // sa_grid
            // 
            this.sa_grid.AllowUserToAddRows = false;
            this.sa_grid.AllowUserToDeleteRows = false;
            this.sa_grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.sa_col,
            this.sts_col,
            this.do_col,
            this.di_col});
            this.sa_grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sa_grid.Name = "sa_grid";
            this.sa_grid.RowHeadersVisible = false;
            this.sa_grid.TabIndex = 0;
            this.sa_grid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.sa_grid_CellEndEdit);
            // 
            // sa_col
            // 
            this.sa_col.HeaderText = "SA";
            this.sa_col.Name = "sa_col";
            this.sa_col.ReadOnly = true;
            // 
            // sts_col
            // 
            this.sts_col.Name = "sts_col";
            this.sts_col.ReadOnly = true;
            // 
            // do_col
            // 
            this.do_col.Name = "do_col";
            // 
            // di_col
            // 
            this.di_col.Name = "di_col";
            this.di_col.ReadOnly = true;
            // 
            // sts_label
            // 
            this.sts_label.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.sts_label.Name = "sts_label";
            this.sts_label.Size = new System.Drawing.Size(440, 24);
            this.sts_label.TabIndex = 1;
            // 
            // scan_background
            // 
            this.scan_background.WorkerReportsProgress = true;
            this.scan_background.WorkerSupportsCancellation = true;
            this.scan_background.DoWork += new System.ComponentModel.DoWorkEventHandler(this.scan_background_DoWork);
            this.scan_background.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.scan_background_ProgressChanged);
            // 
            // assist_hls_form_ctrl
            // 
            this.ClientSize = new System.Drawing.Size(440, 600);
            this.Controls.Add(this.sa_grid);
            this.Controls.Add(this.sts_label);
            this.Name = "assist_hls_form_ctrl";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.assist_hls_form_ctrl_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.sa_grid)).EndInit();
            this.ResumeLayout(false);

        }

        // 編集された DO (16進 0～FFFF) を出力する
        private void sa_grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            ushort sa_do;
            // Only the DO column is editable, so only DO edits reach this handler, and the row
            // index is the SA. The text is parsed as hex: 1a1 gives 0x01A1, while 12345 exceeds
            // 0xFFFF, fails to parse and nothing is written.
            if (ushort.TryParse(Convert.ToString(sa_grid[e.ColumnIndex, e.RowIndex].Value),
                NumberStyles.AllowHexSpecifier, null, out sa_do))
            {
                sel_ctrl.set_sat_do((byte)e.RowIndex, sa_do);
            }
        }

        // 約0.5秒ごとに画面スレッドで get_cur_sts を実行させる
        private void scan_background_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and touches no control. ReportProgress raises
            // ProgressChanged on the UI thread, where the board is read and the grid updated. The
            // loop ends once CancelAsync has been called.
            while (!scan_background.CancellationPending)
            {
                scan_background.ReportProgress(0);
                Thread.Sleep(500);
            }
        }

        private void scan_background_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A report queued before the window was disposed can still arrive. Without this check,
            // get_cur_sts would use disposed controls.
            if (!IsDisposed)
            {
                get_cur_sts();
            }
        }

        private void assist_hls_form_ctrl_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the scan loop, then ends the application, which also closes the other chip's
            // window.
            scan_background.CancelAsync();
            Application.Exit();
        }
    }
}
