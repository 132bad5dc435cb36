/*
 * A modal password prompt that accepts only the admin password, checked through
 * App.IsAdminPassword. Enter and the button both run checkPassword and close with DialogResult
 * true only on a match, while Escape closes with false.
 */
using System.Windows;
using System.Windows.Input;

namespace Omega
{
    /// <summary>
    /// Interaction logic for Login.xaml
    /// </summary>
    public partial class Login : Window
    {
        public Login(Window Parent)
        {
            // Setting Owner to the parent keeps this dialog above that window.
            Owner = Parent;
            InitializeComponent();
            // Focus goes to the password box so the user can type at once.
            textbox.Focus();
        }

        internal bool checkPassword()
        {
            // An empty password is rejected before App.IsAdminPassword is called, with its own
            // message. Focus returns to the box and the dialog stays open.
            if (textbox.Password.Length <= 0)
            {
                MessageBox.Show(Resource.EnterPassword, Resource.Error);
                textbox.Focus();
                return false;
            }
            else
            if (!App.IsAdminPassword(textbox.Password))
            {
                MessageBox.Show(Resource.WrongPassword, Resource.Error);
                textbox.Focus();
                return false;
            } 
            
            return true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {   
            if (checkPassword())
            {
                // Setting DialogResult is only allowed when the window was opened with ShowDialog,
                // so this dialog must be shown modally.
                DialogResult = true;
                Close();
            }
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if (checkPassword())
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
