using System;
using System.Windows.Forms;

namespace DALLAVIO
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // System crash log: unhandled UI exceptions go to data\app_log.
            Application.ThreadException += (sender, e) => new Log(e.Exception);
            // The open result is ignored. If the open fails, the form still runs and every IO call
            // returns -1.
            Iic.Open_init();
            Application.Run(new Form_spi());
            Iic.Exit_close();
        }
    }
}
