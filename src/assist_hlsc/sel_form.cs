/*
 * Asks a yes/no question with a title, message and button texts given by the caller, and records
 * the answer in sel_result for the caller to read after ShowDialog returns.
 */
namespace assist_hlsc {
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Two-button question. sel_result is 1 after YES, 0 after NO, and the value given to the
    /// constructor when the dialog is closed without a button.
    /// </summary>
    public class sel_form : System.Windows.Forms.Form {

        public Int32 sel_result;

        private System.Windows.Forms.Label msg_label;
        private System.Windows.Forms.Button yes_btn;
        private System.Windows.Forms.Button no_btn;

        public sel_form(string title_in, string msg_in, string yes_in, string no_in, Int32 result_in)
        {
            InitializeComponent();
            Text = title_in;
            msg_label.Text = msg_in;
            yes_btn.Text = yes_in;
            no_btn.Text = no_in;
            sel_result = result_in;
        }

        private void InitializeComponent()
        {
            this.msg_label = new System.Windows.Forms.Label();
            this.yes_btn = new System.Windows.Forms.Button();
            this.no_btn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // msg_label
            // 
            this.msg_label.Location = new System.Drawing.Point(12, 12);
            this.msg_label.Name = "msg_label";
            this.msg_label.Size = new System.Drawing.Size(396, 60);
            this.msg_label.TabIndex = 0;
            // 
            // yes_btn
            // 
            this.yes_btn.Location = new System.Drawing.Point(200, 84);
            this.yes_btn.Name = "yes_btn";
            this.yes_btn.Size = new System.Drawing.Size(100, 30);
            this.yes_btn.TabIndex = 1;
            this.yes_btn.Click += new System.EventHandler(this.yes_btn_Click);
            // 
            // no_btn
            // 
            this.no_btn.Location = new System.Drawing.Point(308, 84);
            this.no_btn.Name = "no_btn";
            this.no_btn.Size = new System.Drawing.Size(100, 30);
            this.no_btn.TabIndex = 2;
            this.no_btn.Click += new System.EventHandler(this.no_btn_Click);
            // 
            // sel_form
            // 
            this.ClientSize = new System.Drawing.Size(420, 126);
            this.Controls.Add(this.msg_label);
            this.Controls.Add(this.yes_btn);
            this.Controls.Add(this.no_btn);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "sel_form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }

        private void yes_btn_Click(object sender, EventArgs e)
        {
            // The result is set before Close, so the caller sees 1 once ShowDialog returns.
            sel_result = 1;
            Close();
        }

        private void no_btn_Click(object sender, EventArgs e)
        {
            sel_result = 0;
            Close();
        }
    }
}
