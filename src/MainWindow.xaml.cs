/*
 * Hosts the project editor's main window. Each open Project is a tab in TabContent, and the
 * selected tab, read through actProj, is the target of every menu command. Commands open modal
 * dialogs on the selected project or tree item. When a dialog is accepted, the handler updates the
 * item, flags the project modified and rebuilds its content view. CheckButtons recomputes menu
 * enablement from the current project, the selected item and AdminLogged, so handlers that change
 * any of these call it afterwards. Language resources are found and applied before
 * InitializeComponent, and changing the language saves the setting and can restart the process.
 */
using System;
using System.Windows;
using System.IO;
using Microsoft.Win32;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using static Omega.Project;
using System.Globalization;

namespace Omega
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Item remembered by Copy. Only the reference is stored; Clone is not called until Paste
        /// runs.
        /// </summary>
        private Project.MachineItem? itemToCopy = null;
        /// <summary>
        /// Gates editing commands in CheckButtons. It starts true when no admin password exists or
        /// a debugger is attached, and is changed by the login, logout and password flows in
        /// passwordBtn_Click.
        /// </summary>
        internal bool AdminLogged = false;
        /// <summary>
        /// Available UI cultures keyed by menu text, which is the native name with its first letter
        /// capitalized; for example a "fr" folder gives "Français".
        /// </summary>
        readonly Dictionary<string, System.Globalization.CultureInfo> Cultures = new();
        /// <summary>
        /// Always added to Cultures when the scan completes, and checked in the language menu when
        /// no language is saved.
        /// </summary>
        private readonly CultureInfo engLng = new("en");
        /// <summary>
        /// The main window, set when it is created; dialogs such as ModalProgress use it as owner.
        /// </summary>
        public static MainWindow? Instance;

        public MainWindow()
        {
            Instance = this;
            // Runs before InitializeComponent so the saved UI culture is in place before window
            // content and Resource strings are read.
            LoadLangs();
            
            InitializeComponent();

            // Outside the debugger the window opens maximized, the Export item is dropped, and
            // admin rights start granted only when no admin password has been set. Under the
            // debugger a DEBUG menu is added and admin is always on.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                this.WindowState = WindowState.Maximized;
                AdminLogged = !App.AdminPasswordExist();

                // Remove debugging utilities
                mnuProj.Items.Remove(ExportBtn);
            }
            else
            {
                // The DEBUG item only saves the current settings; see mnuDbg_Click.
                var newitem = new MenuItem()
                {
                    Header = "DEBUG"
                };
                newitem.Click += mnuDbg_Click;
                MainMenu.Items.Add(newitem);

                AdminLogged = true;
            }
            // F5 and F6 flip display flags in App.settings; see OnButtonKeyDown.
            this.KeyDown += OnButtonKeyDown;              // to handle shown values alternation

            // Needs Cultures, already filled by LoadLangs, and must follow InitializeComponent
            // because it appends to MainMenu.
            AddLangsMenu();
            // Sets the initial title and menu enablement. With no project open, only New (when
            // admin), Open, Exit, Login and the language menu are usable.
            CheckButtons();

            SizeChanged += MainWindow_SizeChanged;
        }

        /// <summary>
        /// A culture is made from every subfolder of the application directory that holds
        /// Omega.resources.dll and has a two-letter name. Any exception while scanning stops the
        /// scan and leaves Cultures with whatever was added before it; ApplyLang still runs
        /// afterwards.
        /// </summary>
        private void LoadLangs()
        {
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                // Read all folders whose name is 2 characters long
                foreach (var culture in Directory.GetDirectories(appDirectory)
                    .Where(dir => {

                        var file = Path.Combine(dir, "Omega.resources.dll");
                        return File.Exists(file);
                    })
                    .Select(Path.GetFileName)
                    .Where(dir => !string.IsNullOrEmpty(dir) && dir.Length == 2)
                    .Select(culture => new CultureInfo(culture ?? "en"))
                    .ToList()
                    )
                {
                    var menuName = char.ToUpper(culture.NativeName[0], culture) + culture.NativeName.Substring(1);
                    Cultures[menuName] = culture;
                }

                // An "en" folder produces this same key, so its entry is replaced by engLng.
                Cultures[engLng.NativeName] = engLng;
            }
            catch (Exception) { }

            ApplyLang();
        }

        private void ApplyLang()
        {
            // An empty saved language leaves the thread's UI culture untouched. Otherwise the
            // culture whose Name equals the saved value is applied, and a saved value that matches
            // no entry also changes nothing.
            if (App.settings.Lang != "")
            {
                foreach (KeyValuePair<string, System.Globalization.CultureInfo> item in Cultures)
                {
                    if (App.settings.Lang == item.Value.Name)
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = item.Value;
                    }
                }
            }
        }

        private void AddLangsMenu()
        {
            // The menu is added only when there are at least two cultures to choose from.
            if (Cultures.Count <= 1)
            {
                return;
            }

            var langMenu = new MenuItem()
            {
                Header = Resource.Languages
            };

            MainMenu.Items.Add(langMenu);

            foreach (var item in Cultures)
            {
                var newitem = new MenuItem()
                {
                    Header = item.Key,
                    Tag = item.Value
                };
                newitem.Click += mnuLang_Click;

                // With no saved language, English is the checked entry; otherwise the entry whose
                // culture Name equals the saved value is checked.
                if (App.settings.Lang == "" && item.Key == engLng.NativeName)
                {
                    newitem.IsChecked = true;
                }
                else
                {
                    newitem.IsChecked = App.settings.Lang == item.Value.Name;
                }
                langMenu.Items.Add(newitem);
            }
        }

        /// <summary>
        /// Starts a new instance from the current executable path, falling back to "omega.exe" when
        /// the main module is unavailable, then shuts this one down. The new instance reads the
        /// saved language in ApplyLang.
        /// </summary>
        private void RestartApplication()
        {
            // Eseguiamo una nuova istanza dell'applicazione
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "omega.exe",
                UseShellExecute = true
            });

            App.Current.Shutdown();
        }

        private void mnuLang_Click(object? sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;

            if (menuItem != null)
            {
                var cultureInfo = menuItem.Tag as CultureInfo;

                if (cultureInfo != null)
                {
                    // A checked item is the language already chosen, so nothing changes.
                    if (menuItem.IsChecked)
                        return;                   // already checked

                    // Yes saves the language and restarts at once. With No the language is still
                    // saved below, so it takes effect at the next start.
                    var mbResult = MessageBox.Show(Resource.ChangesWillBeAppliedAfterRestart, Resource.Question, MessageBoxButton.YesNo);
                    if(mbResult == MessageBoxResult.Yes)
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfo;

                        App.settings.Lang = cultureInfo.Name;
                    
                        App.settings.Save();
                        RestartApplication();
                    }

                    // Reached after either answer; after No, this is what stores the choice.
                    App.settings.Lang = cultureInfo.Name;
                    App.settings.Save();
                }
            }
        }

        /// <summary>
        /// The flags are only changed in App.settings here. They reach disk when settings are next
        /// saved, for example on a language change or through the DEBUG item.
        /// </summary>
        private void OnButtonKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // Alternate value kind shown in project tree
                App.settings.ShowTreeValues = !App.settings.ShowTreeValues;
            }
            else if (e.Key == Key.F6)
            {
                // Alternate lines kind shown in opc tree
                App.settings.ShowOpcLines = !App.settings.ShowOpcLines;
            }
        }

        /// <summary>
        /// Only the selected project is told to adjust its layout; projects on hidden tabs are not
        /// notified.
        /// </summary>
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (actProj is not null)
                actProj.Project_SizeChanged();
        }

        /// <summary>
        /// Returns the selected tab when it is a Project, else null. Every command reads this, so
        /// switching tabs changes the target of the menu.
        /// </summary>
        public Project? actProj
        {
            get
            {
                if (TabContent.SelectedItem is not Project prj)
                    return null;

                return prj;
            }
        }

        /// <summary>
        /// New needs admin. Save, project Properties, Send to devices and Add need an open project
        /// and admin. Export, Devices and Close need only a project. Item Properties needs a
        /// selected Machine, MachinePart, MachinePoint or RootItem, and Delete also needs admin.
        /// For example, with a project open, no admin and a Machine selected, Properties is enabled
        /// (its dialog keeps OK disabled), Delete is not, and the Add menu is disabled, although
        /// its part and point entries are computed as enabled.
        /// </summary>
        public void CheckButtons()
        {
            UpdateTitle();

            var selItem = actProj is null ? null : actProj.GetSelectedItem();

            NewBtn.IsEnabled = AdminLogged;
            mnuPropertiesBtn.IsEnabled = SaveBtn.IsEnabled = SendToDevicesBtn.IsEnabled = AddBtn.IsEnabled = actProj is not null && AdminLogged;
            ExportBtn.IsEnabled = EditDevicesBtn.IsEnabled = CloseBtn.IsEnabled = actProj is not null;
            DeleteBtn.IsEnabled = PropertiesBtn.IsEnabled =
                actProj is not null &&(
                selItem is Machine || selItem is MachinePart ||
                selItem is MachinePoint || selItem is RootItem);
            DeleteBtn.IsEnabled &= AdminLogged;
            // These ignore AdminLogged and depend only on the selection type; mnuAddMachinePart
            // turns a selected point into its parent.
            AddMachinePointBtn.IsEnabled = AddMachinePartBtn.IsEnabled =
                selItem is Machine || selItem is MachinePart || selItem is MachinePoint;
        }

        private void UpdateTitle()
        {
            this.Title = Resource.AppTitle;
            var AsmVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            if (AsmVersion == null)
                return;

            string FullVersion = $"{AsmVersion.Major}.{AsmVersion.Minor}.{AsmVersion.Build}"; // ignoro informazioni in più
            Title = Title + " " + FullVersion;
        }

        private void mnuExport_Click(object sender, RoutedEventArgs e)
        {
            // The Export item stays in the menu only when a debugger is attached, and CheckButtons
            // enables it only while a project is open.
            if (actProj == null)
            {
                MessageBox.Show("Export err");
                return;
            }

            // Impostazione dei parametri del dialogo di salvataggio

            SaveFileDialog saveFileDialog = new()
            {
                FileName = $"{actProj.Name}",
                DefaultExt = ".html",
                Filter = "Omega Export (.html)|*.html"
            };


            // Mostra il dialogo di salvataggio e ottiene la risposta dell'utente
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }
            // A cancelled dialog exports nothing; otherwise the project writes the HTML to the
            // chosen path.
            actProj.Export(saveFileDialog.FileName);
        }

        private void mnuDbg_Click(object sender, RoutedEventArgs e)
        {
            App.settings.Save();
        }

        private void mnuNew_Click(object sender, RoutedEventArgs e)
        {
            ProjectName projectName = new ProjectName(this, Resource.NewProject, "");

            if (projectName.ShowDialog() != true)
                return;

            // Flagged modified at creation, so closing the project or the window prompts to save
            // even before any edit.
            Project prj = new Project(this, projectName.textbox.Text);
            prj.SetModified();

            // InsertProj selects the new tab so that CheckButtons sees it as actProj.
            InsertProj(prj);
            CheckButtons();
        }

        private void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new()
            {
                FileName = "project",
                DefaultExt = ".omega",
                Filter = "Omega Project (.omega)|*.omega"
            };

            if (openFileDialog.ShowDialog() != true)
                return;

            string filename = openFileDialog.FileName;
            Project? prj;
            // An exception from ReadFrom and a null result are treated alike: one error message
            // and no tab.
            try
            {
                prj = Project.ReadFrom(this, filename);
            }
            catch (Exception)
            {
                prj = null;
            }

            if (prj == null)
            {
                MessageBox.Show(Resource.NotValidProjFile, Resource.Error);
                return;
            }

            TabContent.Items.Add(prj);
            TabContent.SelectedItem = prj;
            CheckButtons();
            // Device scripts are generated for opened files; a project made with New does not go
            // through this step.
            prj.GenerateDevicesScripts();
        }

        /// <summary>
        /// Always asks for a path, prefilled with the project name. Returns false when the dialog
        /// is cancelled or the file can't be written, which callers use to abort closing, and true
        /// once the project is saved.
        /// </summary>
        private bool SaveProject(Project projToSave)
        {
            // Impostazione dei parametri del dialogo di salvataggio
            SaveFileDialog saveFileDialog = new()
            {
                FileName = $"{projToSave.Name}",
                DefaultExt = ".omega",
                Filter = "Omega Project (.omega)|*.omega"
            };

            // Mostra il dialogo di salvataggio e ottiene la risposta dell'utente
            if (saveFileDialog.ShowDialog() != true)
            {
                return false;
            }

            return projToSave.SaveTo(saveFileDialog.FileName);
        }

        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            if (actProj == null)
            {
                MessageBox.Show("Save err");
                return;
            }

            SaveProject(actProj);

        }

        private void mnuClose_Click(object sender, RoutedEventArgs e)
        {
            var prjToClose = actProj;
            if (prjToClose == null)
                return;

            // Answering No closes the project without saving. Answering Yes and then cancelling
            // the save dialog keeps it open.
            if(prjToClose.WasModified())
            {
                var ret = MessageBox.Show(string.Format(Resource.ProjFmtWasModified, prjToClose.Name), Resource.Question, MessageBoxButton.YesNo);

                if(ret == MessageBoxResult.Yes)
                {
                    bool saved = SaveProject(prjToClose);
                    if (!saved)
                        return;
                }
            }

            // Stops the project's data collection before its tab is removed. Removing the tab
            // changes the selection, so CheckButtons runs afterwards.
            prjToClose.Omega_StopDataCollection();
            TabContent.Items.Remove(prjToClose);   // former actProj
            prjToClose = null;
            CheckButtons();
        }


        private void mnuSendToDevices_Click(object sender, RoutedEventArgs e)
        {
            // CheckButtons enables this item only with a project open and admin logged in.
            if (actProj == null)
                throw new System.Exception("no project opened");

            // SendToDevices is passed to ModalProgress as a delegate, and the progress window is
            // shown modally.
            ModalProgress wnd = new ModalProgress(Resource.SendingProject, actProj.SendToDevices);
                wnd.ShowDialog();
        }

        /// <summary>
        /// Project Properties opens the background dialog for the root. The Properties command on a
        /// selected RootItem opens the speed dialog through ProjSpeedProps instead.
        /// </summary>
        private void mnuProjectProperties_Click(object sender, RoutedEventArgs e)
        {
            var root = actProj == null ? null : actProj.rootItem;
            if (root == null)
                return;

            ProjBgndProps(root);
        }

        /// <summary>
        /// Opens the dialog that fits the item type and returns true when the item is accepted. For
        /// a RootItem it returns true whatever the dialog result. Any other type, including null,
        /// returns false. Paste relies on this result: false removes the freshly pasted clone.
        /// </summary>
        public bool mnuProperties(MachineItem selItem)
        {
            if (selItem is MachineOrPart mp)
            {
                MachinePartWindow wnd = new MachinePartWindow(mp);
                if (wnd.ShowDialog() == true)
                {
                    // On acceptance the item refreshes itself, the project is flagged modified,
                    // and its content view is rebuilt to show the new values.
                    mp.Update();
                    selItem.mProject.SetModified();

                    selItem.mProject.SetNewContentWindow();
                    return true;
                }
            }
            else if (selItem is MachinePoint mpt)
            {
                MachinePointWindow wnd = new MachinePointWindow(mpt);
                if (wnd.ShowDialog() == true)
                {
                    mpt.Update();
                    selItem.mProject.SetModified();

                    selItem.mProject.SetNewContentWindow();
                    return true;
                }
            }
            else if (selItem is RootItem root)
            {
                ProjSpeedProps(root);
                return true;
            }

            return false;
        }

        private void ProjSpeedProps(RootItem root)
        {
            ProjectProps wnd = new ProjectProps(root);
            if (wnd.ShowDialog() == true)
            {
                root.Update();
                root.mProject.SetModified();
                root.mProject.SetNewContentWindow();
            }
        }

        /// <summary>
        /// Unlike ProjSpeedProps, this flags the project modified before updating the root; both
        /// end by rebuilding the content view.
        /// </summary>
        private void ProjBgndProps(RootItem root)
        {
            ProjectProps_Bgnd wnd = new ProjectProps_Bgnd(root);
            if (wnd.ShowDialog() == true)
            {
                root.mProject.SetModified();
                root.Update();  // update speed texts
                root.mProject.SetNewContentWindow();
            }
        }


        private void mnuProperties_Click(object sender, RoutedEventArgs e)
        {
            // CheckButtons enables the Properties item only with a project open and a tree item
            // selected.
            if (actProj == null)
                throw new NotImplementedException("No project is selected");

            var selItem = actProj.GetSelectedItem();
            mnuProperties(selItem);
        }

        /// <summary>
        /// Removal is chosen by concrete type. A RootItem matches no branch and is never removed
        /// here.
        /// </summary>
        private void DeleteItem(MachineItem selitem)
        {
            if (actProj == null)
                return;

            // The parent is read before removal and then reselected, so the tree keeps a selection
            // and the content view is rebuilt for it. When it is null, the selection is left as
            // the removal leaves it.
            var selParent = selitem.mParent;
            if (selitem is Machine m)
            {
                actProj.RemoveMachine(m);
                actProj.SetModified();
                actProj.DestroyContentItem();
            }
            else if (selitem is MachinePart mp)
            {
                actProj.RemoveMachinePart(mp);
                actProj.SetModified();
                actProj.DestroyContentItem();
            }
            else if (selitem is MachinePoint mpt)
            {
                actProj.RemoveMachinePoint(mpt);
                actProj.SetModified();
                actProj.DestroyContentItem();
            }

            if (selParent != null)
            {
                selParent.IsSelected = true;
                actProj.SetNewContentWindow();
            }

            CheckButtons();
        }

        public void DeleteSelItem()
        {
            // The Delete key reaches this too, so admin rights are checked here as well.
            if (actProj == null || !AdminLogged)
                return;

            var selitem = actProj.GetSelectedItem();
            if (selitem == null)
                throw new Exception("no item selected");

            // The root cannot be deleted, so the command returns without a message.
            if (selitem is RootItem)
                return;

            if (MessageBox.Show(string.Format(Resource.DoYouWantToDeleteItemFmt, selitem.mName), "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            DeleteItem(selitem);
        }

        public void Copy()
        {
            if (actProj == null)
                return;

            var selitem = actProj.GetSelectedItem();
            if (selitem == null)
                throw new Exception("no item selected");

            if (selitem is RootItem)
                return;

            itemToCopy = selitem;
            CheckButtons();
        }

        public void Paste()
        {
            if (actProj == null || itemToCopy == null)
                return;

            var selitem = actProj.GetSelectedItem();
            if (selitem == null)
                throw new Exception("no item selected");

            // Clone receives the current selection as its target. A null result means no child was
            // created, and nothing further happens.
            var newchild = itemToCopy.Clone(selitem);

            if (newchild == null)
                return;
            // The clone's properties dialog opens at once, and DeleteItem also reselects the
            // clone's parent.
            if (!mnuProperties(newchild)) // se il child nn ha id viene cancellato
                DeleteItem(newchild);

            CheckButtons();
        }

        private void mnuDelete_Click(object sender, RoutedEventArgs e)
        {

            if (actProj == null)
                throw new System.Exception("no project");

            DeleteSelItem();
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            // Close raises MWindow_Closing, which can still cancel the exit.
            Close();
        }

        private void mnuEditDevices(object sender, RoutedEventArgs e)
        {
            // Devices is enabled for any open project, admin or not. The project is marked
            // modified only when the device list dialog is accepted.
            if (actProj == null)
                throw new NotImplementedException();

            DeviceList wnd = new DeviceList(actProj);
            if (wnd.ShowDialog() != true)
                return;

            actProj.SetModified();
        }

        private void mnuAddMachine(object sender, RoutedEventArgs e)
        {
            if (actProj == null)
                return;

            // A machine cannot be created until the project has at least one device.
            if (actProj.A3xxxDevices.Count <= 0)
            {
                MessageBox.Show(Resource.NoDevicesAreDefined, Resource.Error, MessageBoxButton.OK);
                return;
            }

            // The new machine joins the project only if the dialog is accepted; on cancel it is
            // dropped.
            Machine m = new Machine(actProj);

            MachinePartWindow wnd = new MachinePartWindow(m);
            if(wnd.ShowDialog() ?? false)
            {
                actProj.AddMachine(m);
                actProj.SetModified();
            }
        }

        private void mnuAddMachinePart(object sender, RoutedEventArgs e)
        {
            if (actProj == null)
                return;

            var selItem = actProj.GetSelectedItem();
            if (selItem == null)
            {
                MessageBox.Show(Resource.ErrorNoParentIsSelected, Resource.Error, MessageBoxButton.OK);
                return;
            }

            if (!(selItem is Machine || selItem is MachinePart || selItem is MachinePoint))
            {
                MessageBox.Show(Resource.ErrorNoParentIsSelected, Resource.Error, MessageBoxButton.OK);
                return;
            }

            if(selItem is MachinePoint selPoint)
            {
                // se il parent è un point torniamo il part
                selItem = selPoint.mParent;
            }

            if (selItem == null)
                throw new NotImplementedException("?");

            // New parts start with a Ratio speed of 1, and mProject comes from the parent item
            // rather than from actProj.
            MachinePart m = new MachinePart(selItem.mProject, selItem);
            m.speed.TypeId = Speed.eTypeId.Ratio;
            m.speed.Ratio = 1F;

            MachinePartWindow wnd = new MachinePartWindow(m);
            if (wnd.ShowDialog() ?? false)
            {
                actProj.AddMachinePart(m);
                actProj.SetModified();
            }
        }

        private void mnuAddMachinePoint(object sender, RoutedEventArgs e)
        {
            if (actProj == null)
                return;

            var selItem = actProj.GetSelectedItem();
            // Unlike parts, points are not accepted under another MachinePoint; such a selection
            // shows the same error.
            if (selItem == null || !(selItem is Machine || selItem is MachinePart))
            {
                MessageBox.Show(Resource.ErrorNoParentIsSelected, Resource.Error, MessageBoxButton.OK);
                return;
            }

            // Same Ratio 1 default as new parts; the point joins the project only when its dialog
            // is accepted.
            MachinePoint m = new MachinePoint(selItem.mProject, selItem);
            m.speed.TypeId = Speed.eTypeId.Ratio;
            m.speed.Ratio = 1F;

            MachinePointWindow wnd = new MachinePointWindow(m);
            if (wnd.ShowDialog() ?? false)
            {
                actProj.AddMachinePoint(m);
                actProj.SetModified();
            }
        }

        private void InsertProj(Project proj)
        {
            TabContent.Items.Add(proj);

            // Selecting the last tab makes the just-added project actProj. The count check always
            // holds right after the Add.
            if (TabContent.Items.Count > 0)
                TabContent.SelectedItem = TabContent.Items[TabContent.Items.Count - 1];
        }

        private void MWindow_Closing(object sender, CancelEventArgs e)
        {
            // Works on a snapshot list because tabs are removed inside the loop. Cancelling a save
            // dialog cancels the window close, but projects handled earlier in the loop have
            // already been stopped and removed from the tabs.
            foreach (var tabItem in TabContent.Items.Cast<object>().ToList())
            {
                if (tabItem is Project prj)
                {
                    if(prj.WasModified())
                    {
                        var ret = MessageBox.Show(string.Format(Resource.ProjFmtWasModified, prj.Name), Resource.Question, MessageBoxButton.YesNo);
                        if(ret == MessageBoxResult.Yes)
                        {
                            if(!SaveProject(prj))
                            {
                                e.Cancel = true;   // SaveProject failed                            
                                return;
                            }
                        }
                    }

                    prj.Omega_StopDataCollection();
                    TabContent.Items.Remove(tabItem);
                }
            }
        }

        /// <summary>
        /// Opens the password dialog only for a logged-in admin, and returns true when it is
        /// accepted.
        /// </summary>
        private bool setPassword()
        {
            if (!AdminLogged)
                return false;

            Password wnd = new Password(this);
            if (wnd.ShowDialog() != true)
                return false;
            
            CheckButtons();
            return true;
        }
        private void passwordBtn_Click(object sender, RoutedEventArgs e)
        {
            // NB passwordBtn enabled flag has never changed
            if (!App.AdminPasswordExist())
            {
                if (setPassword())
                    AdminLogged = true;
                
                CheckButtons();
                return;
            }

            // Logged out: a successful Login dialog grants admin.
            if (AdminLogged == false)
            {
                Login wnd = new Login(this);
                if (wnd.ShowDialog() != true)
                    return;

                AdminLogged = true;
            }
            else
            {
                // Logged in: a small tool window offers logout or a password change. Closing it
                // without pressing a button leaves the state as it was.
                Window wndAdmin = new Window()
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.ToolWindow,
                    ShowInTaskbar = false,
                    MinWidth = 200,
                };

                StackPanel stp = new()
                {
                    Margin = new Thickness(5),
                };
                wndAdmin.Content = stp;

                Button btnLogout = new()
                {
                    Content = Resource.Logout,
                    Margin = new Thickness(5)
                };
                btnLogout.Click += (s, q) =>
                {
                    AdminLogged = false;
                    wndAdmin.DialogResult = true;
                };

                Button btnPass = new()
                {
                    Content = Resource.ModifyPassword,
                    Margin = new Thickness(5)
                };
                btnPass.Click += (s, q) =>
                {
                    // The result is ignored; the tool window closes whether or not the password
                    // changed.
                    setPassword();
                    wndAdmin.DialogResult = true;
                };
                

                stp.Children.Add(btnLogout);
                stp.Children.Add(btnPass);
                wndAdmin.ShowDialog();
            }
            // Reapplies menu enablement for the new AdminLogged value.
            CheckButtons();
        }
    }
}
