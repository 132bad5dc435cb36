/*
 * Shows the project name and a ProjectMachineControl for each machine in project.Machines.
 * UpdateGraphs rebuilds all the children, and Destroy calls each child's Destroy before emptying
 * the stack.
 */
using System.Windows.Controls;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectControl.xaml
    /// </summary>
    public partial class ProjectControl : UserControl
    {
        Project project;

        public ProjectControl(Project project)
        {
            this.project = project;
            InitializeComponent();
            lblProjectName.Content = Resource.Project + ": " + project.Name;
            UpdateGraphs();
        }

        public void UpdateGraphs()
        {
            // Clearing first keeps repeated calls from adding the machine controls twice.
            Destroy();
            foreach (Project.Machine mach in project.Machines)
            {
                stackMachines.Children.Add(new ProjectMachineControl(mach));
            }
        }
        public void Destroy()
        {
            foreach(object child in stackMachines.Children)
            {
                ProjectMachineControl ctrl = child as ProjectMachineControl;
                if (ctrl != null)
                    ctrl.Destroy();
            }
            stackMachines.Children.Clear();
        }
    }
}
