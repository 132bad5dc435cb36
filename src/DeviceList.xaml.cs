/*
 * Lists a project's devices by name and lets the user add, edit, remove, test or erase the history
 * of the selected one. Buttons that change devices are enabled only when an admin is logged in,
 * and they need exactly one selected device. Adding and editing go through the DeviceEdit dialog,
 * and changes mark the project as modified and refresh the list. Confirming the window restarts
 * every device's connections.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;



namespace Omega
{
    /// <summary>
    /// Interaction logic for DeviceList.xaml
    /// </summary>
    public partial class DeviceList : Window
    {
        private Project project;

        public DeviceList(Project proj)
        {
            project = proj;
            Owner = (MainWindow)Application.Current.MainWindow;
            InitializeComponent();
            UpdateDevices();
        }


        private void UpdateDevices()
        {
            // The list holds only device names, so GetSelectedDevice and Test_Click map a
            // selection back to a device by matching names.
            lbDevices.Items.Clear();

            foreach (A3xxx.Device device in project.A3xxxDevices) {
                lbDevices.Items.Add(device.Name);
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool admin = ((MainWindow)Owner).AdminLogged;
            btnAdd.IsEnabled = admin;
            CheckButtons();
        }

        private void CheckButtons()
        {
            // Test needs exactly one selection, and the edit, remove and erase buttons also
            // require admin login.
            btnTest.IsEnabled = lbDevices.SelectedItems.Count == 1;
            btnRemove.IsEnabled = btnEdit.IsEnabled = btnErase.IsEnabled = btnTest.IsEnabled && ((MainWindow)Owner).AdminLogged;
        }

        private void lbDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckButtons();
        }

        private void onOK()
        {
            // Each device is disconnected, its Omega session stopped and disconnected, and then
            // started again, in that order, before the dialog result is set.
            foreach(var device in project.A3xxxDevices) {
                device.Disconnect();
                device.Omega_Stop();
                device.Omega_Disconnect();
                device.Omega_Start();
            }
            DialogResult = true;
        }

        private void tbKeyDown(object sender, KeyEventArgs e)
        {
            // Check for the shortcut key
            switch (e.Key) {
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

        /// <summary>
        /// Returns the first device whose name equals the selected text, or null when nothing
        /// matches; with duplicate names the earliest one in the project wins.
        /// </summary>
        private A3xxx.Device GetSelectedDevice()
        {
            string name = (string)lbDevices.SelectedValue;
            A3xxx.Device device = null;

            foreach (A3xxx.Device d in project.A3xxxDevices) {
                if (d.Name == name) {
                    device = d;
                    break;
                }
            }
            return device;
        }
        
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (project == null)
                return;

            // A new device is created up front and handed to the dialog again on each retry, so
            // the user's earlier input is kept.
            A3xxx.Device device = new A3xxx.Device(project);
            
            bool cancel;
            do {
                DeviceEdit dialog = new DeviceEdit(device);
                if (dialog.ShowDialog() != true) {
                    return;
                }
                cancel = false;

                // Check if such device does not exist yet
                foreach (var dev in project.A3xxxDevices) {
                    // If a name clash is found and the user presses OK, the dialog reopens for the
                    // same device; Cancel abandons the add, and the device is never put in the
                    // project.
                    if (device.Name == dev.Name) {
                        if (MessageBox.Show(string.Format(Resource.ProjectAlreadyContainsDevice, device.Name), Resource.Error, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                            return;
                        else
                            cancel = true;
                        break;
                    }
                }
            } while (cancel);


            project.A3xxxDevices.Add(device);
            project.SetModified();
            UpdateDevices();
        }

        private void Erase_Click(object sender, RoutedEventArgs e)
        {
            A3xxx.Device device = GetSelectedDevice();
            if (device == null) {
                MessageBox.Show(Resource.SelectOneOfDevices, Resource.Error);
                return;
            }

            // Only an explicit No aborts, and the deletion runs while the device engine is
            // stopped, with a wait cursor shown.
            if (MessageBox.Show(string.Format(Resource.ConfirmErasingFmt, device.Name), Resource.Confirm, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                return;
            }

            SetBusyCursor();
            device.StopEngine();
            bool res = device.DeleteFolder("SERVERPATH\\data\\Averaging");
            device.StartEngine();
            ResetCursor();
            if (res == true)
                MessageBox.Show(Resource.DeviceHistoryErased, Resource.Info);
            else
                MessageBox.Show(Resource.CantEraseDeviceHistory, Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            A3xxx.Device device = GetSelectedDevice();

            if (device == null) {
                MessageBox.Show(Resource.SelectOneOfDevices, Resource.Error);
                return;
            }

            // The dialog writes accepted changes straight into the device, so the device has
            // already changed when ShowDialog returns true.
            DeviceEdit dialog = new DeviceEdit(device);
            if (dialog.ShowDialog() != true) {
                return;
            }

            // Name clashes are only reported here; the edit stays applied and the code goes on.
            foreach (var dev in project.A3xxxDevices) {
                if (device != dev && device.Name == dev.Name) {
                    MessageBox.Show(string.Format(Resource.ProjectAlreadyContainsDevice, device.Name), Resource.Error, MessageBoxButton.OKCancel);
                }
            }

            // Both connections are dropped after an accepted edit.
            device.Omega_Disconnect();
            device.Disconnect();
            project.SetModified();
            UpdateDevices();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            A3xxx.Device device = GetSelectedDevice();

            if (device == null) {
                MessageBox.Show(Resource.SelectOneOfDevices, Resource.Error);
                return;
            }
            // Check if used by any channel
            if (project.DeviceUsed(device)) {
                MessageBox.Show(Resource.DeviceCantBeRemoved, Resource.Error);
                return;
            }
            if (MessageBox.Show(string.Format(Resource.DoYouWantToRemoveDeviceFmt, device.Name), Resource.Confirm, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                return;
            }
            // The device's Omega session is stopped before it leaves the project.
            device.Omega_Stop();
            project.A3xxxDevices.Remove(device);
            project.SetModified();
            UpdateDevices();
        }

        private void SetBusyCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Ensure the cursor change is processed
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        private void ResetCursor()
        {
            Mouse.OverrideCursor = null;
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            if (lbDevices.SelectedValue == null)
                return;
            
            string name = (string)lbDevices.SelectedValue;
            A3xxx.Device device = null;

            // Check if such device exist and row index
            foreach (A3xxx.Device dev in project.A3xxxDevices) {
                if (dev.Name == name) {
                    device = dev;
                    break;
                }
            }
            if (device == null) {
                MessageBox.Show(string.Format(Resource.DeviceFmtWasNotFound, name), Resource.Error);
                return;
            }

            A3xxx.Device.Commands_Re cmdStatus = A3xxx.Device.Commands_Re.CMD_RE_OK;
            SetBusyCursor();
            // A failed ping ends the test; a successful one is followed by a license check whose
            // result picks between the licensed and not-licensed messages, and the cursor is reset
            // on every path before a message box appears.
            if (!device.Ping(ref cmdStatus)) {
                ResetCursor();
                MessageBox.Show(string.Format(Resource.ConnectionFailed, cmdStatus, device.ConnectionErr), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (device.OmegaLicensed(ref cmdStatus)) {
                ResetCursor();
                MessageBox.Show(Resource.ConnectionSuccessfulLicensed, Resource.Info);
            }
            else
            {
                ResetCursor();
                MessageBox.Show(Resource.ConnectionSuccessfulNotLicensed, Resource.Info, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
