/*
 * Lets the user pick and edit where a machine's or measuring point's speed comes from, then turns
 * the entries back into a Project.Speed. The constructor fills the channel and tacho lists and
 * drops disabled speed types. SetSpeed then loads an item's Speed into the controls, first letting
 * UpdateDeviceOpcSpdInput add or remove the OPC choice. Changing the type fills that type's fields
 * with defaults. GetSpeed checks every field and builds a new Speed, or shows a message, focuses
 * the bad field and returns null. The projectSpeed field is the shared state: SetMinMax reads the
 * loaded limits from it.
 */
using Opc.Ua;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Omega
{
    /// <summary>
    /// Interaction logic for SpeedControl.xaml
    /// </summary>
    public partial class SpeedControl : UserControl
    {
        /// <summary>
        /// Starts as a default Speed so SetMinMax works before SetSpeed; SetSpeed then points it at
        /// the item's own Speed object, so writes through it change that item.
        /// </summary>
        private Project.Speed projectSpeed = new Project.Speed();

        public SpeedControl()
        {
            InitializeComponent();

            // Channels are listed as text "1" to "16"; the AC branch of GetSpeed accepts only this
            // range, while the interval branch accepts any byte.
            for (int i = 1; i <= 16; ++i)
            {
                cbFromACVibChannel.Items.Add(i.ToString());
                cbFromACLineChannel.Items.Add(i.ToString());
                cbIntervalChannel.Items.Add(i.ToString());
            }

            // Letters A to D stand for tacho indices 0 to 3, matching TachoIdx2Str and the
            // conversion in GetSpeed.
            for (char c = 'A'; c <= 'D'; ++c)
                cbTacho.Items.Add(c.ToString());

            // Disabled speed types are taken out of the type list by their display text so they
            // cannot be chosen.
            if (!App.settings.EnableFromAC)
            {
                RemoveType(Resource.spdFromAc);
            }
            if (!App.settings.EnableFromInterval)
            {
                RemoveType(Resource.spdInterval);
            }
        }

        /// <summary>
        /// Shows the OPC input type only while the project has OPC speed inputs; AddType adds
        /// nothing if the entry exists, so repeated calls don't duplicate it.
        /// </summary>
        public void UpdateDeviceOpcSpdInput(Project proj)
        {
            if (proj.opcSpeeds.inputs.Count > 0)
            {
                AddType(Resource.spdOpcInput);

                cbOpcInput.Items.Clear();

                foreach (var ain in proj.opcSpeeds.inputs)
                {
                    // Only names are listed; GetSpeed maps the chosen name back to an id through
                    // GetOpcSpeedInputByName.
                    cbOpcInput.Items.Add(ain.Value.name);
                }
            }
            else
            {
                // Moves the selection away from the OPC entry before that entry is removed.
                if (cbSpeedType.Text == Resource.spdOpcInput)
                    cbSpeedType.Text = Resource.spdInherited;

                RemoveType(Resource.spdOpcInput);

                cbOpcInput.Items.Clear();
            }
        }

        /// <summary>
        /// The four mmEnable elements and both limit boxes always change together; fixed RPM and
        /// ratio turn them off because their GetSpeed branches never save limits.
        /// </summary>
        private void EnableMinMax(bool Enable)
        {
            mmEnable.IsEnabled = mmEnable2.IsEnabled = mmEnable3.IsEnabled = mmEnable4.IsEnabled =
            cbSpdMin.IsEnabled = cbSpdMax.IsEnabled = Enable;
        }

        /// <summary>
        /// Collapsing cbSpdMin also makes SaveMinMax skip the limits, so the returned Speed keeps
        /// its default limits.
        /// </summary>
        private void HideMinMax()
        {
            mmEnable.Visibility = mmEnable2.Visibility = mmEnable3.Visibility = mmEnable4.Visibility =
            cbSpdMin.Visibility = cbSpdMax.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Index 0 is the "no limit" entry, the mirror of SaveSpeedCB storing 0 for min and
        /// PositiveInfinity for max; for example, a stored max of 3000 shows as "3000", and
        /// infinity or NaN selects index 0.
        /// </summary>
        private void SetMinMax()
        {
            if (projectSpeed.RequiredFromRPM == 0d)
                cbSpdMin.SelectedIndex = 0;
            else
                cbSpdMin.Text = projectSpeed.RequiredFromRPM.ToString();

            if ((projectSpeed.RequiredToRPM == Double.MaxValue) || (projectSpeed.RequiredToRPM == Double.PositiveInfinity) || (Double.IsNaN(projectSpeed.RequiredToRPM)))
                cbSpdMax.SelectedIndex = 0;
            else
                cbSpdMax.Text = projectSpeed.RequiredToRPM.ToString();
        }

        /// <summary>
        /// Adds the index to 'A', so 0 gives "A" and 3 gives "D"; the index is not range-checked.
        /// </summary>
        private string TachoIdx2Str(int idx)
        {
            return ((char)('A' + idx)).ToString();
        }

        /// <summary>
        /// Resets the newly chosen type's fields to defaults. If SetSpeed's assignment of the type
        /// text raises this handler, the stored values it writes next overwrite these defaults.
        /// </summary>
        private void cbSpeedType_changed(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is only cleared.
            if (e.AddedItems.Count == 0)
                return;

            // Entries are ComboBoxItems whose Content is a resource string, compared with the
            // Resource names below.
            var item = e.AddedItems[0] as ComboBoxItem;
            if (item == null)
                return;

            string? cont = item.Content as string;
            if (cont == null)
                return;

            if (cont == Resource.spdRPM)
            {
                // Fixed RPM starts at 1500 and uses no speed limits.
                tbRPM.Text = "1500";
                EnableMinMax(false);
            }
            else if (cont == Resource.spdTachoOnBoard)
            {
                EnableMinMax(true);
                // Limits are refilled from the loaded projectSpeed, not from values typed earlier.
                SetMinMax();
            }
            else if (cont == Resource.spdTachoFromBoard)
            {
                cbTacho.Text = TachoIdx2Str(0);
                EnableMinMax(true);
                SetMinMax();
            }
            else if (cont == Resource.spdInterval)
            {
                // Default interval bounds 600 and 3000 on channel 1.
                tbIntervalMin.Text = "600";
                tbIntervalMax.Text = "3000";
                cbIntervalChannel.Text = "1";
                EnableMinMax(true);
                SetMinMax();
            }
            else if (cont == Resource.spdInherited)
            {
                // A ratio of 1 makes the speed equal to the parent's.
                tbInherit.Text = "1";
                EnableMinMax(false);
            }
            else if (cont == Resource.spdOpcInput)
            {
                cbOpcInput.SelectedIndex = 0;
                EnableMinMax(true);
                SetMinMax();
            }
            else if (cont == Resource.spdFromAc)
            {
                // Defaults pass GetSpeed's checks: both channels lie in 1 to 16, and 4 poles is
                // even and at least 2.
                cbFromACVibChannel.Text = "1";
                cbFromAcPoles.Text = "4";
                cbFromACLineChannel.Text = "2";
                EnableMinMax(true);
                SetMinMax();
            }
        }

        /// <summary>
        /// Matches on the text of each entry's Content; if no entry matches, nothing is removed.
        /// </summary>
        private void RemoveType(string strItem)
        {
            var item = cbSpeedType.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (item.Content.ToString() == strItem));
            if (item != null)
                 cbSpeedType.Items.Remove(item);
        }

        /// <summary>
        /// A new entry is appended at the end of the list.
        /// </summary>
        private void AddType(string strItem)
        {
            var existing = cbSpeedType.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (item.Content.ToString() == strItem));
            if (existing == null)
            {
                var newItem = new ComboBoxItem() { Content = strItem };
                cbSpeedType.Items.Add(newItem);
            }
        }
        /// <summary>
        /// Machines lose the ratio-to-parent choice. Points lose grid row 2 and the limit controls,
        /// so their limits are never edited or saved.
        /// </summary>
        public void SetSpeed(Project.MachineItem machitem)
        {
            projectSpeed = machitem.speed;
            if (machitem as Project.Machine != null)
            {
                RemoveType(Resource.spdInherited);
            }
            else
            {
                spdGrid.RowDefinitions.RemoveAt(2);
                HideMinMax();
            }
            UpdateDeviceOpcSpdInput(machitem.mProject);
            // Undef is shown as an on-board tacho; an unknown type leaves the controls untouched.
            switch (projectSpeed.TypeId)
            {
                default:
                    break;
                case Project.Speed.eTypeId.Undef:
                case Project.Speed.eTypeId.Tacho:
                    cbSpeedType.Text = Resource.spdTachoOnBoard;
                    EnableMinMax(true);
                    SetMinMax();
                    break;
                case Project.Speed.eTypeId.TachoFromBoard:
                    cbSpeedType.Text = Resource.spdTachoFromBoard;
                    cbTacho.Text = TachoIdx2Str(projectSpeed.TachoIdx);
                    EnableMinMax(true);
                    SetMinMax();
                    break;
                case Project.Speed.eTypeId.RPM:
                    cbSpeedType.Text = Resource.spdRPM;
                    tbRPM.Text = projectSpeed.RPM.ToString();
                    EnableMinMax(false);
                    break;
                case Project.Speed.eTypeId.Interval:
                    cbSpeedType.Text = Resource.spdInterval;
                    // A channel of 255 is replaced by the point's deviceChannel, or by 0 when that
                    // is also 255 or the item is not a point; this writes into the item's own
                    // Speed, and 0 is not among the listed channels.
                    if (projectSpeed.VibrationChannel == 255)
                    {
                        var pnt = machitem as Project.MachinePoint;
                        if (pnt != null)
                        {
                            if (pnt.deviceChannel == 255)
                                projectSpeed.VibrationChannel = 0;
                            else
                                projectSpeed.VibrationChannel = pnt.deviceChannel;
                        }
                        else
                            projectSpeed.VibrationChannel = 0;
                    }
                    tbIntervalMin.Text = projectSpeed.IntervalFrom.ToString();
                    tbIntervalMax.Text = projectSpeed.IntervalTo.ToString();
                    cbIntervalChannel.Text = projectSpeed.VibrationChannel.ToString();
                    EnableMinMax(true);
                    SetMinMax();
                    break;
                case Project.Speed.eTypeId.FromAC:
                    cbSpeedType.Text = Resource.spdFromAc;
                    cbFromACVibChannel.Text = projectSpeed.VibrationChannel.ToString();
                    cbFromAcPoles.Text = projectSpeed.AcPoles.ToString();
                    cbFromACLineChannel.Text = projectSpeed.AcChannel.ToString();
                    EnableMinMax(true);
                    SetMinMax();
                    break;
                case Project.Speed.eTypeId.OpcInput:
                    cbSpeedType.Text = Resource.spdOpcInput;
                    // An OPC input id that no longer exists shows as empty text, which GetSpeed
                    // then stores as id 0.
                    string opcname = "";
                    var op = machitem.mProject.GetOpcSpeedInputById(projectSpeed.opcInput_id);
                    if (op != null) opcname = op.name;
                    cbOpcInput.Text = opcname;
                    EnableMinMax(true);
                    SetMinMax();
                    break;
                case Project.Speed.eTypeId.Ratio:
                    // The Ratio type is shown under the inherited entry.
                    cbSpeedType.Text = Resource.spdInherited;
                    tbInherit.Text = projectSpeed.Ratio.ToString();
                    EnableMinMax(false);
                    break;
            }

        }

        /// <summary>
        /// Index 0 means "no limit" and yields NoneVal. Any other selection or typed text must
        /// parse as a number of at least 0; "abc", "-5" or "NaN" shows an error naming cbc, focuses
        /// the box and returns false.
        /// </summary>
        private bool SaveSpeedCB(ComboBox cb, string cbc, double NoneVal, out double val )
        {
            val = NoneVal;
            if (cb.SelectedIndex != 0)
            {
                double rpm = 0d;
                if (Double.TryParse(cb.Text, out rpm) && (rpm >= 0))
                    val = rpm;
                else
                {
                    MessageBox.Show(String.Format(Resource.EnterValidFmtValue, cbc), Resource.Error);
                    cb.Focus();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Limits are saved only while visible, which is only for machines. Min must be strictly
        /// below max: min 0 and max "none" (infinity) pass, while min 3000 with max 1500 fails and
        /// focuses the max box.
        /// </summary>
        private bool SaveMinMax(Project.Speed speed)
        {
            if (cbSpdMin.Visibility == Visibility.Visible)
            {
                double rpmMin, rpmMax;
                if (!SaveSpeedCB(cbSpdMin, Resource.Min, 0d, out rpmMin) || !SaveSpeedCB(cbSpdMax, Resource.Max, double.PositiveInfinity, out rpmMax))
                    return false;

                if (rpmMin >= rpmMax)
                {
                    MessageBox.Show(Resource.Min + " >=" + Resource.Max, Resource.Error);
                    cbSpdMax.Focus();
                    return false;
                }
                speed.RequiredFromRPM = rpmMin;
                speed.RequiredToRPM = rpmMax;
            }
            return true;
        }

        /// <summary>
        /// Builds a new Speed from the controls according to the type text; proj is used only to
        /// look up OPC inputs. Fields that the chosen type does not set keep the new Speed's
        /// defaults.
        /// </summary>
        public Project.Speed GetSpeed(Project proj)
        {
            var ret = new Project.Speed();
            if (cbSpeedType.Text == Resource.spdRPM)
            {
                ret.TypeId = Project.Speed.eTypeId.RPM;

                double rpm = 0d;
                if (Double.TryParse(tbRPM.Text, out rpm) && (rpm >= 0))
                {
                    ret.RPM = rpm;
                }
                else
                {
                    MessageBox.Show(Resource.EnterRPM, Resource.Error);
                    tbRPM.Focus();
                    return null;
                }
            }
            else if (cbSpeedType.Text == Resource.spdInterval)
            {
                ret.TypeId = Project.Speed.eTypeId.Interval;
                // Types other than ratio store a ratio of 1.
                ret.Ratio = 1d;

                try
                {
                    // byte.Parse accepts 0 to 255; text that fails to parse or overflows lands in
                    // the catch.
                    ret.VibrationChannel = byte.Parse(cbIntervalChannel.Text);
                }
                catch
                {
                    MessageBox.Show(Resource.EnterChannel, Resource.Error);
                    cbIntervalChannel.Focus();
                    return null;
                }

                try
                {
                    ret.IntervalFrom = Double.Parse(tbIntervalMin.Text);
                    // Negative, NaN or infinite bounds are thrown into the catch so they share one
                    // message with parse failures.
                    if ( (ret.IntervalFrom < 0) || Double.IsNaN(ret.IntervalFrom) || (!Double.IsFinite(ret.IntervalFrom)) ) 
                        throw new Exception("");
                }
                catch (Exception)
                {
                    MessageBox.Show(Resource.EnterCorrectMinimalValue, Resource.Error);
                    tbIntervalMin.Focus();
                    return null;
                }

                try
                {
                    ret.IntervalTo = Double.Parse(tbIntervalMax.Text);
                    if ((ret.IntervalTo < 0) || Double.IsNaN(ret.IntervalTo) || (!Double.IsFinite(ret.IntervalTo)))
                        throw new Exception("");
                }
                catch (Exception)
                {
                    MessageBox.Show(Resource.EnterCorrectMaximalValue, Resource.Error);
                    tbIntervalMax.Focus();
                    return null;
                }
                if (!SaveMinMax(ret))
                    return null;
            }
            else if (cbSpeedType.Text == Resource.spdInherited)
            {
                ret.TypeId = Project.Speed.eTypeId.Ratio;

                double ratio = 0d;
                // A ratio of 0 is accepted; NaN fails the comparison and is rejected.
                if (Double.TryParse(tbInherit.Text, out ratio) && (ratio >= 0))
                {
                    ret.Ratio = ratio;
                }
                else
                {
                    MessageBox.Show(Resource.EnterCorrectRatio, Resource.Error);
                    tbInherit.Focus();
                    return null;
                }
            }
            else if (cbSpeedType.Text == Resource.spdOpcInput)
            {
                ret.TypeId = Project.Speed.eTypeId.OpcInput;
                // If no input has the chosen name, the id stays 0 and no error is shown.
                ret.opcInput_id = 0;
                ret.Ratio = 1d;
                var op = proj.GetOpcSpeedInputByName(cbOpcInput.Text);
                if (op != null)
                    ret.opcInput_id = op.id;
                if (!SaveMinMax(ret))
                    return null;
            }
            else if (cbSpeedType.Text == Resource.spdFromAc)
            {
                ret.TypeId = Project.Speed.eTypeId.FromAC;
                ret.Ratio = 1d;

                byte ch = 0;
                // The catch gets parse failures, values over 255 and channels outside 1 to 16
                // alike.
                try
                {
                    ch = byte.Parse(cbFromACLineChannel.Text);
                    if (ch < 1 || ch > 16) throw new Exception("");
                }
                catch
                {
                    MessageBox.Show(Resource.EnterCorrectChannel1_16, Resource.Error);
                    cbFromACLineChannel.Focus();
                    return null;
                }
                ret.AcChannel = ch;

                ch = 0;
                try
                {
                    ch = byte.Parse(cbFromACVibChannel.Text);
                    if (ch < 1 || ch > 16) throw new Exception("");
                }
                catch
                {
                    MessageBox.Show(Resource.EnterCorrectChannel1_16, Resource.Error);
                    cbFromACVibChannel.Focus();
                    return null;
                }
                ret.VibrationChannel = ch;

                uint poles = 0;
                try
                {
                    poles = uint.Parse(cbFromAcPoles.Text);
                    // Poles must be even and at least 2: 4 passes, while 3 or 0 is rejected;
                    // uint.Parse also rejects negative text.
                    if (poles < 2 || (poles % 2 != 0)) throw new Exception("");
                }
                catch
                {
                    MessageBox.Show(Resource.EnterCorrectPoles, Resource.Error);
                    cbFromAcPoles.Focus();
                    return null;
                }
                ret.AcPoles = poles;

                if (!SaveMinMax(ret))
                    return null;
            }
            else if (cbSpeedType.Text == Resource.spdTachoFromBoard)
            {
                ret.TypeId = Project.Speed.eTypeId.TachoFromBoard;
                ret.Ratio = 1d;

                //convert text to index 0..3
                if (cbTacho.Text.Length != 1)
                {
                    // Empty text or more than one character is rejected before any indexing.
                    MessageBox.Show(Resource.EnterCharABCD, Resource.Error);
                    cbTacho.Focus();
                    return null;
                }

                // Upper-casing lets "b" count as 'B'.
                string s = cbTacho.Text.ToUpper();
                if (s[0] < 'A' || s[0] > 'D')
                {
                    MessageBox.Show(Resource.EnterCharABCD, Resource.Error);
                    cbTacho.Focus();
                    return null;
                }

                // For example, 'C' minus 'A' gives index 2.
                ret.TachoIdx = (byte)(s[0] - 'A');
                if (!SaveMinMax(ret))
                    return null;
            }
            else
            {
                // Every other text, including the on-board tacho entry, falls back to an on-board
                // tacho with limits.
                ret.TypeId = Project.Speed.eTypeId.Tacho;
                ret.Ratio = 1d;
                if (!SaveMinMax(ret))
                    return null;
            }

            return ret;
        }

    }
}
