namespace assist_hlsc {
    using System;
    using System.Windows.Forms;

    static class Program {
        // The message loop is not tied to the selection dialog, which closes itself once a board
        // is opened; the application ends through Application.Exit.
        [STAThread]
        static void Main()
        {
            new nfs_hls_select().Show();
            Application.Run();
        }
    }
}
