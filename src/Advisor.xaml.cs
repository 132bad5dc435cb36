/*
 * Shows the advisor text that the unit publishes for one machine (machine.advisorText), read-only,
 * owned by the main window and titled with the machine's name. The text is copied once when the
 * window opens; it is not refreshed while the window is shown.
 */
using static Omega.Project;
using System.Windows;

namespace Omega
{
    /// <summary>
    /// Interaction logic for Advisor.xaml
    /// </summary>
    public partial class Advisor : Window
    {
        /// <summary>
        /// Owner is set before the window is shown so that CenterOwner centres it over the main
        /// window.
        /// </summary>
        public Advisor(Machine machine, MainWindow mainWindow)
        {
            Owner = mainWindow;
            InitializeComponent();
            Title = Resource.Advisor + " - " + machine.mName;
            tbAdvice.Text = machine.advisorText.Value;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
