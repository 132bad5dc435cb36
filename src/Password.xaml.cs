/*
 * Dialog that sets or changes the admin password. If no admin password exists yet, the
 * old-password box is disabled and grayed, and onOK skips the old-password check. Otherwise the
 * old password must match. The new password and its confirmation must be equal before
 * App.SetAdminPassword stores it and the dialog closes with true. OK and Enter share onOK, while
 * Cancel and Escape close without saving.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Omega
{
    /// <summary>
    /// Interaction logic for Password.xaml
    /// </summary>
    public partial class Password : Window
    {
        public Password(Window Parent)
        {
            Owner = Parent;
            InitializeComponent();
            if (!App.AdminPasswordExist())
            {
                oldPassword.IsEnabled = false;
                oldPassword.Background = new SolidColorBrush(System.Drawing.Color.LightGray.ToMediaClr());
            }
        }


        private void onOK()
        {
            // AdminPasswordExist is checked again here rather than taken from the constructor.
            if (App.AdminPasswordExist() && !App.IsAdminPassword(oldPassword.Password))
            {
                MessageBox.Show(Resource.WrongOriginalPassword, Resource.Error);
                oldPassword.Focus();
            }
            else
            if (newPassword.Password != new2Password.Password)
            {
                MessageBox.Show(Resource.PasswordConfirmationDoesNotMatch, Resource.Error);
                newPassword.Focus();
            }
            else
            {
                App.SetAdminPassword(newPassword.Password);
                MessageBox.Show(Resource.PasswordWasUpdated, Resource.Info);
                DialogResult = true;
                Close();
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            onOK();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter: onOK(); break;
                case Key.Escape:
                    DialogResult = false;
                    Close();
                    break;
            }
        }
    }
}
