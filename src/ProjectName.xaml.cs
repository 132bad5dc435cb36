/*
 * Dialog that asks for a project name, prefilled with InitText with the caret at its end. Enter
 * rejects an empty name with a message and keeps the dialog open. The button sets DialogResult to
 * true whatever the text, and Escape closes with false.
 */
using System.Windows;
using System.Windows.Input;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectName.xaml
    /// </summary>
    public partial class ProjectName : Window
    {
        public ProjectName(Window Parent, string Title, string InitText)
        {
            Owner = Parent;
            InitializeComponent();
            this.Title = Title;
            textbox.Text = InitText;
            textbox.Focus();
            // InitText must not be null, because its Length is read.
            textbox.CaretIndex = InitText.Length;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if (textbox.Text.Length <= 0)
                    {
                        MessageBox.Show(Resource.PleaseEnterProjectName, Resource.Error);
                        textbox.Focus();
                    }
                    else
                    {
                        DialogResult = true;
                        Close();
                    }
                    break;
                case Key.Escape:
                    DialogResult = false;
                    Close();
                    break;
            }
        }
    }
}
