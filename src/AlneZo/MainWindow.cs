using System;
using System.Windows.Forms;

namespace AlneZo
{
    /// <summary>
    /// The program's main window. It holds the configuration that is shown, and its menus
    /// run the jobs on it.
    /// </summary>
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Every text key is the German text itself, and German is the only language the
        /// program holds, so the key is returned as it is.
        /// </summary>
        public static string _Text(string _key)
        {
            return _key;
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }

        public MainWindow()
        {
            Text = "AlneZo";
            Width = 900;
            Height = 600;
        }
    }
}
