/*
 * Edits the project's list of OPC speed inputs in a grid bound to a working collection of
 * EditOpcLine rows. Set copies the project's inputs into rows and binds the grid, and Get replaces
 * the project's inputs with the rows, so edits reach the project only when a caller calls Get.
 * Adding picks the lowest free Id and an unused name. Removing skips inputs still used by machine
 * items, and cell edits reject a name or OPC node that another row already uses.
 */
using static Omega.Project;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Omega.OPCSpeed;

namespace Omega
{
    /// <summary>
    /// Interaction logic for OPCSpeed.xaml
    /// </summary>
    public partial class OPCSpeed : UserControl
    {
        /// <summary>
        /// One editable grid row; OpcK and OpcQ are carried into the project input's k and q.
        /// </summary>
        public class EditOpcLine
        {
            public int Id { get; set; }
            public string Name { get; set; } = "";
            public string OpcNode { get; set; } = "";
            public double OpcK { get; set; } = 1.0;
            public double OpcQ { get; set; } = 0;
        }

        /// <summary>
        /// Assigned in Set; while it is null, removal skips the usage check.
        /// </summary>
        private Project project;
        private System.Collections.ObjectModel.ObservableCollection<EditOpcLine> opcSpeed { get; set; } = new System.Collections.ObjectModel.ObservableCollection<EditOpcLine>();

        public OPCSpeed()
        {
            InitializeComponent();
            CheckbtnDeleteEnabled();
        }

        /// <summary>
        /// Rows are appended to the collection without clearing it first.
        /// </summary>
        public void Set(Project proj)
        {
            foreach (var e in proj.opcSpeeds.inputs)
            {
                opcSpeed.Add(new EditOpcLine() { Id = e.Key, Name = e.Value.name, OpcNode = e.Value.opcNode, OpcK = e.Value.k, OpcQ = e.Value.q });
            }

            DataContext = this;
            speedGrid.DataContext = opcSpeed;

            project = proj;

            CheckbtnDeleteEnabled();
        }

        public void Get(Project proj) 
        {
            // The dictionary is cleared first so inputs removed in the grid disappear; each row is
            // stored under its Id, and a later row with the same Id replaces an earlier one.
            proj.opcSpeeds.inputs.Clear();

            foreach (var edit in opcSpeed)
            {
                proj.opcSpeeds.inputs[edit.Id] = new JsonOpcSpeedInput { id = edit.Id, name = edit.Name, opcNode = edit.OpcNode, k = edit.OpcK, q = edit.OpcQ };
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // Selected rows are copied to a list first because removing from the bound collection
            // changes SelectedItems during the loop.
            var selectedItems = speedGrid.SelectedItems.Cast<EditOpcLine>().ToList();

            if (!(speedGrid.ItemsSource is System.Collections.ObjectModel.ObservableCollection<EditOpcLine> editList))
                return;

            foreach (var selectedItem in selectedItems)
            {
                if (project != null)
                {
                    List<Project.MachineItem> Usages = new List<Project.MachineItem>();
                    project.WhereIsUsedOpcSpeedInput(ref Usages, selectedItem.Id);
                    // An input referenced anywhere stays, and the message lists each referencing
                    // item's path on its own line.
                    if (Usages.Count > 0)
                    {
                        var msg = "";
                        foreach (var usage in Usages)
                        {
                            msg += Environment.NewLine;
                            msg += usage.GetPathWithoutRoot();
                        }
                        MessageBox.Show(string.Format(Resource.CantRemoveInput, selectedItem.Name, msg), Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        continue;
                    }
                }

                editList.Remove(selectedItem);
            }
        }

        /// <summary>
        /// Walks the sorted Ids from 1 and returns the first gap: Ids 1, 2, 4 give 3; Ids 1, 2, 3
        /// give 4; no rows give 1.
        /// </summary>
        public int FindFirstMissingId()
        {
            var ids = opcSpeed.Select(o => o.Id).OrderBy(id => id).ToList();
            int expectedId = 1;

            foreach (var id in ids)
            {
                if (id != expectedId)
                    return expectedId;
                expectedId++;
            }

            return expectedId; // If no missing ID found, return next id
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            int id = FindFirstMissingId();
            // The node starts with the same text as the name; its number starts at the Id and
            // grows past any name or node that a row already has.
            int n = id;
            while (opcSpeed.Any(o => o.Name == Resource.Input + "_" + n || o.OpcNode == Resource.Input + "_" + n))
                n++;
            opcSpeed.Add(new EditOpcLine() { Id = id, Name = Resource.Input + "_" + n, OpcNode = Resource.Input + "_" + n, OpcK = 1, OpcQ = 0 });
        }

        private void CheckbtnDeleteEnabled()
        {
            // Remove is enabled only for exactly one selected row, though the click handler can
            // handle several.
            btnRemove.IsEnabled = speedGrid.SelectedItems.Count == 1;
        }

        private void speedGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            CheckbtnDeleteEnabled();
        }

        private void speedGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Columns are told apart by header text, so the headers must match the resource
            // strings. If another row, judged by Id, already uses the same text, the edit is
            // cancelled and the old value is put back.
            if (e.Column.Header.ToString() == Resource.hdrOPCNode)
            {
                var editedItem = e.Row.Item as EditOpcLine;
                var textBox = e.EditingElement as TextBox;

                if (editedItem == null || textBox == null)
                    return;

                if (opcSpeed.Any(item => item.Id != editedItem.Id && item.OpcNode == textBox.Text))
                {
                    MessageBox.Show(string.Format(Resource.OPCNodeExists, textBox.Text), Resource.Error); 

                    e.Cancel = true; // Prevent the change
                    textBox.Text = editedItem.OpcNode; // Reset the value in the UI

                    return;
                }

                editedItem.OpcNode = textBox.Text;
            }
            else if (e.Column.Header.ToString() == Resource.hdrName)
            {
                var editedItem = e.Row.Item as EditOpcLine;
                var textBox = e.EditingElement as TextBox;

                if (editedItem == null || textBox == null)
                    return;

                if (opcSpeed.Any(item => item.Id != editedItem.Id && item.Name == textBox.Text))
                {
                    MessageBox.Show(string.Format(Resource.NameExists, textBox.Text), Resource.Error);

                    e.Cancel = true; // Prevent the change
                    textBox.Text = editedItem.Name; // Reset the value in the UI

                    return;
                }

                editedItem.Name = textBox.Text;
            }
        }
    }
}
