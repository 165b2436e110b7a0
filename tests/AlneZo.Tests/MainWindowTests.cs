/*
 * Shows a new MainWindow, processes pending messages once, and checks that the window is visible
 * before disposing it.
 */
using System.Windows.Forms;
using AlneZo;
using Xunit;

namespace AlneZo.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void MainWindowOpens()
        {
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                Application.DoEvents();
                Assert.True(window.Visible);
            }
        }
    }
}
