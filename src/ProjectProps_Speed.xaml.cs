/*
 * Project properties dialog for a machine item, plus a converter that shows or hides elements by
 * matching a value. The constructor copies the project's stop-measurement flag, name and speed
 * settings into the controls. The OK path checks the name and writes all three back into the same
 * item before closing with a true dialog result. Saving is possible only while the owner main
 * window reports an admin logged in.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using static Omega.Project;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectProps_Speed.xaml
    /// </summary>

    public partial class ProjectProps : Window
    {
        private readonly MachineItem item;
        public ProjectProps(MachineItem item)
        {
            this.item = item;
            Owner = (MainWindow)Application.Current.MainWindow;

            InitializeComponent();

            cbStopMeasurement.IsChecked = item.mProject.StopMeas;
            tbName.Text = item.mProject.Name;
            opcSpeed.Set(item.mProject);

            // Same striping as the background dialog: children at indices 0, 2, 4 and so on turn
            // yellow when they have a Brush-typed Background.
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
            MinWidth = ActualWidth;
            MinHeight = ActualHeight;
            btnOK.MinWidth = btnOK.MaxWidth = btnOK.ActualWidth;
            btnCancel.MinWidth = btnCancel.MaxWidth = btnCancel.ActualWidth;
            OKCANCEL.MinWidth = OKCANCEL.MaxWidth = OKCANCEL.ActualWidth;
            btnOK.IsEnabled = ((MainWindow)Owner).AdminLogged;
        }

        private void onOK()
        {
            // An empty name stops the save and leaves the dialog open with focus back on the name
            // box.
            if (tbName.Text.Length == 0)
            {
                MessageBox.Show(Resource.EnterMachineName, Resource.Error);
                tbName.Focus();
                return;
            }
            // The name is stored on both the item and its project so the two match, and an
            // indeterminate checkbox counts as unchecked.
            item.mName = item.mProject.Name = tbName.Text;
           item.mProject.StopMeas = cbStopMeasurement.IsChecked ?? false;

            opcSpeed.Get(item.mProject);
            DialogResult = true;
            Close();
        }

        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    // Without admin rights, Return closes the dialog without saving.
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

    public class SpeedVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns Visible only when the bound value and the parameter give equal strings, e.g.
            // value 2 with parameter "2". A null on either side gives Collapsed. ConvertBack
            // throws, so the converter only works in one-way bindings.
            if (value == null || parameter == null)
                return Visibility.Collapsed;

            return value.ToString()?.Equals(parameter.ToString()) == true
             ? Visibility.Visible
             : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
