/*
 * A board-selection dialog that lists the boards found by six driver controllers and opens a main
 * window for the one the user picks. The constructor creates the controllers, fills the list and
 * starts a timer that refreshes it every 10000 ms. Each list row maps to a controller type, a
 * sequence number and a board id through three parallel arrays. Picking a board reopens its
 * controller, asks whether to initialize, starts the main window (two for PCI2) and closes this
 * dialog. Changing the language recreates the controllers with the new setting.
 */
namespace assist_hlsc {
    using System;
    using System.Windows.Forms;

    public class nfs_hls_select : System.Windows.Forms.Form {

        private uint gui_lang;  // 0-日本語、1-英語
        private int updating;
        private int strt_mky_43_form;

        // セレクトリストの選択順を格納
        private byte board_cnt; // 接続しているバーテックスボードの数
        /// <summary>
        /// Parallel tables indexed by list row: sequence within the controller, board id, and
        /// controller type number.
        /// </summary>
        private byte[] board_seq_list;
        private byte[] board_id_list;
        private byte[] board_type_list;

        // function objects of vertex board drivers
        private HLSB_TMP_CTRL usb_ctrl; // USBドライバのコントロールポインタ
        private HLSB_TMP_CTRL nfs_ctrl; // NFSドライバのコントロールポインタ
        private HLSB_TMP_CTRL pci1_ctrl; // PCIドライバのコントロールポインタ
        private HLSB_TMP_CTRL pci2_ctrl; // PCIドライバのコントロールポインタ
        private HLSB_TMP_CTRL pcie_ctrl; // PCIEドライバのコントロールポインタ
        private HLSB_TMP_CTRL ram_ctrl; // RAMドライバのコントロールポインタ

        /// <summary>
        /// Set to 1 only after a board window has been opened; Dispose exits the application while
        /// it is still 0.
        /// </summary>
        private int has_been_closed;

        private System.Windows.Forms.Label board_sel_label;
        private System.Windows.Forms.ListBox board_sel_list;
        private System.Windows.Forms.GroupBox lang_label;
        private System.Windows.Forms.RadioButton english_button;
        private System.Windows.Forms.RadioButton japan_button;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private Button sel_btn;
        private System.Windows.Forms.Timer rfsh_tm;
        private System.ComponentModel.IContainer components;

        public nfs_hls_select()
        {
            InitializeComponent();
            // Each table holds 256 rows, one per listed board.
            board_seq_list = new byte[256];
            board_id_list = new byte[256];
            board_type_list = new byte[256];
            // Controllers must exist before rfsh_board_list, because it calls board_chk on each of
            // them.
            init_all_ctrl();
            rfsh_board_list();
            rfsh_tm.Start();
        }

        /// <summary>
        /// Builds new controller objects with the current gui_lang, replacing any earlier ones; the
        /// language handlers call it again.
        /// </summary>
        public void init_all_ctrl()
        {
            // ↓他に制御モジュールが必要になったら、ここに追加してください。
            usb_ctrl = new HLSB_USB_CTRL(gui_lang);
            nfs_ctrl = new HLSB_NFS_CTRL(gui_lang);
            pci1_ctrl = new HLSB_PCI_CTRL(gui_lang);
            pcie_ctrl = new HLSB_PCIE_CTRL(gui_lang);
            pci2_ctrl = new HLSB_PCI2_CTRL(gui_lang);
            ram_ctrl = new HLSB_RAM_CTRL(gui_lang);
            // ↑他に制御モジュールが必要になったら、ここに追加してください。
        }

        /// <summary>
        /// Lists the boards of every controller in type order (USB 0, NFS 1, PCI 2, PCIE 3, PCI2 4,
        /// RAM 5). The list is rebuilt only when the number of boards changes, so that a selection
        /// survives the periodic refresh.
        /// </summary>
        public unsafe void rfsh_board_list() 
        {
            // The position in this array is the type number stored in board_type_list, and the
            // switch in add_nfs_cunet_form maps it back to a controller, so the two orders must
            // match.
            HLSB_TMP_CTRL[] ctrl_list = { usb_ctrl, nfs_ctrl, pci1_ctrl, pcie_ctrl, pci2_ctrl, ram_ctrl };
            byte[] find_count = new byte[ctrl_list.Length];
            // One row of 256 ids per controller.
            byte[,] find_id_list = new byte[ctrl_list.Length, 256];
            int total_cnt = 0;

            fixed (byte* count_ptr = find_count, id_ptr = find_id_list)
            {
                for (int type = 0; type < ctrl_list.Length; type++)
                {
                    // Controller number type writes its count into find_count[type] and its ids
                    // into its own row, which starts at type*256 (type 2 starts at offset 512).
                    ctrl_list[type].board_chk(count_ptr + type, id_ptr + type * 256);
                    total_cnt += find_count[type];
                }
            }
            // The comparison is against the previous total, and board_cnt starts at 0. A change
            // that keeps the total the same, such as one board removed and another added, leaves
            // the list and tables as they were.
            if (total_cnt == board_cnt)
            {
                return;
            }

            board_cnt = (byte)total_cnt;
            board_sel_list.Items.Clear();
            int list_index = 0;
            for (int type = 0; type < ctrl_list.Length; type++)
            {
                for (int seq = 0; seq < find_count[type]; seq++)
                {
                    // Rows are added in the same order the ListBox is filled after Clear, so
                    // list_index matches the ListBox index. With 2 USB boards and 1 PCI board,
                    // rows 0 and 1 get type 0 with seq 0 and 1, and row 2 gets type 2 with seq 0.
                    board_seq_list[list_index] = (byte)seq;
                    board_id_list[list_index] = find_id_list[type, seq];
                    board_type_list[list_index] = (byte)type;
                    list_index++;
                    add_board_to_list(find_id_list[type, seq].ToString(), ctrl_list[type]);
                }
            }
        }

        public void add_board_to_list(string string_in, HLSB_TMP_CTRL hlsb_ctrl)
        {
            // For example, id 3 is shown as the board name followed by " ID3".
            String selection_list_string = hlsb_ctrl.board_name + " ID" + string_in;
            board_sel_list.Items.Add(selection_list_string);
        }
        public void add_nfs_cunet_form()
        {
            uint list_sel_index = 0;
            sel_form temp_sel_form = null;
            Form temp_form = null;
            HLSB_TMP_CTRL temp_ctrl_ptr = null;
            HLSB_TMP_CTRL sub_ctrl_ptr = null;
            Form temp_form2 = null;


            // With no selection, nothing is opened.
            if (board_sel_list.SelectedIndex == -1)
            {
                return;
            }

            list_sel_index = (uint)board_sel_list.SelectedIndex;

            // This is the board's position in its controller's board_chk result, not its id.
            int temp_board_seqno = board_seq_list[list_sel_index];

            uint temp_board_type = board_type_list[list_sel_index];

            switch (temp_board_type)
            {
                case 0:
                    // ***USB機器を選択しました。
                    temp_ctrl_ptr = usb_ctrl;
                    break;
                case 1:
                    // ***NFS機器を選択しました。
                    temp_ctrl_ptr = nfs_ctrl;
                    break;
                case 2:
                    // ***PCI機器を選択しました。
                    temp_ctrl_ptr = pci1_ctrl;
                    break;
                case 3:
                    // ***PCIE機器を選択しました。
                    temp_ctrl_ptr = pcie_ctrl;
                    break;
                case 4:
                    // ***PCI2機器を選択しました。
                    temp_ctrl_ptr = pci2_ctrl;
                    break;
                // Type 5 (RAM), and any other value, uses the RAM controller.
                default:
                    temp_ctrl_ptr = ram_ctrl;
                    break;
            }

            // The sequence number is set before the handle is closed and opened again and the
            // environment is checked, so these calls act on the chosen board.
            temp_ctrl_ptr.set_seq_id(temp_board_seqno);
            temp_ctrl_ptr.close_hndl();
            temp_ctrl_ptr.init_hndl();
            temp_ctrl_ptr.chk_envi();

            // The dialog's sel_result is passed on to start_main_window, which takes the
            // reset-and-initialize path only when it is 1.
            if (gui_lang == 1)
            {
                temp_sel_form = new sel_form("ASSIST-HLS",
                    "Do you initialize the application?\n(Initializes MKY36 registers and memories) ",
                    "YES", "NO", 0);
                temp_sel_form.ShowDialog();
            }
            else
            {
                temp_sel_form = new sel_form("ASSIST-HLS",
                    "アプリケーションの初期化を行いますか？\n(MKY36のレジスタとメモリを初期化します。) ",
                    "はい", "いいえ", 0);
                temp_sel_form.ShowDialog();
            }
            temp_ctrl_ptr.strt_net();
            // A PCI2 board gets two windows: chip 1 uses this controller with board number 1, and
            // chip 2 uses a new controller with board number 2. All other types use board number
            // 0.
            if (temp_board_type == 4)
            {
                temp_ctrl_ptr.sel_chip(1);
                temp_form = start_main_window(temp_ctrl_ptr, gui_lang, get_board_sel_num(),
                    temp_ctrl_ptr.board_name, 1, temp_sel_form.sel_result, null);

                sub_ctrl_ptr = new HLSB_PCI2_CTRL(gui_lang);
                sub_ctrl_ptr.sel_chip(2); // サブチップを使用する
                // The device handle opened above is shared by both chips' controllers; chip 2 takes
                // the other opening steps itself.
                sub_ctrl_ptr.set_seq_id(temp_board_seqno);
                sub_ctrl_ptr.chk_envi();
                sub_ctrl_ptr.strt_net();
                // The chip 1 window is passed in as the parent, and the next line links it back to
                // the chip 2 window.
                temp_form2 = start_main_window(sub_ctrl_ptr, gui_lang, get_board_sel_num(),
                    temp_ctrl_ptr.board_name, 2, temp_sel_form.sel_result, temp_form);
                ((assist_hls_form_ctrl)temp_form).winparent = temp_form2;
            }
            else
            {
                temp_form = start_main_window(temp_ctrl_ptr, gui_lang, get_board_sel_num(),
                    temp_ctrl_ptr.board_name, 0, temp_sel_form.sel_result, null);
            }
            // Keeps Dispose from exiting the application, since the board windows stay open after
            // this dialog closes.
            has_been_closed = 1;
            Close();
        }


        public void set_japanese()
        {
            Text = "使用機器選択";

            board_sel_label.Text = "使用機器選択";
            lang_label.Text = "言語(Language)";
            sel_btn.Text = "画面表示";
        }
        public void set_english()
        {
            Text = "Select board";

            board_sel_label.Text = "Select board";
            lang_label.Text = "Language(言語)";
            sel_btn.Text = "Display";
        }
        /// <summary>
        /// Needs a selection, because SelectedIndex is used directly as the row index;
        /// add_nfs_cunet_form checks this before calling it.
        /// </summary>
        public byte get_board_sel_num()
        {
            return board_id_list[board_sel_list.SelectedIndex];
        }
        /// <summary>
        /// Builds the main window. If sel_result is 1, it resets the board, initializes its
        /// registers, loads the configuration for board_no_in, and reads the current status.
        /// Otherwise it only calls init_all_window. Either way, the window is then shown and its
        /// background scan is started.
        /// </summary>
        public System.Windows.Forms.Form start_main_window(HLSB_TMP_CTRL sel_ctrl,
            uint gui_lang, uint board_id_in, string board_name,
            uint board_no_in, Int32 sel_result, Form parent_in)
        {
            var temp_form = new assist_hls_form_ctrl(sel_ctrl, gui_lang, board_id_in,
                board_name, board_no_in, parent_in);
            if (sel_result == 1)
            {
                sel_ctrl.rst_board();
                sel_ctrl.init_reg();
                temp_form.load_configue(board_no_in);
                temp_form.init_win();
                temp_form.get_cur_sts();
                temp_form.disp_form_name();

            }
            else
            {
                temp_form.init_all_window();
            }
            temp_form.Show();

            // BackgroundWorker.RunWorkerAsync throws while the worker is already running, so the
            // scan is only started when it is idle.
            if (!temp_form.scan_background.IsBusy)
            {
                temp_form.scan_background.RunWorkerAsync();
            }
            return temp_form;
        }

        /// <summary>
        /// Closing this dialog without opening a board ends the application.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                    if (has_been_closed == 0)
                    {
                        Application.Exit();
                    }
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

        /// <summary>
        /// Sets the refresh timer to 10000 ms, so the board list is checked every 10 seconds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(nfs_hls_select));
            this.board_sel_label = new System.Windows.Forms.Label();
            this.board_sel_list = new System.Windows.Forms.ListBox();
            this.lang_label = new System.Windows.Forms.GroupBox();
            this.english_button = new System.Windows.Forms.RadioButton();
            this.japan_button = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.sel_btn = new System.Windows.Forms.Button();
            this.rfsh_tm = new System.Windows.Forms.Timer(this.components);
            this.lang_label.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // board_sel_label
            // 
            this.board_sel_label.AutoSize = true;
            this.board_sel_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.board_sel_label.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.board_sel_label.Location = new System.Drawing.Point(4, 0);
            this.board_sel_label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.board_sel_label.Name = "board_sel_label";
            this.board_sel_label.Size = new System.Drawing.Size(303, 27);
            this.board_sel_label.TabIndex = 6;
            this.board_sel_label.Text = "使用機器選択";
            this.board_sel_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // board_sel_list
            // 
            this.board_sel_list.BackColor = System.Drawing.SystemColors.Window;
            this.board_sel_list.Dock = System.Windows.Forms.DockStyle.Fill;
            this.board_sel_list.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.board_sel_list.FormattingEnabled = true;
            this.board_sel_list.ItemHeight = 25;
            this.board_sel_list.Location = new System.Drawing.Point(24, 31);
            this.board_sel_list.Margin = new System.Windows.Forms.Padding(24, 4, 24, 4);
            this.board_sel_list.Name = "board_sel_list";
            this.board_sel_list.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.board_sel_list.Size = new System.Drawing.Size(263, 193);
            this.board_sel_list.TabIndex = 5;
            this.board_sel_list.DoubleClick += new System.EventHandler(this.board_sel_list_DoubleClick);
            // 
            // lang_label
            // 
            this.lang_label.Controls.Add(this.english_button);
            this.lang_label.Controls.Add(this.japan_button);
            this.lang_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lang_label.Location = new System.Drawing.Point(4, 232);
            this.lang_label.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.lang_label.Name = "lang_label";
            this.lang_label.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.lang_label.Size = new System.Drawing.Size(303, 54);
            this.lang_label.TabIndex = 10;
            this.lang_label.TabStop = false;
            this.lang_label.Text = "言語(Language)";
            // 
            // english_button
            // 
            this.english_button.AutoSize = true;
            this.english_button.Location = new System.Drawing.Point(140, 24);
            this.english_button.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.english_button.Name = "english_button";
            this.english_button.Size = new System.Drawing.Size(75, 21);
            this.english_button.TabIndex = 1;
            this.english_button.Text = "English";
            this.english_button.UseVisualStyleBackColor = true;
            this.english_button.CheckedChanged += new System.EventHandler(this.english_button_CheckedChanged);
            // 
            // japan_button
            // 
            this.japan_button.AutoSize = true;
            this.japan_button.Checked = true;
            this.japan_button.Location = new System.Drawing.Point(20, 24);
            this.japan_button.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.japan_button.Name = "japan_button";
            this.japan_button.Size = new System.Drawing.Size(71, 21);
            this.japan_button.TabIndex = 0;
            this.japan_button.TabStop = true;
            this.japan_button.Text = "日本語";
            this.japan_button.UseVisualStyleBackColor = true;
            this.japan_button.CheckedChanged += new System.EventHandler(this.japan_button_CheckedChanged);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.board_sel_label, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.lang_label, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.board_sel_list, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 8F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 58F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 18F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 16F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(311, 347);
            this.tableLayoutPanel1.TabIndex = 11;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.sel_btn, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(4, 294);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 27F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(303, 49);
            this.tableLayoutPanel2.TabIndex = 2;
            // 
            // sel_btn
            // 
            this.sel_btn.BackColor = System.Drawing.Color.LightCyan;
            this.sel_btn.Dock = System.Windows.Forms.DockStyle.Right;
            this.sel_btn.FlatStyle = FlatStyle.System;
            this.sel_btn.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.sel_btn.ForeColor = System.Drawing.Color.Black;
            this.sel_btn.Location = new System.Drawing.Point(156, 4);
            this.sel_btn.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.sel_btn.Name = "sel_btn";
            this.sel_btn.Size = new System.Drawing.Size(143, 41);
            this.sel_btn.TabIndex = 7;
            this.sel_btn.Text = "画面表示";
            this.sel_btn.UseVisualStyleBackColor = false;
            this.sel_btn.Click += new System.EventHandler(this.sel_btn_Click);
            // 
            // rfsh_tm
            // 
            this.rfsh_tm.Interval = 10000;
            this.rfsh_tm.Tick += new System.EventHandler(this.rfsh_tm_Tick);
            // 
            // nfs_hls_select
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(311, 347);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(326, 382);
            this.Name = "nfs_hls_select";
            this.Text = "nfs_hls_select";
            this.lang_label.ResumeLayout(false);
            this.lang_label.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void sel_btn_Click(object sender, EventArgs e)
        {
            add_nfs_cunet_form();
        }

        /// <summary>
        /// gui_lang is set before init_all_ctrl, so the new controllers get the new language.
        /// </summary>
        private void japan_button_CheckedChanged(object sender, EventArgs e)
        {
            set_japanese();
            gui_lang = 0;
            init_all_ctrl();
        }

        private void english_button_CheckedChanged(object sender, EventArgs e)
        {
            set_english();
            gui_lang = 1;
            init_all_ctrl();
        }

        private void board_sel_list_DoubleClick(object sender, EventArgs e)
        {
            add_nfs_cunet_form();
        }

        /// <summary>
        /// Calls rfsh_board_list, which rebuilds the list only when the board count has changed.
        /// </summary>
        private void rfsh_tm_Tick(object sender, EventArgs e)
        {
            rfsh_board_list();
        }
    }
}
