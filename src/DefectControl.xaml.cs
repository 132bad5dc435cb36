/*
 * Hosts one HDWM graph, built from a point defect, in a stack panel and forwards redraw requests
 * to it.
 */
using System.Windows;
using System.Windows.Controls;
using static Omega.Project;

namespace Omega {
    /// <summary>
    /// Interaction logic for DefectControl.xaml
    /// </summary>
    public partial class DefectControl : UserControl {

        HDWMGraph _Hdwm;
        public DefectControl(PointDefect defect) {
            InitializeComponent();
            // The field keeps the graph reachable for DrawValues even after ClearGraphs removes it
            // from the panel.
            _Hdwm = defect.GetHDWMGraph(defect);
            stackDefect.Children.Add(_Hdwm);
        }

        public void ClearGraphs() {   // toglie tutti i grafici e le direzioni
            stackDefect.Children.Clear();

        }

        public void Destroy() {
            ClearGraphs();
        }

        internal void DrawValues() {
            _Hdwm.DrawValues();
        }
    }
}
