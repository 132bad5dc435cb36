/*
 * Edits one machine or machine part in a modal window. The constructor fills the controls from the
 * object, and the selection handlers keep the ISO, limit and inheritance controls consistent
 * through checkLim. onOK validates the fields in order and writes each one back before closing
 * with DialogResult true. Machines get the device, stop-measurement and band-pass rows; parts lose
 * those rows and gain inheritance check boxes for velocity and acceleration limits. The
 * currentLimits and currentGroup fields carry the velocity-limit source and the chosen ISO group
 * between the handlers and onOK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using static Omega.Project;
using A3xxx;

namespace Omega
{
    public partial class MachinePartWindow : Window
    {
        MachineOrPart machinePart;
        /// <summary>
        /// The machine or part as it was when the dialog opened.
        /// </summary>
        readonly JsonMachinePart saved;

        /// <summary>
        /// Created only for parts, so null marks a machine and makes the inheritance helpers report
        /// false.
        /// </summary>
        CheckBox cbVelLimitsInherited = null;
        CheckBox cbAccLimitsInherited = null;
        /// <summary>
        /// Velocity-limit source as the handlers track it. checkLim reads it, while onOK saves from
        /// the cbLimits text instead.
        /// </summary>
        MachineOrPart.eLimits currentLimits;
        /// <summary>
        /// Changed only by cbIsoGroup_changed, so it follows the group combo's selection and
        /// becomes the saved Group in onOK.
        /// </summary>
        MachineOrPart.sGroup currentGroup = MachineOrPart.GetGroup(MachineOrPart.eGroup.Undef);

        public MachinePartWindow(MachineOrPart MachinePart)
        {
            // The main window is the owner; window_Loaded and tbKeyDown cast it back to MainWindow
            // for the admin check.
            Owner = System.Windows.Application.Current.MainWindow as MainWindow;

            InitializeComponent();

            machinePart = MachinePart;
            saved = machinePart.GetJson();

            if(machinePart.mName.Length > 0)
            {
                Title = Resource.Properties + ": " + machinePart.mName;
            }else if(machinePart is Machine)
            {
                Title = Resource.AddMachine;
            }else
            {
                Title = Resource.AddMachinePart;
            }

            // Every part except Undef is listed by its menu name, and cbIso_changed maps that name
            // back to the key.
            foreach (var item in MachineOrPart.Parts)
            {
                if (item.Key == MachineOrPart.ePart.Undef)
                    continue;
                cbIsoPart.Items.Add(item.Value.MenuName);
            }

            cbIsoPart.Text = MachineOrPart.Parts[machinePart.Group.Part].MenuName;
            // The group list must be filled for this part before a group name can be selected from
            // it.
            AdjustGroups(machinePart.Group.Part);
            cbISOGroup.Text = machinePart.Group.Name;

            var machine = machinePart as Project.Machine;
            if (machine != null)
            {
                // Shown as whole hertz, for example 2.0 and 3200.0 as "2-3200", which is the form
                // onOK parses back.
                cbBandPass.Text = string.Format("{0}-{1}", (int)machinePart.bandMinHz, (int)machinePart.bandMaxHz);

                foreach (var d in machine.mProject.A3xxxDevices)
                {
                    cbDevices.Items.Add(d.Name);
                    if (d == machine.device)
                    {
                        cbDevices.SelectedItem = d.Name;
                    }
                }
                // When no device matched and exactly one is available, that one is preselected.
                if (cbDevices.SelectedIndex == -1 && cbDevices.Items.Count == 1)
                {
                    cbDevices.SelectedIndex = 0;
                }
                cbEnabled.IsChecked = machine.StopMeas;
            }else
            {
                // Parts have no device or stop-measurement setting; their band-pass row is removed
                // further down.
                ContentStackPanel.Children.Remove(rowDevices);
                ContentStackPanel.Children.Remove(gridEnabled);
                cbVelLimitsInherited = new CheckBox();
                cbVelLimitsInherited.Content = Resource.Inherited + " ";
                cbVelLimitsInherited.IsChecked = machinePart.limitsInherited;
                cbVelLimitsInherited.VerticalAlignment = VerticalAlignment.Center;
                cbVelLimitsInherited.Checked += CbVelLimitsInherited_Checked;
                cbVelLimitsInherited.Unchecked += CbVelLimitsInherited_Checked;
                // Inserted before the bold heading label in the group's horizontal panel.
                groupLimits.Children.Insert(0, cbVelLimitsInherited);
            
                cbAccLimitsInherited = new CheckBox();
                cbAccLimitsInherited.Content = Resource.Inherited;
                cbAccLimitsInherited.IsChecked = machinePart.acclimitsInherited;
                cbAccLimitsInherited.VerticalAlignment = VerticalAlignment.Center;
                cbAccLimitsInherited.Checked += CbAccLimitsInherited_Checked;
                cbAccLimitsInherited.Unchecked += CbAccLimitsInherited_Checked;
                groupAccLimits.Children.Insert(0, cbAccLimitsInherited);

                // Drops the last row, the band-pass row, and every child placed in it. The index
                // advances only when nothing was removed, because a removal shifts the later
                // children down.
                int line = gridVelLimits.RowDefinitions.Count - 1;
                gridVelLimits.RowDefinitions.RemoveAt(line);
                for (int i = 0; i < gridVelLimits.Children.Count; )
                {
                    if (Grid.GetRow(gridVelLimits.Children[i]) == line)
                    {
                        gridVelLimits.Children.Remove(gridVelLimits.Children[i]);
                    }else
                    {
                        ++i;
                    }
                }
            }

            tbName.Text = machinePart.mName;

            speedCtrl.SetSpeed(machinePart);

            // SetVelLim sets currentLimits and the combos first. checkLim then decides which
            // controls are editable and, under ISO, overwrites the limit boxes with the group's
            // values.
            SetVelLim(machinePart.GetLimitPart());
            checkLim();

            // A machine always shows its own acceleration limits. A part shows those of
            // GetAccLimitPart, read-only while inherited.
            if (machinePart is Project.Machine)
            {
                tbLimAccW.Text = machinePart.userAccW.ToString();
                tbLimAccD.Text = machinePart.userAccD.ToString();
            }else if(cbAccLimitsInherited != null)
            {
                cbAccLimitsInherited.IsChecked = machinePart.acclimitsInherited;
                tbLimAccD.IsEnabled = tbLimAccW.IsEnabled = !isAccLimInherited();
                var accPart = machinePart.GetAccLimitPart();
                tbLimAccW.Text = accPart.userAccW.ToString();
                tbLimAccD.Text = accPart.userAccD.ToString();
            }

            tbName.Focus();
            tbName.CaretIndex = tbName.Text.Length;

            // Every even-indexed row of the content panel that exposes a Brush-typed Background
            // gets yellow. Reflection is used because the rows are of different element types. The
            // removals above change which rows count as even.
            for (int row = 0; row < ContentStackPanel.Children.Count; row++)
            {
                if (row % 2 == 0) {
                    var element = ContentStackPanel.Children[row];
                    var bProp = element.GetType().GetProperty("Background");
                    if (bProp != null && bProp.PropertyType == typeof(System.Windows.Media.Brush)) {
                        bProp.SetValue(element, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow));
                    }
                }
            }

            // Builds the popup for currentGroup's part, which is still Undef unless a group
            // selection has already set it.
            UpdatePopupHelpForIsoPart();
        }

        private void AdjustGroups(MachineOrPart.ePart part)
        {
            cbISOGroup.Items.Clear();
            foreach (var g in MachineOrPart.Groups)
            {
                if (g.Part == part)
                {
                    cbISOGroup.Items.Add(g.Name);
                }
            }
        }

        /// <summary>
        /// Shows limitPart's limit source, then the warning, danger and ISO selection of the part
        /// GetVelLimitsPart returns. Any limit value other than the two handled leaves the cbLimits
        /// text unchanged.
        /// </summary>
        private void SetVelLim(MachineOrPart limitPart)
        {
            currentLimits = limitPart.limits;
            switch (limitPart.limits)
            {
                case MachineOrPart.eLimits.LIMITS_ISO:
                    cbLimits.Text = Resource.limISO;
                    break;
                case MachineOrPart.eLimits.LIMITS_USER:
                    cbLimits.Text = Resource.limUser;
                    break;
            }

            var isoLimits = limitPart.GetVelLimitsPart();
            limW.Text = isoLimits.userLimW.ToString();
            limD.Text = isoLimits.userLimD.ToString();
            cbIsoPart.Text = MachineOrPart.Parts[isoLimits.Group.Part].MenuName;
            cbISOGroup.Text = isoLimits.Group.Name;
        }

        /// <summary>
        /// Freezes the size reached by SizeToContent: the window can widen but cannot shrink or
        /// change height, and OK and Cancel keep their width. OK is enabled only for a logged-in
        /// admin.
        /// </summary>
        void window_Loaded(object sender, RoutedEventArgs e)
        {
            MinWidth = ActualWidth;
            MinHeight = ActualHeight;
            MaxHeight = ActualHeight;
            btnOK.MinWidth = btnOK.MaxWidth = btnOK.ActualWidth;
            btnCancel.MinWidth = btnCancel.MaxWidth = btnCancel.ActualWidth;
            OKCANCEL.MinWidth = OKCANCEL.MaxWidth = OKCANCEL.ActualWidth;
            btnOK.IsEnabled = (Owner as MainWindow).AdminLogged;
        }

        /// <summary>
        /// Maps the chosen item's text back to a limit source. Only the two items declared in the
        /// XAML are expected; anything else throws.
        /// </summary>
        void limChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems[0] as ComboBoxItem;
            if (item == null)
                return;

            string selected = item.Content as string;
            if (selected == null)
                return;

            if(selected == Resource.limISO)
            {
                currentLimits = MachineOrPart.eLimits.LIMITS_ISO;
            }else if(selected == Resource.limUser)
            {
                currentLimits = MachineOrPart.eLimits.LIMITS_USER;
            }else
            {
                throw new NotImplementedException();
            }
            checkLim();
        }

        /// <summary>
        /// Rebuilds the popup content each time: the part's description in bold, then the name and
        /// description of every group belonging to that part.
        /// </summary>
        private void UpdatePopupHelpForIsoPart ()
        {
            var part = MachineOrPart.Parts[currentGroup.Part];
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            panel.Children.Add(new Label { Content = part.Description, FontWeight = FontWeights.Bold });

            foreach (var g in MachineOrPart.Groups)
            {
                if (g.Part != currentGroup.Part)
                    continue;
                panel.Children.Add(new Label { Content = g.Name, FontWeight = FontWeights.Bold });
                panel.Children.Add(new TextBlock() { Text = g.Description });
            }

            PartPopup.Child = new Border()
            {
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(2),
                Background = Brushes.AliceBlue,
                Child = panel
            };
        }

        /// <summary>
        /// Refills the group list for the part whose menu name was chosen and selects its first
        /// group, which runs cbIsoGroup_changed and updates currentGroup. A name that matches no
        /// part throws.
        /// </summary>
        void cbIso_changed(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (e.AddedItems[0] is string sel)
                {
                    MachineOrPart.ePart selectedPart = MachineOrPart.ePart.Undef;
                    foreach (var item in MachineOrPart.Parts)
                    {
                        if (item.Value.MenuName == sel)
                        {
                            selectedPart = item.Key;
                            break;
                        }
                    }

                    if (selectedPart == MachineOrPart.ePart.Undef)
                        throw new NotImplementedException();

                    AdjustGroups(selectedPart);
                    cbISOGroup.SelectedIndex = 0;

                    UpdatePopupHelpForIsoPart();

                    checkLim();
                }
            }
        }

        /// <summary>
        /// Looks the group up by name. The first group with that name wins, and an unknown name
        /// leaves currentGroup unchanged.
        /// </summary>
        void cbIsoGroup_changed(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count == 0)
                return;

            var item = e.AddedItems[0];
            var sel = item as string;
            if(sel == null)
                return;

            foreach (var g in MachineOrPart.Groups)
            {
                if (g.Name == sel)
                {
                    currentGroup = g;
                    break;
                }
            }
            checkLim();
        }

        /// <summary>
        /// Checking copies the parent's velocity limits into the controls. Unchecking keeps the
        /// shown values but, through checkLim, makes them editable again.
        /// </summary>
        private void CbVelLimitsInherited_Checked (object sender, RoutedEventArgs e)
        {
            if(cbVelLimitsInherited == null)
                return;

            if (cbVelLimitsInherited.IsChecked == true)
            {
                var parent = machinePart.mParent as MachineOrPart;
                if (parent != null)
                {
                    SetVelLim(parent.GetLimitPart());
                }
            }

            checkLim();
        }

        /// <summary>
        /// The acceleration boxes are editable only while inheritance is off; the shown values are
        /// not reloaded.
        /// </summary>
        private void CbAccLimitsInherited_Checked(object sender, RoutedEventArgs e)
        {
            if (cbAccLimitsInherited == null)
                return;
            tbLimAccW.IsEnabled = cbAccLimitsInherited.IsChecked == false;
            tbLimAccD.IsEnabled = cbAccLimitsInherited.IsChecked == false;
        }

        private bool isVelLimInherited()
        {
            if (cbVelLimitsInherited == null)
                return false;
            return cbVelLimitsInherited.IsChecked == true;
        }

        private bool isAccLimInherited()
        {
            if (cbAccLimitsInherited == null)
                return false;
            return cbAccLimitsInherited.IsChecked == true;
        }

        /// <summary>
        /// Reads the combo text, not currentLimits, to pick the limit source that gets saved.
        /// </summary>
        private bool IsIsoSelected ()
        {
            return cbLimits.Text == Resource.limISO;
        }

        /// <summary>
        /// Inheritance locks every velocity control except the help button. Under ISO the limit
        /// boxes are read-only and show the selected group's warning and danger values; under user
        /// limits they are editable and keep their text.
        /// </summary>
        private void checkLim ()
        {
            cbLimits.IsEnabled = !isVelLimInherited();
            var enabled = currentLimits == MachineOrPart.eLimits.LIMITS_ISO;
            cbIsoPart.IsEnabled = enabled && !isVelLimInherited();
            cbISOGroup.IsEnabled = enabled && !isVelLimInherited();
            isohelp.IsEnabled = enabled;

            limW.IsEnabled = !enabled && !isVelLimInherited();
            limD.IsEnabled = !enabled && !isVelLimInherited();

            if (enabled)
            {
                limW.Text = currentGroup.Warning.ToString();
                limD.Text = currentGroup.Danger.ToString();
            }
        }

        /// <summary>
        /// Checks run top to bottom, and each value is written to machinePart as soon as it passes.
        /// An early return therefore leaves the earlier fields already changed until OnClosing puts
        /// them back, and DialogResult is set only when every check passes.
        /// </summary>
        void onOK()
        {
            if (tbName.Text.Length == 0)
            {
                MessageBox.Show(Resource.EnterMachineName, Resource.Error);
                tbName.Focus();
                return;
            }

            // ParentContainName decides whether the name clashes; a clash is rejected before
            // anything is written.
            if (machinePart.ParentContainName(tbName.Text))
            {
                MessageBox.Show(Resource.ThisNameAlreadyExists, Resource.Error);
                tbName.Focus();
                return;
            }
            machinePart.mName = tbName.Text;
            var sp = speedCtrl.GetSpeed(machinePart.mProject);
            // A null speed ends the save here without a message and leaves the window open.
            if (sp == null)
                return;
            machinePart.speed = sp;
            machinePart.Group = currentGroup;
            machinePart.limitsInherited = isVelLimInherited();
            machinePart.limits = IsIsoSelected() ? MachineOrPart.eLimits.LIMITS_ISO : MachineOrPart.eLimits.LIMITS_USER ;
            double d;
            // The warning value must be a positive number.
            if(!double.TryParse(limW.Text, out d) || d <= 0)
            {
                MessageBox.Show(string.Format(Resource.VelWarning, limW.Text), Resource.Error);
                limW.Focus();
                return;
            }
            machinePart.userLimW = d;
            // Danger must exceed warning by more than ten percent. With a warning of 4.5 the
            // danger must be above 4.95, so 4.95 itself is rejected.
            if(!double.TryParse(limD.Text, out d) || d <= machinePart.userLimW * 1.1)
            {
                MessageBox.Show(string.Format(Resource.VelDanger, limD.Text), Resource.Error);
                limD.Focus();
                return;
            }
            machinePart.userLimD = d;

            machinePart.acclimitsInherited = isAccLimInherited();
            if (!double.TryParse(tbLimAccW.Text, out d) || d <= 0)
            {
                MessageBox.Show(string.Format(Resource.AccWarning, tbLimAccW.Text), Resource.Error);
                tbLimAccW.Focus();
                return;
            }
            machinePart.userAccW = d;

            // The same ten-percent rule as for velocity, applied to the acceleration values.
            if (!double.TryParse(tbLimAccD.Text, out d) || d <= machinePart.userAccW * 1.1)
            {
                MessageBox.Show(string.Format(Resource.AccDanger, tbLimAccD.Text), Resource.Error);
                tbLimAccD.Focus();
                return;
            }
            machinePart.userAccD = d;

            if (machinePart is Machine machine)
            {
                // Takes the first two numbers joined by a dash, with at most one space on each
                // side, anywhere in the text: "10 - 1000 Hz" gives 10 and 1000.
                var regex = new Regex(@"(\d+)\s?-\s?(\d+)", RegexOptions.IgnoreCase);
                var m = regex.Match(cbBandPass.Text);
                int mnHz = 2;
                int mxHz = 3200;
                // An accepted range starts at zero or above, ends at 25600 or below, and has its
                // minimum below its maximum. "100-50" and "0-30000" are both rejected.
                if (!m.Success || !int.TryParse(m.Groups[1].Value, out mnHz) || !int.TryParse(m.Groups[2].Value, out mxHz) || mnHz < 0 || mxHz > 25600 || mnHz >= mxHz)
                {
                    MessageBox.Show(Resource.InvalidBandpass, Resource.Error);
                    cbBandPass.Focus();
                    return;
                }
                machinePart.bandMinHz = mnHz;
                machinePart.bandMaxHz = mxHz;

                machine.diagType = Machine.eDiagType.General;
                machine.StopMeas = cbEnabled.IsChecked == true;
                // A device name that GetDeviceByName cannot resolve keeps the previous device,
                // while no selection at all blocks saving.
                if (cbDevices.SelectedItem != null)
                {
                    var dev = machine.mProject.GetDeviceByName(cbDevices.SelectedItem.ToString());
                    if (dev != null)
                        machine.device = dev;
                }else
                {
                    MessageBox.Show(Resource.PleaseSelectDevice, Resource.Error);
                    cbDevices.Focus();
                    return;
                }
            }
            DialogResult = true;
            Close();
        }

        private void IsoHelp_Click(object sender, RoutedEventArgs e)
        {
            PartPopup.IsOpen = true;
        }

        /// <summary>
        /// A dialog left without OK puts back the fields that onOK wrote before a failed check.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult != true)
                machinePart.ReadParamsFrom(saved);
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

        /// <summary>
        /// Enter saves only for an admin and otherwise closes without saving, matching the OK
        /// button's enabled state. Escape always closes.
        /// </summary>
        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    if ((Owner as MainWindow).AdminLogged)
                    {
                        onOK();
                    }else
                    {
                        Close();
                    }
                    break;
                case Key.Escape:
                    Close();
                    break;
            }
        }

        private void limD_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
    }
}
