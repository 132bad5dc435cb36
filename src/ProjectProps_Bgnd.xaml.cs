/*
 * Dialog that edits a machine item's background image settings. The constructor loads the item
 * into the imageBgnd control, and the OK path writes the control back into the same item and
 * closes with a true dialog result. Saving is possible only while the owner main window reports an
 * admin logged in; otherwise Return and Cancel just close.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using static Omega.Project;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectProps_Bgnd.xaml
    /// </summary>
    public partial class ProjectProps_Bgnd : Window
    {
        private readonly MachineItem item;
        public ProjectProps_Bgnd(MachineItem item)
        {
            this.item = item;
            Owner = (MainWindow)Application.Current.MainWindow;

            InitializeComponent();

            imageBgnd.Set(item);

            // Children at indices 0, 2, 4 and so on get a yellow background, and odd indices keep
            // theirs. Reflection lets any child with a Brush-typed Background property be painted
            // without knowing its concrete type.
            for (int i = 0; i < ContentStackPanel.Children.Count; i++)
            {
                if (i % 2 != 0)
                    continue;

                UIElement ue = ContentStackPanel.Children[i];
                PropertyInfo? p1 = ue.GetType().GetProperty("Background");
                if (p1 != null && p1.PropertyType == typeof(Brush))
                {
                    p1.SetValue(ue, new SolidColorBrush(Colors.Yellow));
                }
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs after the first layout, so the rendered width becomes the smallest size the
            // user can shrink the window to, and the buttons stay at their measured widths.
            MinWidth = ActualWidth;
            btnOK.MinWidth = btnOK.MaxWidth = btnOK.ActualWidth;
            btnCancel.MinWidth = btnCancel.MaxWidth = btnCancel.ActualWidth;
            OKCANCEL.MinWidth = OKCANCEL.MaxWidth = OKCANCEL.ActualWidth;
            btnOK.IsEnabled = ((MainWindow)Owner).AdminLogged;
        }

        private void onOK()
        {
            imageBgnd.Get(item);
            DialogResult = true;
            Close();
        }

        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    if (((MainWindow)Owner).AdminLogged) onOK();
                    else Close();
                    break;
                case System.Windows.Input.Key.Escape:
                    Close();
                    break;
            }

        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            onOK();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

    }
}
