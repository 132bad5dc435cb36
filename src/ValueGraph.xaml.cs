/*
 * Shows a point's current readings in three rows: ISO velocity with its frequency band, bearing
 * acceleration, and speed. A row shows "..." when its OPC UA status is not Good. The ISO and
 * bearing rows are colored by the semaphore from GetValSemaphoreAndInfo, through
 * ClrConvert.GetColor. DrawValues redraws all three rows and is called by the constructor and by
 * PointControl.UpdateGraphs.
 */
using Opc.Ua;
using System.Windows.Controls;
using System.Windows.Media;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ValueGraph.xaml
    /// </summary>
    public partial class ValueGraph : UserControl
    {
        private Project.MachinePoint point;
        public ValueGraph(Project.MachinePoint point, string Title)
        {
            this.point = point;
            InitializeComponent();
            lblTitle.Content = Title;
            DrawValues();
        }

        private void DrawMachine()
        {
            string curText = "";
            // Only the returned semaphore is used for the color, because curText is reassigned
            // below.
            var sem = point.GetISODefect().GetValSemaphoreAndInfo(ref curText);

            // The band is shown only when both limits are Good, otherwise the text is cleared. For
            // min 10 and max 1000 it reads "10-1000 Hz RMS".
            if ((point.velband_min.ValueInfo == StatusCodes.Good) && (point.velband_max.ValueInfo == StatusCodes.Good))
                velText.Text = string.Format("{0}-{1} Hz RMS", point.velband_min.Value, point.velband_max.Value);
            else
                velText.Text = "";
            // Truncate of value times 100, divided by 100, keeps two decimals rounded toward zero:
            // 3.14159 gives 314, then 3.14, and -1.239 gives -1.23. ToString uses the current
            // culture's decimal separator.
            if (point.velValue.ValueInfo == StatusCodes.Good)
                curText = ((System.Math.Truncate(point.velValue.Value * 100)) / 100).ToString() + " mm/s";
            else
                curText = "...";
            isoRow.Text = curText;
            isoBgnd.Background = new SolidColorBrush(ClrConvert.GetColor(sem));
        }

        private void DrawBearing()
        {
            string curText = "";
            var sem = point.GetBearingDefect().GetValSemaphoreAndInfo(ref curText);
            // Uses the same two-decimal truncation as the velocity row, with a "g" suffix.
            if (point.accValue.ValueInfo == StatusCodes.Good)
                curText = ((System.Math.Truncate(point.accValue.Value * 100)) / 100).ToString() + " g";
            else
                curText = "...";
            bearRow.Text = curText;
            bearBgnd.Background = new SolidColorBrush(ClrConvert.GetColor(sem));
        }

        private void DrawSpeed()
        {
            // Multiplying by 60 turns a per-second value into per-minute: 24.9 gives 1494 RPM
            // after truncation.
            if (point.speedValue.ValueInfo == StatusCodes.Good)
                speedRow.Text = System.Math.Truncate(point.speedValue.Value * 60).ToString() + " RPM";
            else
                speedRow.Text = "...";
        }

        public void DrawValues()
        {
            DrawMachine();
            DrawBearing();
            DrawSpeed();
        }
    }
}
