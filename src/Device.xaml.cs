/*
 * Shows a dialog for editing one device's name, IP address, per-sensor settings and per-board
 * settings, and writes them back to the device only when the user confirms. The constructor copies
 * the device's sensors and boards into private observable wrappers that the grids bind to, so grid
 * edits change only those copies. The board grid's begin-edit handler saves a cell's old value,
 * and its edit-ending handler uses it to undo rejected or cancelled edits. The read-from-device
 * button overwrites the copies with the device's reported setup. The OK path validates the text
 * fields, then copies everything back onto the device.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Reflection;



namespace Omega
{
    /// <summary>
    /// Interaction logic for Device.xaml
    /// </summary>
    public partial class DeviceEdit : Window
    {
        /// <summary>
        /// The device being edited; it is changed only in onOK and, briefly, for the IP address in
        /// readFromDevice_Click.
        /// </summary>
        private readonly A3xxx.Device device;
        /// <summary>
        /// Value of the board grid cell captured when its edit began, used by RestoreOriginalValue;
        /// stays null until a text column with a resolvable binding path starts editing.
        /// </summary>
        private object _originalValue;


        public DeviceEdit(A3xxx.Device device)
        {
            Owner = (MainWindow)Application.Current.MainWindow;
            InitializeComponent();

            this.device = device;

            // An empty name marks a device that is being added, which gets the add title instead
            // of the properties title.
            if (device.Name.Length > 0)
                Title = Resource.Properties + ": " + device.Name;
            else
                Title = Resource.AddA3xxxDevice;

            this.DevName.Text = device.Name;
            this.DevIP.Text = device.IpAddress;

            int idx = 1;
            foreach (A3xxx.Device.ACSensor sensor in device.ACSensors) {
                // Sensors are numbered from 1 for display, so the third sensor shows index 3.
                sensors.Add(new EditAcSensor(idx++, sensor.Unit, sensor.Sensitivity_mV_unit, sensor.Icp));
            }
            this.sensorGrid.DataContext = sensors;

            char ch = 'A';
            foreach (var board in device.Boards) {
                // Boards are labelled by letter in order, so the first three become A, B and C.
                Boards.Add(new EditBoard(ch++, board.TriggerLevelV, board.PPR));
            }
            this.boardGrid.DataContext = Boards;


            // Makes the window itself the binding source, which is how bindings such as
            // UnitOptions are resolved.
            this.DataContext = this;


            // Alternate row color for every second child of the content panel
            for (int i = 0; i < ContentStackPanel.Children.Count; i++) {
                // Only children at index 0, 2, 4 and so on are coloured. The reflection lookup
                // lets any child type with a Brush-typed Background get the colour, and children
                // without one are skipped.
                if (i % 2 == 0) {
                    UIElement element = ContentStackPanel.Children[i];
                    System.Reflection.PropertyInfo propertyInfo = element.GetType().GetProperty("Background");
                    if (propertyInfo != null && propertyInfo.PropertyType == typeof(System.Windows.Media.Brush)) {
                        propertyInfo.SetValue(element, new SolidColorBrush(Colors.Yellow));
                    }
                }
            }
        }



        /// <summary>
        /// Display texts offered for the sensor unit; they must match the texts the Unit setter
        /// compares against.
        /// </summary>
        public ObservableCollection<string> UnitOptions { get; set; } = new ObservableCollection<string>{
            A3xxx.Units.g.GetText(),
            A3xxx.Units.ms2.GetText()
        };



        /// <summary>
        /// Editable copy of one AC sensor that raises change notifications so the grid refreshes
        /// when code such as readFromDevice_Click changes a value.
        /// </summary>
        private class EditAcSensor : INotifyPropertyChanged
        {
            private A3xxx.Units _Unit { get; set; } = A3xxx.Units.g;
            private Single _Sensitivity_mV_unit = 100;
            private Boolean _Icp = true;


            public EditAcSensor(int Index, A3xxx.Units unit, Single Sensitivity_mV_unit, Boolean Icp)
            {
                this.Index = Index;
                this._Unit = unit;
                this._Sensitivity_mV_unit = Sensitivity_mV_unit;
                this._Icp = Icp;
            }

            public int Index { get; set; }

            /// <summary>
            /// Sets the enum directly, without the text round-trip of the Unit setter; used when
            /// loading values read from the device.
            /// </summary>
            public void SetUnit(A3xxx.Units unit)
            {
                _Unit = unit;
                OnPropertyChanged("Unit");
            }

            /// <summary>
            /// Gives onOK the enum value to store on the device, since Unit exposes only the
            /// display text.
            /// </summary>
            public A3xxx.Units GetUnit()
            {
                return _Unit;
            }

            public string Unit
            {
                get { return _Unit.GetText(); }
                set
                {
                    if (_Unit.GetText() != value) {
                        // Maps display text back to the enum, and any text that matches neither
                        // option falls back to g; setting the same text as the current unit raises
                        // no notification.
                        if (value == A3xxx.Units.g.GetText())
                            _Unit = A3xxx.Units.g;
                        else if (value == A3xxx.Units.ms2.GetText())
                            _Unit = A3xxx.Units.ms2;
                        else
                            _Unit = A3xxx.Units.g;

                        OnPropertyChanged("Unit");
                    }
                }
            }

            public Single Sensitivity_mV_unit
            {
                get { return _Sensitivity_mV_unit; }
                set
                {
                    if (_Sensitivity_mV_unit != value) {
                        _Sensitivity_mV_unit = value;
                        OnPropertyChanged("Sensitivity_mV_unit");
                    }
                }
            }

            public Boolean Icp
            {
                get { return _Icp; }
                set
                {
                    if (_Icp != value) {
                        _Icp = value;
                        OnPropertyChanged("Icp");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private ObservableCollection<EditAcSensor> sensors { get; set; } = new ObservableCollection<EditAcSensor>();



        /// <summary>
        /// Editable copy of one board's trigger level and PPR, labelled by a fixed letter that
        /// cannot be edited.
        /// </summary>
        private class EditBoard : INotifyPropertyChanged
        {
            private string _BoardIndex;
            private Single _TriggerLevelV = 5;
            private uint _PPR = 1;


            public EditBoard(Char Board, Single TriggerLevelV, uint PPR)
            {
                this._BoardIndex = Board.ToString();
                this._TriggerLevelV = TriggerLevelV;
                this._PPR = PPR;
            }

            public string BoardIndex
            {
                get { return _BoardIndex; }
            }

            public Single TriggerLevelV
            {
                get { return _TriggerLevelV; }
                set
                {
                    if (_TriggerLevelV != value) {
                        // A zero or negative trigger level is replaced by 1 before it is stored,
                        // so -2 becomes 1.
                        if (value <= 0) value = 1;
                        _TriggerLevelV = value;
                        OnPropertyChanged("TriggerLevelV");
                    }
                }
            }

            public uint PPR
            {
                get { return _PPR; }
                set
                {
                    if (_PPR != value) {
                        // PPR is unsigned, so this test catches only 0, which becomes 1.
                        if (value <= 0) value = 1;
                        _PPR = value;
                        OnPropertyChanged("PPR");
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private ObservableCollection<EditBoard> Boards { get; set; } = new ObservableCollection<EditBoard>();



        /// <summary>
        /// Reads the bound property of the cell about to be edited by reflection, using the column
        /// binding's path as the property name, and keeps its current value for a possible restore.
        /// </summary>
        private void boardGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Check if the Column is a DataGridTextColumn
            if (e.Column is DataGridTextColumn column && e.Row.Item != null) {
                // Get and store original value using reflection
                string propertyName = (column.Binding as System.Windows.Data.Binding)?.Path.Path;
                if (propertyName != null) {
                    var property = e.Row.Item.GetType().GetProperty(propertyName);
                    if (property != null) {
                        _originalValue = property.GetValue(e.Row.Item);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the saved value back to the row's bound property and sets Cancel, which keeps the
        /// cell in edit mode; the Esc path in boardGrid_CellEditEnding clears Cancel again so that
        /// edit can still end.
        /// </summary>
        private void RestoreOriginalValue(DataGridCellEditEndingEventArgs e)
        {
            // Restore the original value using stored value
            if (_originalValue != null) {
                if ((e.Column as DataGridTextColumn)?.Binding is System.Windows.Data.Binding binding) {
                    if (binding.Path?.Path != null) {
                        var property = e.Row.Item.GetType().GetProperty(binding.Path.Path);
                        if (property != null) {
                            property.SetValue(e.Row.Item, _originalValue);
                        }
                    }
                }
            }
            e.Cancel = true;
        }



        private void boardGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // On commit only the PPR column, identified by its header text, is validated here;
            // other columns rely on their setters.
            if (e.EditAction == DataGridEditAction.Commit) {
                // Commiting the cell edit (user has pressed Enter or focus changed)
                // Check if the Column is a DataGridTextColumn
                if (e.Column is DataGridTextColumn) {
                    // Get the TextBox being edited to fetch the new value
                    var textBox = e.EditingElement as TextBox;
                    if (textBox != null) {
                        string editedValue = textBox.Text;

                        // PPR accepts whole numbers from 1 to 1000: "0", "1001", "-3" and "abc"
                        // are all rejected, while "250" passes through to the binding.
                        if (e.Column.Header as string == Resource.strPPR) {
                            // Perform validation since this is a PPR/NUMB_REVS column
                            if (!uint.TryParse(editedValue, out uint intValue) || intValue <= 0 || intValue > 1000) {
                                // Notify on invalid input
                                MessageBox.Show(Resource.InvalidInputEnterPosInteger, Resource.ValidationError, MessageBoxButton.OK, MessageBoxImage.Warning);

                                // Restore the original value using stored value
                                RestoreOriginalValue(e);
                                return;
                            }
                        }
                    }
                }
            } else if (e.EditAction == DataGridEditAction.Cancel) {
                // User has pressed Esc key - restore the original value using stored value, and
                // let the edit end
                RestoreOriginalValue(e);
                e.Cancel = false;
            }
        }



        /// <summary>
        /// Checks that the typed IP address can be reached, then fetches the device's sensor and
        /// board setup and loads it into the grid copies. Nothing is written to the device here.
        /// </summary>
        private void readFromDevice_Click(object sender, RoutedEventArgs e)
        {
            A3xxx.Device.Commands_Re cmdStatus = A3xxx.Device.Commands_Re.CMD_RE_OK;
            string ip = device.IpAddress;
            // The typed address is set on the device only for the ping and is put back afterwards
            // on both paths, so a failed check leaves the stored address unchanged.
            device.IpAddress = DevIP.Text;
            // A device that already reports itself connected is not pinged.
            if (!device.IsConnected() && !device.Ping(ref cmdStatus)) {
                device.IpAddress = ip;
                System.Windows.MessageBox.Show(string.Format(Resource.CantConnectToDeviceErr, cmdStatus, device.ConnectionErr), Resource.Error);
                return;
            }
            device.IpAddress = ip;


            // GetDDSChannels runs after the stored address has been put back, so it is called with
            // the device's stored address.
            A3xxx.Device.JsonDeviceSensors sensSetup;
            if (!device.GetDDSChannels(ref cmdStatus, out sensSetup) || sensors == null) {
                // An explicit error status gets the sensor setup message; any other failure shows
                // the status code.
                if (cmdStatus == A3xxx.Device.Commands_Re.CMD_RE_ERROR)
                    MessageBox.Show(Resource.SensorSetup, Resource.Error);
                else
                    System.Windows.MessageBox.Show(string.Format(Resource.CantGetDDSScriptErr, cmdStatus), Resource.Error);
                return;
            }


            if (sensSetup != null) {

                if (sensSetup.JsonACSensors != null) {
                    // Copies only as many entries as both lists hold; with 4 reported sensors and
                    // 3 rows, the fourth is ignored.
                    for (int idx = 0; idx < sensSetup.JsonACSensors.Length && idx < sensors.Count; idx++) {
                        sensors[idx].SetUnit(A3xxx.Units.FromJsonUnit(sensSetup.JsonACSensors[idx].unit));
                        // The device reports ICP as a number, and any nonzero value counts as
                        // enabled.
                        sensors[idx].Icp = sensSetup.JsonACSensors[idx].icp != 0;
                        sensors[idx].Sensitivity_mV_unit = sensSetup.JsonACSensors[idx].sensitivity;
                    }
                }

                if (sensSetup.JsonBoards != null) {
                    for (int idx = 0; idx < sensSetup.JsonBoards.Length && idx < Boards.Count; idx++) {
                        Boards[idx].PPR = sensSetup.JsonBoards[idx].PPR;
                        Boards[idx].TriggerLevelV = sensSetup.JsonBoards[idx].TriggerLevelV;
                    }
                }
            }
        }

        /// <summary>
        /// The window has been laid out by now, so its measured widths are fixed as lower or exact
        /// limits.
        /// </summary>
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without this an empty window displays when expanded
            MinWidth = ActualWidth;

            // Without this the buttons become wider then needed
            btnOK.MinWidth = btnOK.MaxWidth = btnOK.ActualWidth;
            btnCancel.MinWidth = btnCancel.MaxWidth = btnCancel.ActualWidth;
            OKCANCEL.MinWidth = OKCANCEL.MaxWidth = OKCANCEL.ActualWidth;
        }

        private void onOK()
        {
            // Name and IP address must be non-empty. The first empty field gets focus and the
            // dialog stays open.
            if (this.DevName.Text.Length == 0) {
                System.Windows.MessageBox.Show(Resource.PleaseEnterDeviceName, Resource.Error);
                DevName.Focus();
                return;
            }
            if (this.DevIP.Text.Length == 0) {
                System.Windows.MessageBox.Show(Resource.PleaseEnterDeviceIP, Resource.Error);
                DevIP.Focus();
                return;
            }
            device.Name = this.DevName.Text;
            device.IpAddress = this.DevIP.Text;


            // Copies back only up to the shorter of the two lists, and marks each copied sensor as
            // enabled.
            for (int idx = 0; idx < sensors.Count && idx < device.ACSensors.Count(); idx++) {
                device.ACSensors[idx].Enabled = true;
                device.ACSensors[idx].Unit = sensors[idx].GetUnit();
                device.ACSensors[idx].Sensitivity_mV_unit = sensors[idx].Sensitivity_mV_unit;
                device.ACSensors[idx].Icp = sensors[idx].Icp;
            }

            for (int idx = 0; idx < Boards.Count && idx < device.Boards.Count(); idx++) {
                device.Boards[idx].PPR = Boards[idx].PPR;
                device.Boards[idx].TriggerLevelV = Boards[idx].TriggerLevelV;
            }


            // Setting DialogResult to true makes ShowDialog return true, which callers treat as
            // acceptance.
            DialogResult = true;
            Close();
        }

        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            // Check for the shortcut key
            switch (e.Key) {
                // Enter saves only for a logged-in admin; anyone else just closes the dialog
                // without saving.
                case Key.Enter:
                    if (((MainWindow)Owner).AdminLogged)
                        onOK();
                    else
                        Close();
                    break;
                case Key.Escape:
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
            // Reports rejection to the caller, so any edits left in the grid copies are discarded.
            DialogResult = false;
            Close();
        }

        private void sensorGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
