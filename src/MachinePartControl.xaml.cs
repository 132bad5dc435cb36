/*
 * Shows a header with the path of a machine or machine part, and below it one HDWMGraph for each
 * defect from GetWorstDefects. UpdateGraphs rebuilds the whole stack from scratch on every call,
 * and the constructor calls it once. Destroy only empties the stack.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Omega
{
    /// <summary>
    /// Interaction logic for MachinePartControl.xaml
    /// </summary>
    public partial class MachinePartControl : UserControl
    {
        /// <summary>
        /// Holds the defect list from the latest UpdateGraphs call.
        /// </summary>
        List<Project.PointDefect> ActualDefects = new List<Project.PointDefect>();
        private Project.MachineOrPart partormach;

        public MachinePartControl(Project.MachineOrPart partormach)
        {
            InitializeComponent();
            // If the object is neither a Machine nor a MachinePart, the label keeps whatever
            // content the XAML gives it.
            if (partormach is Project.Machine)
            {
                lblPointName.Content = Resource.Machine + ": " + partormach.GetPathWithoutRoot();
            }
            else
            if (partormach is Project.MachinePart)
            {
                lblPointName.Content = Resource.MachinePart + ": " + partormach.GetPathWithoutRoot();
            }
            this.partormach = partormach;
            UpdateGraphs();
        }

        public void ClearGraphs()
        {
            stackPoint.Children.Clear();
        }

        public void Destroy()
        {
            ClearGraphs();
        }

        public void UpdateGraphs()
        {
            List<Project.PointDefect> worstDefects = partormach.GetWorstDefects();

            ClearGraphs();
            ActualDefects.Clear();
            // ActualDefects now refers to the list that GetWorstDefects returned, not a copy of
            // it.
            ActualDefects = worstDefects;
            
            foreach (Project.PointDefect defect in worstDefects)
            {
                HDWMGraph graph = defect.GetHDWMGraph(partormach);
                // A defect with no graph is skipped, so the stack can hold fewer graphs than there
                // are defects.
                if (graph != null)
                {
                    stackPoint.Children.Add(graph);
                }
            }
        }
    }
}
