/*
 * Project tab: owns the machine tree and the list of A3xxx devices, keeps the tab's content pane
 * in step with the selected tree node, and refreshes both on a one-second timer. It turns the tree
 * into one device project per device through GenerateDevicesScripts and AddOmegaPoint, binding the
 * tree's OPC value holders into each device's dictionary. It then restarts collection and can send
 * the result to the devices. Projects load from a plain JSON file or a zip holding project.json
 * and images, save as such a zip, and export an HTML summary.
 */
using A3xxx;
using Opc.Ua;
using static Omega.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.IO;
using System.Text.Json;

using System.IO.Compression;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Text.Json.Serialization;
using System.Reflection.PortableExecutable;
using System.Diagnostics;

namespace Omega
{

    public partial class Project : TabItem
    {
        /// <summary>
        /// Project-wide stop flag, OR'ed with each machine's StopMeas into stop_meas.
        /// </summary>
        public bool StopMeas = false;
        private MainWindow mainWindow;
        public RootItem rootItem;
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Set by SetModified and cleared only by a successful SaveTo.
        /// </summary>
        private bool _IsModified = false;
        public int imageId;
        /// <summary>
        /// Style sheet embedded in the head of the HTML export.
        /// </summary>
        private const string cssstyle = "table {" +
            "width: 100%;" +
            "border-collapse: collapse;" +
        "}" +
        "th, td {" +
            "border: 1px solid black; padding: 8px;" +
            "text-align: left;" +
        "}" +
        "th {" +
            "background-color: #d3d3d3; " +
        "} " +
        " ul {\r\n" +
            "            list-style-type: none; \r\n" +
            "            padding-left: 20px;\r\n" +
        "        }\r\n" +
        "\r\n" +
        "        li {\r\n" +
            "            margin: 5px 0;\r\n" +
        "        }";
        /// <summary>
        /// Zip folder prefix for images, on both save and load.
        /// </summary>
        private const string zipImagesFolder = "Images/";

        /// <summary>
        /// Linear scan for the entry whose key is item.imageId; the default -1 finds none.
        /// </summary>
        public KeyValuePair<int, BitmapImage>? GetImage(MachineItem item)
        {
            foreach (KeyValuePair<int, BitmapImage> image in images)
            {
                if (image.Key == item.imageId)
                {
                    return image;
                }
            }
            return null;
        }
        /// <summary>
        /// Stores img under one more than the largest key, or under 1 when no key is above 0: keys
        /// {1, 4} give 5 and an empty table gives 1. Returns the id to put into the item's imageId.
        /// </summary>
        public int InsertImage(BitmapImage img)
        {
            int i = 0;
            foreach (KeyValuePair<int, BitmapImage> image in images)
            {
                if (image.Key > i)
                {
                    i = image.Key;
                }
            }
            i++;
            images[i] = img;
            return i;
        }
        /// <summary>
        /// Keeps only the images that the root, a machine or a machine part still uses.
        /// </summary>
        public void RemoveUnusedImages()
        {
            HashSet<int> usedIds = new HashSet<int>();
            AddUsedImageIds(rootItem, usedIds);
            // The ids are listed first, since the dictionary cannot change while it is being
            // enumerated.
            foreach (int id in images.Keys.Where(id => !usedIds.Contains(id)).ToList())
            {
                images.Remove(id);
            }
        }
        /// <summary>
        /// Collects imageId from item and, recursively, from every machine and part; points are not
        /// visited.
        /// </summary>
        private static void AddUsedImageIds(MachineItem item, HashSet<int> usedIds)
        {
            usedIds.Add(item.imageId);
            foreach (object obj in item.Items)
            {
                if (obj is MachineOrPart mop)
                {
                    AddUsedImageIds(mop, usedIds);
                }
            }
        }
        public string Name = "";
        public List<Device> A3xxxDevices = new List<Device>();
        /// <summary>
        /// Machines in tree order; AddMachine, RemoveMachine and RootItem.AddItem keep it equal to
        /// the root's Items.
        /// </summary>
        public List<Machine> Machines = new List<Machine>();

        /// <summary>
        /// OPC speed inputs by id; Speed.opcInput_id refers to their keys.
        /// </summary>
        public JsonOpcSpeed opcSpeeds { get; set; } = new JsonOpcSpeed();
        public Images images = new Images();
        /// <summary>
        /// Prefix of every container's OPC id; it defaults to the project name and is replaced by
        /// the stored one on load.
        /// </summary>
        private string opcPrefix = "";
        /// <summary>
        /// Null when no input has that id.
        /// </summary>
        public JsonOpcSpeedInput? GetOpcSpeedInputById(int id)
        {
            if (!opcSpeeds.inputs.ContainsKey(id))
            {
                return null;
            }
            return opcSpeeds.inputs[id];
        }
        /// <summary>
        /// First input with that name, or null when none has it.
        /// </summary>
        public JsonOpcSpeedInput? GetOpcSpeedInputByName(string name)
        {
            foreach (KeyValuePair<int, JsonOpcSpeedInput> item in opcSpeeds.inputs)
            {
                if (item.Value.name == name)
                {
                    return item.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// Lists every machine, part and point whose speed is the OPC input with that id.
        /// </summary>
        public void WhereIsUsedOpcSpeedInput(ref List<MachineItem> Items, int opcInputId)
        {
            if (rootItem == null)
            {
                return;
            }
            rootItem.WhereIsUsedOpcSpeedInput(ref Items, opcInputId);
        }

        private ProjectTab mainpanel = new ProjectTab
        {
            Background = new SolidColorBrush(System.Windows.Media.Colors.White)
        };

        /// <summary>
        /// Last id handed out. GetNewId increments first, so a new project's first item gets
        /// 1000001; loading restores the value, so new ids continue after the saved ones.
        /// </summary>
        protected UInt32 lastId { get; set; } = 1000000;
        public UInt32 lineFrequencyHz = 50;
        /// <summary>
        /// Builds the tab: the tree with the root selected and expanded, the root's tab control in
        /// the pane, the tree event handlers, and a one-second timer that drives Update of the
        /// whole tree. opcPrefix starts as the project name.
        /// </summary>
        public Project(MainWindow mainWindow, String Name)
        {
            this.Name = Name;
            this.mainWindow = mainWindow;
            images = new Images();
            Content = mainpanel;
            Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            Header = Name;

            ProjectTab tab = mainpanel;
            rootItem = new RootItem(this, 0);
            tab.treeMachines.Items.Add(rootItem);
            rootItem.IsExpanded = true;
            rootItem.IsSelected = true;
            tab.dockPane.Content = rootItem.GetTabControl();
            tab.treeMachines.MouseRightButtonDown += treeMachines_MouseRightButtonDown;
            tab.treeMachines.SelectedItemChanged += treeMachines_Selchange;
            tab.treeMachines.KeyDown += treeMachines_KeyDown;
            rootItem.UpdateName();

            dispatcherTimer = new DispatcherTimer();
            
            
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
            opcPrefix = Name;
        }

        public void Project_SizeChanged()
        {
        }

        /// <summary>
        /// Finalizer: stops the timer and every device's data collection.
        /// </summary>
        ~Project()
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            Omega_StopDataCollection();
        }
        public void SetModified()
        {
            _IsModified = true;
        }

        public bool WasModified()
        {
            return _IsModified;
        }

        /// <summary>
        /// Loaded project. Devices are created before machines because the Machine constructor
        /// looks up its device by guid in A3xxxDevices. images is set last, and SetNewContentWindow
        /// then picks the root's background image.
        /// </summary>
        public Project(MainWindow mainWindow, JsonProject json, Images images) : this(mainWindow, json.Name)
        {
            this.lastId = json.lastId;
            this.lineFrequencyHz = json.lineFrequencyHz;
            this.opcSpeeds = json.opcSpeeds;
            opcPrefix = json.opcPrefix;
            this.rootItem.imageId = json.imageId;
            this.StopMeas = json.StopMeas;
            foreach (var jsonDev in json.A3xxxDevices)
            {
                A3xxxDevices.Add(new Device(this, jsonDev));
            }
            foreach (var jsonMachPart in json.Machines)
            {
                AddMachine(new Machine(this, jsonMachPart));
            }

            if (mainpanel.dockPane.Content is ProjectControl content)
            {
                content.UpdateGraphs();
            }
            this.images = images;

            SetNewContentWindow();
        }

        /// <summary>
        /// Runs on the UI thread every second: tab header from the root name, then tree values and
        /// semaphores, then the visible control.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.Header = rootItem.mName;
            UpdateTree();
            UpdateContentWindow();
        }
        /// <summary>
        /// Project settings, devices, and machines in Machines order; SaveTo stores the images
        /// separately.
        /// </summary>
        public JsonProject GetJson()
        {
            JsonProject json = new JsonProject();
            json.Name = Name;
            json.StopMeas = StopMeas;
            json.lastId = lastId;
            json.lineFrequencyHz = lineFrequencyHz;
            json.imageId = rootItem.imageId;
            json.opcPrefix = opcPrefix;
            json.opcSpeeds = opcSpeeds;
            foreach (var dev in A3xxxDevices)
            {
                json.A3xxxDevices.Add(dev.GetJson());
            }
            foreach (var mach in Machines)
            {
                json.Machines.Add(mach.GetJson());
            }
            return json;
        }
        /// <summary>
        /// Refreshes whichever known control type is in the pane.
        /// </summary>
        public void UpdateContentWindow()
        {
            if (mainpanel.dockPane.Content is PointControl pointControl)
            {
                pointControl.UpdateGraphs();
            }
            if (mainpanel.dockPane.Content is MachinePartControl machinePartControl)
            {
                machinePartControl.UpdateGraphs();
            }
            if (mainpanel.dockPane.Content is HDWMGraph hdwmGraph)
            {
                hdwmGraph.DrawValues();
            }
            if (mainpanel.dockPane.Content is DefectControl defControl)
            {
                defControl.DrawValues();
            }
            if (mainpanel.dockPane.Content is ProjectControl projectControl)
            {
                projectControl.UpdateGraphs();
            }
        }

        /// <summary>
        /// Lets the current control release what it holds and empties the pane; HDWMGraph has no
        /// Destroy and only loses its DataContext. Runs before a new control is put in.
        /// </summary>
        public void DestroyContentItem()
        {
            if (mainpanel.dockPane.Content is PointControl content1)
            {
                content1.Destroy();
                content1.DataContext = null;
            }
            if (mainpanel.dockPane.Content is MachinePartControl content2)
            {
                content2.Destroy();
                content2.DataContext = null;
            }
            if (mainpanel.dockPane.Content is HDWMGraph content3)
            {
                content3.DataContext = null;
            }
            if (mainpanel.dockPane.Content is DefectControl content4)
            {
                content4.Destroy();
                content4.DataContext = null;
            }
            if (mainpanel.dockPane.Content is ProjectControl content5)
            {
                content5.Destroy();
                content5.DataContext = null;
            }
            mainpanel.dockPane.Content = null;
        }
        void UpdateTree()
        {
            if (rootItem == null)
            {
                return;
            }
            rootItem.Update();
        }
        /// <summary>
        /// Replaces the pane's control with the selected item's tab control and sets the background
        /// from the root's image, whichever item is selected. With nothing selected, only the
        /// buttons are updated.
        /// </summary>
        public void SetNewContentWindow()
        {
            MachineItem? treeViewItem = (MachineItem?)mainpanel.treeMachines.SelectedItem;
            mainWindow.CheckButtons();

            if (treeViewItem == null)
            {
                return;
            }
            var image = rootItem.GetImage();
            if (image != null && image.HasValue)
            {
                mainpanel.ChangeBackgroundImage(image.Value.Value);
            }
            else
            {
                mainpanel.SetDefaultBackground();
            }
            DestroyContentItem();
            mainpanel.dockPane.Content = treeViewItem.GetTabControl();
        }

        private void treeMachines_Selchange(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetNewContentWindow();
        }

        /// <summary>
        /// Delete removes the selection, Ctrl+C or Ctrl+Insert copy, and Ctrl+V or Shift+Insert
        /// paste. The modifiers must match exactly, so Ctrl+Shift+C does nothing.
        /// </summary>
        private void treeMachines_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Delete:
                    mainWindow.DeleteSelItem();
                    break;
                case Key.C:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        mainWindow.Copy();
                    }
                    break;
                case Key.V:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        mainWindow.Paste();
                    }
                    break;
                case Key.Insert:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        mainWindow.Copy();
                        break;
                    }
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        mainWindow.Paste();
                        break;
                    }
                    break;
                default:
                    break;
            }
        }

        private void Properties(MachineItem treeViewItem)
        {
            mainWindow.mnuProperties(treeViewItem);
        }
        /// <summary>
        /// A right click selects the node under the mouse and opens its properties, or, for a
        /// machine with advisor data, a two-entry menu.
        /// </summary>
        private void treeMachines_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Retrieve the clicked item
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(mainpanel.treeMachines, e.GetPosition(mainpanel.treeMachines));
            if (hitTestResult != null)
            {
                DependencyObject? obj = hitTestResult.VisualHit;
                // The hit is a visual inside the header, such as the text, so the loop climbs to
                // the TreeViewItem that contains it.
                while (obj != null && !(obj is TreeViewItem))
                {
                    obj = VisualTreeHelper.GetParent(obj);
                }

                if (obj is MachineItem treeViewItem)
                {
                    // Set the IsSelected property to true
                    treeViewItem.IsSelected = true;

                    // Show the context menu
                    if (treeViewItem is Machine machine)
                    {
                        // The advisor entry is offered only when the machine's advisor text has a
                        // Good status code; otherwise a right click opens the properties
                        // straight away.
                        if (machine.advisorText.ValueInfo == StatusCodes.Good)
                        {
                            var contextMenu = new ContextMenu();
                            MenuItem cmdProperties = new MenuItem { Header = Resource.Properties };
                            cmdProperties.Click += MnuProp_Click;
                            MenuItem cmdDiagAdvisor = new MenuItem { Header = Resource.Advisor };
                            cmdDiagAdvisor.Click += MnuAdvisor_Click;
                            contextMenu.Items.Add(cmdProperties);
                            contextMenu.Items.Add(cmdDiagAdvisor);
                            contextMenu.IsOpen = true;
                            return;
                        }
                    }
                    Properties(treeViewItem);
                }
            }
        }

        /// <summary>
        /// Works on the selection that the right click set.
        /// </summary>
        private void MnuAdvisor_Click(object sender, RoutedEventArgs e)
        {
            MachineItem? treeViewItem = GetSelectedItem();
            if (treeViewItem is not Machine machine)
            {
                return;
            }
            new Advisor(machine, mainWindow) { WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
        }

        private void MnuProp_Click(object sender, RoutedEventArgs e)
        {
            MachineItem? treeViewItem = GetSelectedItem();
            if (treeViewItem == null)
            {
                return;
            }
            Properties(treeViewItem);
        }

        /// <summary>
        /// Adds to both Machines and the root's Items, then updates the machine so that its points
        /// create their defect nodes at once.
        /// </summary>
        public void AddMachine(Machine mach)
        {
            if (rootItem == null)
            {
                throw new NotImplementedException();
            }
            Machines.Add(mach);
            rootItem.Items.Add(mach);
            mach.Update();
        }

        /// <summary>
        /// Removes from both lists, keeping them in step, and refreshes the buttons.
        /// </summary>
        public void RemoveMachine(Machine machine)
        {
            if (rootItem == null)
            {
                throw new NotImplementedException();
            }
            rootItem.Items.Remove(machine);
            Machines.Remove(machine);
            mainWindow.CheckButtons();
        }

        /// <summary>
        /// Detaches the part from its parent's Items; the part itself keeps its mParent.
        /// </summary>
        public void RemoveMachinePart(MachinePart part)
        {
            if (part.mParent is MachineOrPart parent)
            {
                parent.Items.Remove(part);
            }
            mainWindow.CheckButtons();
        }
        public void RemoveMachinePoint(MachinePoint point)
        {
            if (point.mParent is MachineOrPart parent)
            {
                parent.Items.Remove(point);
            }
            mainWindow.CheckButtons();
        }

        /// <summary>
        /// Appends to the parent given at construction and expands that parent so the new part is
        /// visible.
        /// </summary>
        public void AddMachinePart(MachinePart machpart)
        {
            if (machpart.mParent is MachineOrPart parent)
            {
                parent.Items.Add(machpart);
                parent.IsExpanded = true;
            }
            machpart.Update();
        }
        public void AddMachinePoint(MachinePoint machpoint)
        {
            if (machpoint.mParent is MachineOrPart parent)
            {
                parent.Items.Add(machpoint);
            }
            machpoint.Update();
        }
        /// <summary>
        /// True when any machine links this device.
        /// </summary>
        public bool DeviceUsed(Device dev)
        {
            if (rootItem == null)
            {
                throw new NotImplementedException();
            }
            return rootItem.ContainDevice(dev);
        }
        /// <summary>
        /// Pre-increment, so the returned id is lastId + 1 and lastId then equals it.
        /// </summary>
        private UInt32 GetNewId()
        {
            lastId++;
            return lastId;
        }

        public MachineItem? GetSelectedItem()
        {
            if (mainpanel.treeMachines.SelectedItem is MachineItem cr)
            {
                return cr;
            }
            return null;
        }

        /// <summary>
        /// First device with that name, or null.
        /// </summary>
        public Device? GetDeviceByName(String DevName)
        {
            return A3xxxDevices.Find(x => x.Name == DevName);
        }
        public Device? GetDeviceByGuid(String Guid)
        {
            return A3xxxDevices.Find(x => x.DevGuid == Guid);
        }

        /// <summary>
        /// Fills one device point from a tree point: channel, speed source, speed window, ids,
        /// direction, bearing and machine type, diagnostic type, threshold, severities and spectrum
        /// settings. It then binds the point's OPC values into the device's dictionary. A channel
        /// outside 1..ACSensors.Length makes it return with Point untouched, and a missing speed,
        /// machine or device project throws.
        /// </summary>
        public void AddOmegaPoint(Device dev, MachinePoint machinePoint, Device.OmegaPoint Point)
        {
            if (machinePoint.deviceChannel < 1 || machinePoint.deviceChannel > dev.ACSensors.Length)
            {
                return;
            }
            // Channel numbers count from 1 in the tree and from 0 on the device, so channel 3
            // becomes 2.
            Point.channel = (byte)(machinePoint.deviceChannel - 1);

            Speed? speed = machinePoint.GetCalculatedSpeed();
            if (speed == null)
            {
                throw new NotImplementedException();
            }
            Machine? machine = machinePoint.GetMachine();
            if (machine == null)
            {
                throw new NotImplementedException();
            }
            if (dev.OmegaProj == null)
            {
                throw new NotImplementedException();
            }
            // This channel's sensor settings are copied into the device project; the Interval case
            // may overwrite them.
            dev.OmegaProj.sensors[Point.channel] = dev.ACSensors[machinePoint.deviceChannel - 1].GetJsonOmegaTalveliaAcSensor();
            switch (speed.TypeId)
            {
                case Speed.eTypeId.RPM:
                    Point.speed_source.SetRpm(speed.RPM);
                    Point.speed_coef = speed.Ratio;
                    break;
                case Speed.eTypeId.Tacho:
                    // The common tacho is the board of the channel, at four channels per board:
                    // index 5 gives tacho 1 and Boards[1].
                    Point.speed_source.SetTacho((uint)(Point.channel / 4));
                    Point.speed_source.SetCommon();
                    Point.speed_coef = speed.Ratio;
                    dev.OmegaProj.tachos[Point.channel / 4u] = dev.Boards[Point.channel / 4].GetJsonOmegaTalveliaBoard();
                    break;
                case Speed.eTypeId.TachoFromBoard:
                    Point.speed_source.SetTacho(speed.TachoIdx);
                    Point.speed_coef = speed.Ratio;
                    break;
                case Speed.eTypeId.OpcInput:

                    // An id with no matching input returns here, leaving the remaining fields of
                    // Point as they were.
                    JsonOpcSpeedInput? opcSpeedInput = GetOpcSpeedInputById(speed.opcInput_id);
                    if (opcSpeedInput == null)
                    {
                        return;
                    }
                    // Each input is copied into the device project once, however many points use
                    // it.
                    if (!dev.OmegaProj.speed_input.inputs.ContainsKey(opcSpeedInput.id))
                    {
                        dev.OmegaProj.speed_input.inputs[opcSpeedInput.id] = opcSpeedInput.Clone();
                    }

                    Point.speed_source.SetServer(opcSpeedInput.id);
                    Point.speed_coef = speed.Ratio;
                    break;
                case Speed.eTypeId.Interval:
                    // 255 means no reference channel, so the point's own channel is used: index 2
                    // becomes VibrationChannel 3, passed on 0-based as 2. The change lands on the
                    // copy from GetCalculatedSpeed, not on the stored setting.
                    if (speed.VibrationChannel == 255)
                    {
                        speed.VibrationChannel = (byte)(Point.channel + 1);
                    }
                    Point.speed_source.SetRpmInterval(speed.IntervalFrom, speed.IntervalTo, (byte)(speed.VibrationChannel - 1), App.settings.MachineThreshold_mm_s);
                    Point.speed_coef = speed.Ratio;
                    dev.OmegaProj.sensors[Point.channel] = dev.ACSensors[speed.VibrationChannel - 1].GetJsonOmegaTalveliaAcSensor();
                    break;
                // Ratio never comes back from GetCalculatedSpeed, because it resolves to the
                // parent's type; FromAC and Undef reach this throw.
                default:
                    throw new NotImplementedException();
            }
            // RPM to Hz: a RequiredFromRPM of 1500 gives 25.
            Point.minimum_speed = machine.speed.RequiredFromRPM / 60;
            // NaN means no upper limit, so positive infinity is sent.
            if (!double.IsNaN(machine.speed.RequiredToRPM))
            {
                Point.maximum_speed = machine.speed.RequiredToRPM / 60;
            }
            else
            {
                Point.maximum_speed = double.PositiveInfinity;
            }

            Point.machine_id = machine != null ? machine.internalId : 0;
            MachineOrPart? mop = machinePoint.mParent as MachineOrPart;
            if (mop != null)
            {
                Point.machine_part_id = mop.internalId;
            }
            else
            {
                Point.machine_part_id = 0;
            }
            // Maps the tree enums to the device's constants one to one; Journal becomes SLIDING.
            switch (machinePoint.direction)
            {
                case MachinePoint.eDirection.Radial:
                    Point.direction = (uint)Device.OmegaPoint.eDirection.RADIAL;
                    break;
                case MachinePoint.eDirection.Axial:
                    Point.direction = (uint)Device.OmegaPoint.eDirection.AXIAL;
                    break;
                default:
                    throw new NotImplementedException();
            }
            switch (machinePoint.bearingType)
            {
                case MachinePoint.eBearingType.Rolling:
                    Point.bearing_type = (uint)Device.OmegaPoint.eBearingType.ROLLING;
                    break;
                case MachinePoint.eBearingType.Journal:
                    Point.bearing_type = (uint)Device.OmegaPoint.eBearingType.SLIDING;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // GetMachineType gives UNDEF when no ancestor has a valid type, which throws here.
            switch (machinePoint.GetMachineType())
            {
                case MachineOrPart.eMachType.ELMOTOR:
                    Point.machine_type = (uint)Device.OmegaPoint.eMachineType.ELMOTOR;
                    break;
                case MachineOrPart.eMachType.FAN:
                    Point.machine_type = (uint)Device.OmegaPoint.eMachineType.FAN;
                    break;
                case MachineOrPart.eMachType.PUMP:
                    Point.machine_type = (uint)Device.OmegaPoint.eMachineType.PUMP;
                    break;
                case MachineOrPart.eMachType.OTHER:
                    Point.machine_type = (uint)Device.OmegaPoint.eMachineType.OTHER;
                    break;
                default:
                    throw new NotImplementedException();
            }


            switch (machinePoint.GetMachineDiagType())
            {
                case Machine.eDiagType.General:
                    Point.diagnostic_type = (uint)Device.OmegaPoint.eDiagnosticType.GENERAL;
                    break;
                case Machine.eDiagType.Bearing:
                    Point.diagnostic_type = (uint)Device.OmegaPoint.eDiagnosticType.BEARING;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Only the first point with a threshold, as found by GetTholdPoint, sends its value;
            // the machine's other points send infinity, and when no such point exists every point
            // sends 0.
            MachinePoint tholdPoint = machine == null ? null : machine.GetTholdPoint();
            if (tholdPoint == null)
            {
                Point.vel_th = 0;
            }
            else if (tholdPoint == machinePoint)
            {
                Point.vel_th = machinePoint.machThold_mms;
            }
            else
            {
                Point.vel_th = double.PositiveInfinity;
            }
            double warning = 0;
            double danger = 0;
            // Under LIMITS_UNDEFINED both stay 0; danger also serves as the 100% reference.
            machinePoint.GetIsoLimits(ref warning, ref danger);
            Point.machine_severity.ref100 = danger;
            Point.machine_severity.danger = danger;
            Point.machine_severity.warning = warning;
            Point.machine_severity.type = (uint)Device.OmegaPoint.eSeverityType.ABSOLUTE;
            Point.machine_severity.multiplier = 1;

            // Reuses warning and danger for the acceleration limits, after the velocity values
            // have already been stored.
            machinePoint.GetBearingLimits(null, ref warning, ref danger);
            Point.bearing_severity.type = (uint)Device.OmegaPoint.eSeverityType.ABSOLUTE;
            Point.bearing_severity.warning = warning;
            Point.bearing_severity.danger = danger;
            Point.bearing_severity.ref100 = danger;
            Point.bearing_severity.multiplier = 1;

            // Velocity spectrum in mm/s, with the band taken from the machine.
            Point.vel_spec.unit = Units.mm_s.GetJsonUnit();
            double minfrq = 2;
            double maxfrq = 1000;
            machinePoint.GetBand(ref minfrq, ref maxfrq);
            Point.vel_spec.fmin = minfrq;
            uint i;
            // Finds the first 100·2ⁿ not below maxfrq. For 1000 Hz it passes 100, 200, 400 and 800
            // and stops at 1600, so lines = 1600 × VelSpec_resolution; for 100 Hz it stays at 100.
            for (i = 100; i < maxfrq; i *= 2) ;
            Point.vel_spec.fmax = maxfrq;
            Point.vel_spec.lines = i * App.settings.VelSpec_resolution;

            // The acceleration spectrum comes from application settings alone.
            Point.acc_spec.unit = Units.g.GetJsonUnit();
            Point.acc_spec.fmin = App.settings.AccSpec_fmin;
            Point.acc_spec.fmax = App.settings.AccSpec_fmax;
            Point.acc_spec.lines = App.settings.AccSpec_lines;

            // Binds the point and all six of its defects into the device's dictionary.
            machinePoint.BindOpcLines(ref dev.OmegaOpcBinding, true);
        }

        /// <summary>
        /// Mirrors one tree level into the device project. Points become OmegaPoint entries filled
        /// by AddOmegaPoint, and parts become OmegaItem entries filled recursively and then bound.
        /// Machines not linked to dev are skipped.
        /// </summary>
        public void AddOmegaMachineItems(Device dev,ItemCollection Items, Device.OmegaItem Parent)
        {
            foreach (object obj in Items)
            {
                if (obj is MachineItem item)
                {
                    if (item is Machine machine)
                    {
                        if (!machine.ContainDevice(dev))
                        {
                            continue;
                        }
                    }
                    if (item is MachinePoint mpoint)
                    {
                        // Added to subitems before being filled, so a point that AddOmegaPoint
                        // leaves early still appears.
                        Device.OmegaPoint p = new Device.OmegaPoint();
                        p.name = item.mName;
                        p.type = "point";
                        p.id = item.internalId;
                        Parent.subitems.Add(p);
                        AddOmegaPoint(dev, mpoint, p);
                        continue;
                    }
                    if (item is MachineOrPart mop)
                    {
                        var part = new Device.OmegaItem();
                        part.name = item.mName;
                        part.type = "part";
                        part.id = item.internalId;
                        Parent.subitems.Add(part);
                        AddOmegaMachineItems(dev, mop.Items, part);
                        mop.BindOpcLines(ref dev.OmegaOpcBinding, true);
                    }
                }
            }
        }
        /// <summary>
        /// Starts every device in parallel on the thread pool and returns once all the Omega_Start
        /// calls have returned.
        /// </summary>
        public void Omega_StartDataCollection()
        {
            System.Threading.Tasks.Parallel.ForEach(A3xxxDevices, dev => {
                dev.Omega_Start();
            });
        }
        public void Omega_StopDataCollection()
        {
            System.Threading.Tasks.Parallel.ForEach(A3xxxDevices, dev => {
                dev.Omega_Stop();
            });
        }
        /// <summary>
        /// Stops collection, rebuilds each device's project and OPC binding from scratch, and
        /// restarts. A device gets only the machines linked to it, and each machine's stop_meas is
        /// set when the project or the machine asks to stop.
        /// </summary>
        public void GenerateDevicesScripts()
        {
            Omega_StopDataCollection();

            //create struct for all devices
            foreach (var dev in A3xxxDevices)
            {
                // A new root per device, named and prefixed from the project.
                dev.OmegaProj = new Device.OmegaRoot();
                dev.OmegaProj.name = Name;
                dev.OmegaProj.type = "root";
                dev.OmegaProj.uniqueueprefix = opcPrefix;
                // Cleared, so keys of removed or renamed items disappear.
                dev.OmegaOpcBinding.Clear();

                foreach (var mach in Machines)
                {
                    if (mach.ContainDevice(dev))
                    {
                        var machine = new Device.OmegaMachine();
                        machine.name = mach.mName;
                        machine.type = "machine";
                        machine.id = mach.internalId;
                        machine.stop_meas = StopMeas || mach.StopMeas;
                        dev.OmegaProj.subitems.Add(machine);

                        AddOmegaMachineItems(dev, mach.Items, machine);
                        mach.BindOpcLines(ref dev.OmegaOpcBinding, true);
                    }
                }
            }

            Omega_StartDataCollection();
        }
        private string html_tag(string TagName,string TagContent)
        {
            return $"<{TagName}>{TagContent}</{TagName}>";
        }
        private string html_th(string content)
        {
            return html_tag("th", $"{content}");
        }
        private string html_tr(string content)
        {
            return html_tag("tr", $"{content}") + "\r\n";
        }
        private string html_ul(string content)
        {
            return html_tag("ul", $"{content}");
        }
        private string html_li(string content)
        {
            return html_tag("li", $"{content}");
        }

        /// <summary>
        /// Returns the text "&lt;/br&gt;".
        /// </summary>
        private string html_br()
        {
            return "</br>";
        }
        private string html_thead(string content)
        {
            return html_tag("thead", $"{content}");
        }
        private string html_tbody(string content)
        {
            return html_tag("tbody", $"{content}");
        }
        private string html_table(string content)
        {
            return html_tag("table", $"{content}") + "\r\n";
        }
        private string html_td(string content)
        {
            return html_tag("td", $"{content}");
        }
        /// <summary>
        /// One row per sensor: the channel counted from 1, the sensitivity with the sensor's unit,
        /// and the ICP flag.
        /// </summary>
        private string ExportSensors(Device dev)
        {
            string sout = "";
            for (int i = 0; i < dev.ACSensors.Count(); i++)
            {
                var sns = dev.ACSensors[i];
                sout += html_tr(html_td(String.Format("{0}", i + 1)) + html_td(String.Format("{0} mV/" + sns.Unit.GetText(), sns.Sensitivity_mV_unit)) + html_td($"{sns.Icp}"));
            }
            return sout;
        }

        /// <summary>
        /// Boards are lettered from A, so index 0 is A and index 2 is C.
        /// </summary>
        private string ExportBoards(Device dev)
        {
            string sout = "";
            for (int i = 0; i < dev.Boards.Count(); i++)
            {
                var board = dev.Boards[i];
                sout += html_tr(html_td(String.Format("{0}", (char)('A' + i))) + html_td(String.Format("{0}", board.PPR)) + html_td(String.Format("{0}", board.TriggerLevelV)));
            }
            return sout;
        }
        /// <summary>
        /// Sorted list of the device's OPC keys; it stays empty until GenerateDevicesScripts has
        /// filled the binding.
        /// </summary>
        private string ExportDeviceOpcLines(Device dev)
        {
            string sout = "";
            List<string> sorted_lines = new List<string>();
            foreach (KeyValuePair<string, OpcValue> line in dev.OmegaOpcBinding)
            {
                sorted_lines.Add(line.Key);
            }
            sorted_lines.Sort();
            foreach (var s in sorted_lines)
            {
                sout += html_tr(html_td(s));
            }
            return sout;
        }
        private string ExportDevice(Device dev)
        {
            return html_tag("h3", "#Device: " + dev.Name + ", Ip Address: " + dev.IpAddress) +
                html_table(html_thead(html_tr(html_th("#Channel") + html_th("#Sensitivity") + html_th("#Icp"))) + html_tbody(ExportSensors(dev))) +
                html_table(html_thead(html_tr(html_th("#Board") + html_th("#Pulses Per Rotation") + html_th("#Tacho Trig. Level[V]"))) + html_tbody(ExportBoards(dev))) +
                html_table(html_thead(html_tr(html_th("#Opc Items"))) + html_tbody(ExportDeviceOpcLines(dev)));
        }
        private string ExportDevices()
        {
            string sDevices = "";
            foreach (var dev in A3xxxDevices)
            {
                sDevices += html_tag("div", ExportDevice(dev));
            }
            return sDevices;
        }

        private string ExportItemId(MachineItem item)
        {
            return html_tag("i", item.GetOpcId());
        }
        /// <summary>
        /// One line per type, such as "#, Interval &lt;600, -&gt; RPM" when IntervalTo is NaN or
        /// "#, Tacho Board B" for TachoIdx 1; Undef falls through to its name.
        /// </summary>
        private string ExportSpeed(Speed speed)
        {
            switch (speed.TypeId)
            {
                case Speed.eTypeId.Interval:
                    return ("#, Interval <" + speed.IntervalFrom.ToString() + ", " + (double.IsNaN(speed.IntervalTo) ? "-" : speed.IntervalTo.ToString()) + "> RPM");
                case Speed.eTypeId.RPM:
                    return "#, " + speed.RPM.ToString() + " RPM";
                case Speed.eTypeId.Ratio:
                    return ("#, Ratio " + speed.Ratio.ToString());
                case Speed.eTypeId.FromAC:
                    return ("#, From AC ch:" + speed.AcChannel.ToString() + "/" + speed.AcPoles.ToString() + " poles");
                case Speed.eTypeId.Tacho:
                    return ("#, Tacho Common");
                case Speed.eTypeId.TachoFromBoard:
                    return ("#, Tacho Board " + (char)('A' + speed.TachoIdx));
                case Speed.eTypeId.OpcInput:
                    return ("#, Opc Input " + speed.opcInput_id.ToString());
            }
            return speed.TypeId.ToString();
        }
        /// <summary>
        /// Item line with name, OPC id in italics, channel and speed, as in "P1
        /// {&lt;i&gt;id&lt;/i&gt;#, ch:3#, Ratio 1}".
        /// </summary>
        private string ExportMachinePoint(MachinePoint point)
        {
            string sParams = "#";
            sParams += ", ch:" + point.deviceChannel.ToString();
            sParams += ExportSpeed(point.speed);
            return html_li(point.mName + "  {" + ExportItemId(point) + sParams + "}");
        }
        private string ExportMachineParams(Machine mach)
        {
            string sout = "";
            if (mach.device != null)
            {
                sout += ", " + mach.device.Name;
            }
            else
            {
                sout += ", ? dev";
            }
            if (mach.StopMeas)
            {
                sout += ", Stop Measurement";
            }
            sout += ExportSpeed(mach.speed);
            return sout;
        }
        private string ExportMachinePartParams(MachinePart mach)
        {
            string sout = "";
            sout += ExportSpeed(mach.speed);
            return sout;
        }

        /// <summary>
        /// Writes this item as a list entry, then every part and point child, each in its own
        /// nested list, recursively.
        /// </summary>
        private string ExportMachineOrPart(MachineOrPart machineOrPart)
        {
            string sParams = " ";
            if (machineOrPart is Machine machine)
            {
                sParams += ExportMachineParams(machine);
            }
            else if (machineOrPart is MachinePart machinePart)
            {
                sParams += ExportMachinePartParams(machinePart);
            }
            string s = html_li(machineOrPart.mName + "  {" + ExportItemId(machineOrPart) + sParams + "}");
            string sItems = "";
            foreach (object obj in machineOrPart.Items)
            {
                if (obj is MachineOrPart mop)
                {
                    sItems += html_ul(ExportMachineOrPart(mop));
                    continue;
                }
                if (obj is MachinePoint machp)
                {
                    sItems += html_ul(ExportMachinePoint(machp));
                    continue;
                }
            }
            if (sItems.Length > 0)
            {
                s += html_ul(sItems);
            }
            return s;
        }
        private string ExportTree()
        {
            string sout = "";
            foreach (var mach in Machines)
            {
                sout += ExportMachineOrPart(mach);
            }
            return html_ul(sout);
        }
        /// <summary>
        /// Writes the HTML to fileName, overwriting it: the project tree first, then each device
        /// with its sensors, boards and OPC keys. It then opens the file with the shell's default
        /// program for its type.
        /// </summary>
        public void Export(string fileName)
        {
            using (StreamWriter tw = new StreamWriter(fileName))
            {
                tw.Write(html_tag("html",
                         html_tag("head", html_tag("style", cssstyle)) + "\r\n" +
                         html_tag("body", html_tag("h1", "#Project " + Name + " Export") +
                                          html_tag("h2", "#Project Tree") +
                                          ExportTree() +
                                          html_tag("h2", "#Online Devices") +
                                          ExportDevices()
                                  ) + "\r\n"
                        ));
            }
            using Process p = new Process();
            p.StartInfo = new ProcessStartInfo(fileName)
            {
                UseShellExecute = true,
            };
            p.Start();
        }

        /// <summary>
        /// Generates the device projects and sends each one, updating the progress dialog through
        /// Dispatcher.Invoke so the method can run off the UI thread. Progress is 100·i/count in
        /// integers, so three devices show 0, 33 and 66. A failed send shows an error text and
        /// pauses one second on the dispatcher thread before the next device.
        /// </summary>
        public void SendToDevices(ModalProgress progress)
        {
            Dispatcher.Invoke(() =>
            {
                progress.label.Text = Resource.GeneratingProject;
            });
            GenerateDevicesScripts();

            for (int i = 0; i < A3xxxDevices.Count; i++)
            {
                Dispatcher.Invoke(() =>
                {
                    progress.label.Text = Resource.SendingToDevice + " " + A3xxxDevices[i].Name + $" {i + 1}/{A3xxxDevices.Count}";
                    progress.progress.Value = 100 * i / A3xxxDevices.Count;
                });
                if (!A3xxxDevices[i].SendOmegaProject())
                {
                    Dispatcher.Invoke(() =>
                    {
                        progress.label.Text = Resource.SendingToDeviceErr + " " + A3xxxDevices[i].Name;
                        Thread.Sleep(1000);
                    });
                }
            }
        }
        /// <summary>
        /// Loads a project file. A first byte '{' means plain JSON; anything else is read as a zip
        /// holding project.json and optional Images/&lt;id&gt;.jpg entries. An empty file or a zip
        /// without project.json throws, and JSON that deserializes to null gives null.
        /// </summary>
        static public Project? ReadFrom(MainWindow window, string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                int ch = fs.ReadByte();
                if (ch == -1)
                {
                    throw new Exception("#err reading omega file");
                }
                fs.Position = 0;

                string jsonString = "";
                Project.Images images = new Project.Images();
                if (ch == '{')
                {
                    using (var reader = new StreamReader(fs))
                    {
                        jsonString = reader.ReadToEnd();
                    }
                }
                else
                {
                    using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
                    {
                        //projekt.json
                        var projectEntry = archive.GetEntry("project.json");
                        if (projectEntry == null)
                        {
                            throw new Exception("#err reading omega file");
                        }
                        using (var reader = new StreamReader(projectEntry.Open()))
                        {
                            jsonString = reader.ReadToEnd();
                        }

                        //Images/1.jpg
                        foreach (var entry in archive.Entries)
                        {
                            if (!entry.FullName.StartsWith(zipImagesFolder))
                            {
                                continue;
                            }
                            // entry.Name has no folder part: "Images/7.jpg" gives "7.jpg" and id
                            // 7. Names that are not a number once ".jpg" is removed are skipped.
                            if (!int.TryParse(entry.Name.Replace(".jpg", ""), out int id))
                            {
                                continue;
                            }

                            using (Stream stream = entry.Open())
                            using (MemoryStream ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                ms.Position = 0;

                                BitmapImage image = new BitmapImage();
                                image.BeginInit();
                                image.StreamSource = ms;
                                // OnLoad decodes at once, so the MemoryStream may be disposed;
                                // Freeze makes the image read-only and usable from other threads.
                                image.CacheOption = BitmapCacheOption.OnLoad;
                                image.EndInit();
                                image.Freeze();
                                images[id] = image;
                            }
                        }
                    }
                }

                // Named literals let NaN and Infinity through, which Speed's defaults need;
                // numbers stored as strings are accepted too.
                if (JsonSerializer.Deserialize<JsonProject>(jsonString,
                        new JsonSerializerOptions
                        {
                            NumberHandling = JsonNumberHandling.AllowReadingFromString | JsonNumberHandling.AllowNamedFloatingPointLiterals
                        }) is not JsonProject json
                   )
                {
                    return null;
                }
                Project projekt = new Project(window, json, images);
                // Fills semaphores and defect nodes before the tab is shown.
                projekt.UpdateTree();
                return projekt;
            }
        }

        /// <summary>
        /// Writes the project as a zip: project.json, indented and with NaN written as a named
        /// literal, plus each image re-encoded as JPEG under Images/&lt;id&gt;.jpg. Any exception
        /// is shown in a message box and returns false; only success clears the modified flag.
        /// </summary>
        public bool SaveTo(string file)
        {
            try
            {
                // FileMode.Create replaces an existing file.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    string stringJson = JsonSerializer.Serialize(GetJson(), new JsonSerializerOptions
                    {
                        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                        WriteIndented = true,
                    });

                    // leaveOpen is true; the outer using closes the file after the archive has
                    // written its directory.
                    using (var archive = new ZipArchive(fs, ZipArchiveMode.Create, true))
                    {
                        //projekt.json
                        var projectEntry = archive.CreateEntry("project.json");
                        using (var writer = new StreamWriter(projectEntry.Open()))
                        {
                            writer.Write(stringJson);
                        }

                        //Images/id.jpg
                        foreach (var image in images)
                        {
                            string sid = string.Format("{0}", image.Key);
                            var imageEntry = archive.CreateEntry(zipImagesFolder + sid + ".jpg");
                            using (var imgWriteStream = imageEntry.Open())
                            {
                                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                                encoder.Frames.Add(BitmapFrame.Create(image.Value));

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    encoder.Save(ms);
                                    ms.Position = 0;
                                    ms.CopyTo(imgWriteStream);
                                }
                            }
                        }

                    }
                }
                _IsModified = false;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resource.ErrorWhileSavingFile + " {0}\r\n{1}", file, ex.Message), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

        }

    } // class Project
}
