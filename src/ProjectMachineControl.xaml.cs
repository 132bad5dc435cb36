/*
 * Shows a machine's path and one machine graph for each of its worst defects whose type is Iso or
 * Bearing. UpdateGraphs rebuilds the graphs only when that filtered list differs from
 * ActualDefects, so repeated calls with unchanged defects keep the existing graphs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectMachineControl.xaml
    /// </summary>
    public partial class ProjectMachineControl : UserControl
    {
        List<Project.PointDefect> ActualDefects = new List<Project.PointDefect>();
        private Project.Machine mach;

        public ProjectMachineControl(Project.Machine mach)
        {
            this.mach = mach;
            InitializeComponent();
            lblMachine.Content = Resource.Machine + ": " + mach.GetPathWithoutRoot();
            UpdateGraphs();
        }

        /// <summary>
        /// Keeps the order given by mach.GetWorstDefects and drops every defect type other than Iso
        /// and Bearing.
        /// </summary>
        private List<Project.PointDefect> GetWorstIsoBearingDefect()
        {
            List<Project.PointDefect> worstDefects = new List<Project.PointDefect>();
            foreach (Project.PointDefect pDefect in mach.GetWorstDefects())
            {
                if (pDefect.GetDefectTypeId() == Project.PointDefect.eDefectTypeId.Iso
                    || pDefect.GetDefectTypeId() == Project.PointDefect.eDefectTypeId.Bearing
                ) worstDefects.Add(pDefect);
            }
            return worstDefects;
        }

        private void ClearGraphs()
        {
            stackHDWM.Children.Clear();
        }

        public void UpdateGraphs()
        {
            List<Project.PointDefect> worstDefects = GetWorstIsoBearingDefect();
            // SequenceEqual compares elements in order with their default equality, so the same
            // defects in a new order trigger a rebuild. On the first call ActualDefects is empty:
            // a non-empty result rebuilds, and an empty one leaves the stack as it is.
            if (!ActualDefects.SequenceEqual(worstDefects))
            {
                ClearGraphs();
                ActualDefects.Clear();
                ActualDefects = worstDefects;

                foreach (Project.PointDefect defect in worstDefects)
                {
                    // GetMachineGraph is used here, where the other controls call GetHDWMGraph.
                    HDWMGraph graph = defect.GetMachineGraph(mach);
                    if (graph != null)
                        stackHDWM.Children.Add(graph);
                }
            }
        }

        public void Destroy()
        {
            ClearGraphs();
        }
    }
}
