/*
 * Edits one measurement point in a modal dialog. The constructor copies the point's name, channel,
 * direction, speed and velocity and acceleration limits into the controls, and onOK validates them
 * back into the point field by field. A JSON snapshot taken at construction lets OnClosing restore
 * the point whenever the dialog closes without DialogResult true. Cancel, Escape or the close
 * button therefore undo any fields written before a failed check. The inherited-limit checkboxes
 * switch the limit boxes between user entry and computed defaults, and the machine threshold box
 * exists only when no point holds the threshold or this point does.
 */
using static Omega.Project;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Omega
{
    /// <summary>
    /// Interaction logic for MachinePointWindow.xaml
    /// </summary>
    public partial class MachinePointWindow : Window
    {
        /// <summary>
        /// Point being edited; its fields are written in onOK, one check at a time, so a failed
        /// check can leave earlier fields already changed until OnClosing puts them back.
        /// </summary>
        MachinePoint machinePoint;
        /// <summary>
        /// The point as it was when the dialog opened.
        /// </summary>
        readonly JsonMachinePoint saved;
        /// <summary>
        /// Threshold entry created in the constructor only when the machine has no threshold point
        /// or it is this one; it stays null otherwise, which is how onOK knows to skip the
        /// threshold.
        /// </summary>
        TextBox machThold = null;
  
        public MachinePointWindow(MachinePoint machinePoint)
        {
            // Owner is set before InitializeComponent and is later cast to MainWindow for the
            // admin check in window_Loaded and tbKeyDown.
            this.Owner = (MainWindow)Application.Current.MainWindow;
            InitializeComponent();

            this.machinePoint = machinePoint;
            // The snapshot is taken before any control writes back, so OnClosing can restore the
            // exact starting state.
            saved = machinePoint.GetJson();

            // An empty name marks a newly added point, so the title asks for a new point instead
            // of showing its properties.
            if (machinePoint.mName.Length > 0)
            {
                Title = Resource.Properties + ": " + machinePoint.mName;
            }
            else
            {
                Title = Resource.AddMeasPoint;
            }
                
            tbName.Text = machinePoint.mName;

            // Channels are offered as the strings 1 to 16 and SelectedItem is matched by string,
            // so a stored channel outside that range leaves nothing selected and onOK refuses to
            // save until one is picked.
            for (int i = 1; i <= 16; i++)
            {
                cbChannels.Items.Add(i.ToString());
            }
            cbChannels.SelectedItem = machinePoint.deviceChannel.ToString();

            // Any direction other than Axial shows as radial.
            switch (machinePoint.direction)
            {
                case MachinePoint.eDirection.Radial:
                default:
                    cbDirection.Text = Resource.dirRadial;
                    break;
                case MachinePoint.eDirection.Axial:
                    cbDirection.Text = Resource.dirAxial;
                    break;
            }

            speedCtrl.SetSpeed(machinePoint);

            // NaN limits leave the box empty; these values stay visible only when acceleration
            // limits are inherited and the parent is not a MachineOrPart, since every other path
            // below overwrites them.
            if (!double.IsNaN(machinePoint.limAccW)) tbLimAccW.Text = (machinePoint.limAccW).ToString();
            if (!double.IsNaN(machinePoint.limAccD)) tbLimAccD.Text = (machinePoint.limAccD).ToString();

            // VELOCITY LIMITS
            cbLimVelInherited.IsChecked = machinePoint.limVelInherited;
            // Inherited limits are shown but locked; the boxes still hold the numbers that onOK
            // will parse and store.
            tbLimVelW.IsEnabled = tbLimVelD.IsEnabled = !machinePoint.limVelInherited;

            if (!machinePoint.limVelInherited)
            {
                tbLimVelW.Text = (machinePoint.limVelW).ToString();
                tbLimVelD.Text = (machinePoint.limVelD).ToString();
            }
            else
            {
                double w = 1.0;   // Set the optimal limits obtained from the ISO 10816:Z0
                double d = 2.0;   // Set the optimal limits obtained from the ISO 10816:Z0
                // GetIsoLimits receives the defaults by reference, and whatever values it leaves
                // in them are shown.
                machinePoint.GetIsoLimits(ref w, ref d);
                tbLimVelW.Text = w.ToString();
                tbLimVelD.Text = d.ToString();
            }

            // ACCELERATION LIMITS
            cbLimAccInherited.IsChecked = machinePoint.limAccInherited;
            tbLimAccW.IsEnabled = tbLimAccD.IsEnabled = !machinePoint.limAccInherited;

            if (!machinePoint.limAccInherited)
            {
                tbLimAccW.Text = (machinePoint.limAccW).ToString();
                tbLimAccD.Text = (machinePoint.limAccD).ToString();
            }
            else
            {
                // Inherited acceleration limits here are the user values of the part that
                // GetAccLimitPart returns, not the bearing calculation used in
                // cbLimAccInherited_Checked.
                if (machinePoint.mParent is MachineOrPart machPart)
                {
                    MachineOrPart partAcc = machPart.GetAccLimitPart();

                    tbLimAccW.Text = partAcc.userAccW.ToString();
                    tbLimAccD.Text = partAcc.userAccD.ToString();
                }
            }

            // Focus lands in the name with the caret after the last character, so typing appends.
            tbName.Focus();
            tbName.CaretIndex = tbName.Text.Length;

            Machine machine = machinePoint.GetMachine();

            if (machine != null)
            {
                MachinePoint tholdPoint = machine.GetTholdPoint();
                
                // The threshold is editable here only if no point on the machine holds it yet or
                // this point is the holder; otherwise a read-only text names the holder's path.
                if (tholdPoint == null || tholdPoint == machinePoint)
                {
                    // A fixed 130-pixel column holds the entry box and the star column takes the
                    // unit label.
                    gridThold.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(130.0, GridUnitType.Pixel) });
                    gridThold.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

                    machThold = new TextBox() { Margin = new Thickness(0.0, 2.0, 3.0, 0.0) };

                    if (tholdPoint == null)
                    {
                        // With no holder yet the box starts at 0.
                        machThold.Text = string.Format("{0}", 0.0);
                    }
                    else
                    {
                        machThold.Text = (machinePoint.machThold_mms).ToString();
                    }

                    Grid.SetColumn(machThold, 0);
                    TextBlock mmSecTB = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Text = " mm/s" };
                    Grid.SetColumn(mmSecTB, 1);

                    gridThold.Children.Add(machThold);
                    gridThold.Children.Add(mmSecTB);
                }
                else
                {
                    gridThold.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.0, GridUnitType.Star) });

                    TextBlock definedInTB = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Text = "defined in " + tholdPoint.GetPathWithoutRoot() };
                    Grid.SetColumn(definedInTB, 0);

                    gridThold.Children.Add(definedInTB);

                }
            }

            //  Highlights the background of every second element
            for (int ix = 0; ix < ContentStackPanel.Children.Count; ix++)
            {
                // Even indexes 0, 2, 4 get the brush; reflection lets any child exposing a
                // Brush-typed Background be painted without knowing its type, and children without
                // one are skipped.
                if (ix % 2 == 0)
                {
                    UIElement element = ContentStackPanel.Children[ix];

                    // Check if the element has a property that allows setting its "Background" property
                    var property = element.GetType().GetProperty("Background");
                    if (property != null && property.PropertyType == typeof(Brush))
                    {
                        // Assign a yellow color to the visible background of the element
                        property.SetValue(element, new SolidColorBrush(Colors.Yellow));
                    }
                }
            }
        }

        /// <summary>
        /// When unchecked, the boxes are unlocked and keep whatever numbers they hold as a starting
        /// point for editing.
        /// </summary>
        private void cbLimVelInherited_Checked(object sender, RoutedEventArgs e)
        {
            tbLimVelW.IsEnabled = tbLimVelD.IsEnabled = cbLimVelInherited.IsChecked == false;
            if (cbLimVelInherited.IsChecked == true)
            {
                double w = 1.0;   // Set the optimal limits obtained from the ISO 10816:Z0
                double d = 2.0;   // Set the optimal limits obtained from the ISO 10816:Z0
                machinePoint.GetIsoLimits(ref w, ref d);
                tbLimVelW.Text = w.ToString();
                tbLimVelD.Text = d.ToString();
            }
        }

        private void cbLimAccInherited_Checked(object sender, RoutedEventArgs e)
        {
            tbLimAccW.IsEnabled = tbLimAccD.IsEnabled = cbLimAccInherited.IsChecked == false;

            if (cbLimAccInherited.IsChecked == true)
            {
                double w = 1.0;   // Set the optimal limits obtained from the VDI3839
                double d = 2.0;   // Set the optimal limits obtained from the VDI3839

                // Unlike the constructor, inherited acceleration limits are recomputed from
                // bearing limits at the speed currently entered in speedCtrl.
                machinePoint.GetBearingLimits(speedCtrl.GetSpeed(machinePoint.mProject), ref w, ref d);

                tbLimAccW.Text = w.ToString();
                tbLimAccD.Text = d.ToString();
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // The size after the first layout becomes the minimum, so the window can grow but
            // never shrink below its content.
            MinWidth = ActualWidth;
            MinHeight = ActualHeight;

            // Pinning min and max widths to the rendered width keeps the buttons at a fixed width
            // when the window is resized.
            btnOK.MinWidth = btnOK.MaxWidth = btnOK.ActualWidth;
            btnCancel.MinWidth = btnCancel.MaxWidth = btnCancel.ActualWidth;
            OKCANCEL.MinWidth = OKCANCEL.MaxWidth = OKCANCEL.ActualWidth;

            // Without an admin login OK is disabled, and tbKeyDown makes Enter close instead of
            // saving.
            btnOK.IsEnabled = (Owner as MainWindow).AdminLogged;
        }

        /// <summary>
        /// Validates in screen order and writes each field as soon as it passes. The first failure
        /// shows a message, focuses the offending control and returns with the dialog open. Only
        /// when every check passes is DialogResult set true, which stops OnClosing from restoring
        /// the snapshot.
        /// </summary>
        private void onOK()
        {
            // name

            if (tbName.Text.Length == 0)
            {
                MessageBox.Show(Resource.EnterMeasPointName, Resource.Error);
                tbName.Focus();
                return;
            }
            // Rejects a name already used under the same parent; whether this point's own
            // unchanged name counts is decided by ParentContainName.
            if (machinePoint.ParentContainName(tbName.Text))
            {
                MessageBox.Show(Resource.ThisNameAlreadyExists, Resource.Error);
                tbName.Focus();
                return;
            }

            machinePoint.mName = tbName.Text;

            // channel

            if (cbChannels.SelectedItem != null)
            {
                if (cbChannels.SelectedItem.ToString() != null) machinePoint.deviceChannel = byte.Parse(cbChannels.SelectedItem.ToString());
            }
            else
            {
                MessageBox.Show(Resource.PleaseSelectChannel, Resource.Error);
                cbChannels.Focus();
                return;
            }

            // speed

            Speed speed = speedCtrl.GetSpeed(machinePoint.mProject);

            // A null speed aborts without a message from this method, and the name and channel are
            // already written.
            if (speed == null)
            {
                return;
            }

            machinePoint.speed = speed;
            
            // direction

            if (cbDirection.Text == Resource.dirAxial)
            {
                machinePoint.direction = MachinePoint.eDirection.Axial;
            }
            else
            {
                machinePoint.direction = MachinePoint.eDirection.Radial;
            }
           
            // velocity limits

            machinePoint.limVelInherited = cbLimVelInherited.IsChecked.GetValueOrDefault();

            // The warning limit must parse and be a positive normal double, so 0, negatives, NaN,
            // infinity and subnormals are rejected.
            if (!double.TryParse(tbLimVelW.Text, out double value) || value <= 0 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.VelWarning, tbLimVelW.Text), Resource.Error);
                tbLimVelW.Focus();
                return;
            }
            machinePoint.limVelW = value;

            // The danger limit must be at least 10% above the warning: with warning 2.8, danger
            // 3.0 fails because 3.0 < 3.08, while 3.08 passes.
            if (!double.TryParse(tbLimVelD.Text, out value) || value < machinePoint.limVelW * 1.1 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.VelDanger, tbLimVelD.Text), Resource.Error);
                tbLimVelD.Focus();
                return;
            }
            machinePoint.limVelD = value;

            // ACCELERATION LIMITS

            machinePoint.limAccInherited = cbLimAccInherited.IsChecked.GetValueOrDefault();

            if (!double.TryParse(tbLimAccW.Text, out value) || value <= 0 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.AccWarning, tbLimAccW.Text), Resource.Error);
                tbLimAccW.Focus();
                return;
            }
            machinePoint.limAccW = value;

            if (!double.TryParse(tbLimAccD.Text, out value) || value < machinePoint.limAccW * 1.1 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.AccDanger, tbLimAccD.Text), Resource.Error);
                tbLimAccD.Focus();
                return;
            }
            machinePoint.limAccD = value;

            // Acceleration limits that pass are marked as given by value, whether they were
            // inherited or typed.
            machinePoint.limAccType = MachinePoint.eBearingLim.ByValue;
    
            if (!double.TryParse(tbLimAccW.Text, out value) || value <= 0 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.AccWarning, tbLimAccW.Text), Resource.Error);
                tbLimAccW.Focus();
                return;
            }
            machinePoint.limAccW = value;

            if (!double.TryParse(tbLimAccD.Text, out value) || value < machinePoint.limAccW * 1.1 || !Double.IsNormal(value))
            {
                MessageBox.Show(string.Format(Resource.AccDanger, tbLimAccD.Text), Resource.Error);
                tbLimAccD.Focus();
                return;
            }
            machinePoint.limAccD = value;

            if (machThold != null)
            {
                double x = 0;
                // Unlike the limits, the threshold may be zero, but it must parse and not be
                // negative.
                if (!double.TryParse(machThold.Text, out x) || x < 0)
                {
                    MessageBox.Show(string.Format(Resource.ThresholdNotAValidNumber, machThold.Text), Resource.Error);
                    machThold.Focus();
                    return;
                }
                machinePoint.machThold_mms = x;
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// A dialog left without OK puts back the fields that onOK wrote before a failed check.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult is true only after a successful onOK, so every other close restores the
            // snapshot.
            if (DialogResult != true)
                machinePoint.ReadParamsFrom(saved);
            base.OnClosing(e);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            onOK();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter saves only for a logged-in admin, matching the disabled OK button;
                    // otherwise it closes, which restores the snapshot.
                    if ((Owner as MainWindow).AdminLogged)
                    {
                        onOK();
                    }
                    else
                    {
                        Close();
                    }
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }
    }
}
