using System;
using System.Configuration;
using System.Windows.Forms;

namespace SYTANOR.Hosted.Client
{
    static class Program
    {
        /// <summary>
        /// The gateway's address, from App.config.
        /// </summary>
        public static string CitrixServerBaseAddress => ConfigurationManager.AppSettings["CitrixServerBaseAddress"];

        /// <summary>
        /// The domain given to a user name saved without one, from App.config.
        /// </summary>
        public static string RDPDefaultDomain => ConfigurationManager.AppSettings["RDPDefaultDomain"];

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
