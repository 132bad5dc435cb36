/*
 * Shows one measurement point: a header with its path, then either a label saying the device or
 * channel is not set, or its graphs. The graphs are one HDWMGraph per available defect, plus a
 * ValueGraph when GetValueDefects is not null. The children are built only in the constructor.
 * UpdateGraphs only redraws the graphs already present, so a change in which defects exist needs a
 * new control.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Omega
{
    public partial class PointControl : UserControl
    {
        public PointControl(Project.MachinePoint point)
        {
            InitializeComponent();
            lblPointName.Content = Resource.MeasurementPoint + ": " + point.GetPathWithoutRoot();
            // A channel of 255 and a missing device are treated alike, and no graphs are built for
            // either.
            if ((point.deviceChannel == 255) 
            || (point.GetDevice() == null))
            {
                //device or channel are not set
                stackPoint.Children.Add(new Label() { Content = Resource.DeviceOrChannelIsNotSet });
            }
            else
            {
                List<Project.PointDefect> availableDefects = point.GetOnlyAvailableDefects();
                foreach (Project.PointDefect pDefect in availableDefects)
                {
                    HDWMGraph graph = pDefect.GetHDWMGraph(point);
                    // Defects with no graph are left out.
                    if (graph != null)
                        stackPoint.Children.Add(graph);
                }
                if (point.GetValueDefects() != null)
                {
                    ValueGraph vGraph = new ValueGraph(point, Resource.Values);
                    stackPoint.Children.Add(vGraph);
                }
            }
        }
        
        public void UpdateGraphs()
        {
            // Children that are neither graph type, such as the not-set label, fail both casts and
            // are skipped.
            foreach (object o in stackPoint.Children)
            {
                HDWMGraph graph = o as HDWMGraph;
                if (graph != null)
                    graph.DrawValues();
                ValueGraph valGraph = o as ValueGraph;
                if (valGraph != null)
                    valGraph.DrawValues();
            }
        }

        public void ClearGraphs()
        {
            stackPoint.Children.Clear();
        }

        public void Destroy()
        {
            ClearGraphs();
        }
    }
}
