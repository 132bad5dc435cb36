/*
 * Draws a five-bar chart for one monitored point and shows the point's current state beside it.
 * The constructor builds the canvas once through InitGraph, which places four separators, a
 * warning line, a danger line and five Bar objects. It then calls the public DrawValues, which can
 * be called again to refresh. DrawValues rebuilds the optional text panel of raw OPC values,
 * paints the current status, timestamp and fast-change indicator, and redraws the bars. Each Bar
 * stacks green, yellow and red rectangles up from the canvas bottom, scaled by a common maximum
 * from GetGraphMax, and the warning and danger values set where each color starts. All drawing
 * reads the PointDefect passed to the constructor and takes its colors from App.settings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Opc.Ua;
using static Omega.Project;

namespace Omega
{
    /// <summary>
    /// Interaction logic for HDWMGraph.xaml
    /// </summary>
    public partial class HDWMGraph : UserControl
    {
        /// <summary>
        /// One bar of the chart: three rectangles that share the same left edge and width and are
        /// stacked by height, plus a vertical line that DrawLTAVG uses to mark a min-to-max range.
        /// Heights grow upward from the canvas bottom row at cnvs.Height - 1.
        /// </summary>
        class Bar
        {
            /// <summary>
            /// The fills are rebuilt from settings on each draw, because the draw methods swap them
            /// for transparent or gray brushes.
            /// </summary>
            public Rectangle rect_green = new Rectangle() { Fill = new SolidColorBrush(App.settings.HDWMGreen) };
            public Rectangle rect_yellow = new Rectangle() { Fill = new SolidColorBrush(App.settings.HDWMYellow) };
            public Rectangle rect_red = new Rectangle() { Fill = new SolidColorBrush(App.settings.HDWMRed) };
            /// <summary>
            /// Its X position is fixed once in AddToCanvas; later only its Y ends and its stroke
            /// change.
            /// </summary>
            public Line minmaxline = new Line() { Stroke = new SolidColorBrush(Colors.Black), StrokeThickness = 3 };
            /// <summary>
            /// The order in which children are added sets the drawing order: red under yellow under
            /// green, with the line above all three. SetLT must run before GetXMiddle, because the
            /// middle is read from green's canvas left.
            /// </summary>
            public void AddToCanvas(Canvas cnvs, double left, double top, double width, double height)
            {
                cnvs.Children.Add(rect_red);
                cnvs.Children.Add(rect_yellow);
                cnvs.Children.Add(rect_green);
                cnvs.Children.Add(minmaxline);

                SetLT(left, top);
                SetWH(width, height);
                // The line starts collapsed to a point on the bottom row until DrawLTAVG gives it
                // a range.
                minmaxline.Y1 = minmaxline.Y2 = cnvs.Height-1;
                minmaxline.X1 = minmaxline.X2 = GetXMiddle();

            }

            public void SetWH(double Width, double Height)
            {
                rect_green.Width = rect_yellow.Width = rect_red.Width = Width;
                rect_green.Height = rect_yellow.Height = rect_red.Height = Height;
            }
            /// <summary>
            /// Top is set here, but each draw call resets it so that the bar sits on the bottom
            /// row.
            /// </summary>
            public void SetLT(double Left, double Top)
            {
                Canvas.SetLeft(rect_green, Left);
                Canvas.SetTop(rect_green, Top);

                Canvas.SetLeft(rect_yellow, Left);
                Canvas.SetTop(rect_yellow, Top);

                Canvas.SetLeft(rect_red, Left);
                Canvas.SetTop(rect_red, Top);
            }
           
            /// <summary>
            /// The center of the bar, from green's left edge and width; for example, left 102 and
            /// width 96 give 150.
            /// </summary>
            public double GetXMiddle()
            {
                return Canvas.GetLeft(rect_green) + rect_green.Width / 2;
            }

            /// <summary>
            /// Draws the live bar from the current value. Unlike DrawLTAVG, it reads the point's
            /// own semaphore and turns the bar transparent when the value is zero. It never moves
            /// or recolors minmaxline, so that line keeps whatever AddToCanvas or HideLTAVGBar last
            /// set.
            /// </summary>
            public void DrawLive(Canvas cnvs, double Max, OpcDefect defect, OpcDefect.Live live)
            {
                rect_green.Height = rect_red.Height = rect_yellow.Height = 0;
                float act = live.Act.Value;
                // float.IsNormal is false for NaN, infinity, zero and subnormal values. So this
                // keeps zero and normal numbers, negatives included, and maps every other value to
                // 0.
                if (!(float.IsNormal(act) || act == 0))
                {
                    act = 0;
                }
                // Only the Good status code counts here. Any other status paints every band gray,
                // whatever the semaphore value is.
                if (defect.semaphore.ValueInfo == StatusCodes.Good)
                {
                    // A zero reading, including one just mapped from NaN or infinity, hides the
                    // bands, but the 1 px green height below is still set.
                    if (act == 0)//invalidate
                    {
                        rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Transparent);
                    }
                    else
                    {
                        // Semaphore values 1 to 3 restore the configured colors for all three
                        // bands; the band heights, not the fills, show which zone the value is in.
                        switch (defect.semaphore.Value)
                        {
                            case 1://green
                                rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                                rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                                rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                                break;
                            case 2://yellow
                                rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                                rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                                rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                                break;
                            case 3://red
                                rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                                rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                                rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                                break;
                            // Any other value makes the bar invisible while its heights are still
                            // computed below.
                            default://disable or any other
                                rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Transparent);
                                break;
                        }
                        
                    }
                }
                else
                {
                    rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Gray);
                }
                double greenHeight = Max > 0 ? (cnvs.Height - 1) * act / Max : 0;//zöld magasság, ha nem futunk tulcsordulást
                double warningHeight = Max > 0 ? Math.Max(0, (cnvs.Height - 1) * defect.warning.Value / Max) : 0;//zöld csak eddig nyúlhat
                // The three heights are stacked bottom-up, so green is capped at the warning
                // height and yellow at the danger height. For example, with a 99 px usable height,
                // Max 10, warning 4, danger 7 and act 8: green 79.2 is above warning 39.6, so
                // green gets 39.6, yellow gets 69.3 and red gets 79.2. A limit below zero counts as
                // height 0.
                double dangerHeight = Max > 0 ? Math.Max(0, (cnvs.Height - 1) * defect.danger.Value / Max) : 0;//zöld után sárga csak eddig terjedhet // utána = piros
                // Green is drawn last and so on top, and it never drops below 1 px. This keeps a
                // visible baseline even when act is zero or negative.
                rect_green.Height = greenHeight > warningHeight ? warningHeight : greenHeight < 1 ? 1 : greenHeight;
                // Yellow spans from the bottom up to the lesser of act and danger, but only once
                // act passes warning; below that it is 0 and green shows alone.
                rect_yellow.Height = greenHeight > dangerHeight ? dangerHeight : greenHeight <= warningHeight ? 0 : greenHeight;
                // Red shows only above danger, and then it reaches the full act height.
                rect_red.Height = greenHeight <= dangerHeight ? 0 : greenHeight;
                // The 1 px floor is applied again because a warning limit of zero or less can make
                // the first expression pick warningHeight and give 0.
                if (rect_green.Height == 0)
                {
                    rect_green.Height = 1;
                }
                // Each band's top is moved so that its bottom edge sits on row cnvs.Height - 1;
                // for example, a 39.6 px green on a 100 px canvas gets top 59.4.
                Canvas.SetTop(rect_red, cnvs.Height - 1 - rect_red.Height);
                Canvas.SetTop(rect_yellow, cnvs.Height - 1 - rect_yellow.Height);
                Canvas.SetTop(rect_green, cnvs.Height - 1 - rect_green.Height);
            }

            /// <summary>
            /// Used when no usable graph maximum exists. It hides the rectangles and the range
            /// line; DrawLTAVG's switch later restores the line stroke, but DrawLive does not.
            /// </summary>
            public void HideLTAVGBar()
            {
                rect_green.Height = rect_red.Height = rect_yellow.Height = 0;
                rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Transparent);
                minmaxline.Stroke = new SolidColorBrush(Colors.Transparent);
            }

            /// <summary>
            /// Draws a long-term average bar from one LTAVG block. Band heights follow the same
            /// rules as DrawLive, with warning and danger taken from the shared defect. The color
            /// choice comes from the block's own SemaphoreStatus, which StatusCode.IsGood accepts
            /// for any good-severity code, and a zero value is not made transparent. The method
            /// then places minmaxline between the block's Min and Max values.
            /// </summary>
            public void DrawLTAVG(Canvas cnvs, double Max, OpcDefect defect, OpcDefect.LTAVG ltavgval)
            {
                rect_green.Height = rect_red.Height = rect_yellow.Height = 0;
                float act = ltavgval.Act.Value;
                // Same check as DrawLive: only zero and normal floats pass.
                if (! (float.IsNormal(act) || act == 0) )
                {
                    act = 0;
                }

                /* !! Line colorban benn van GOOd akkor fekete
               * Semaphore.Invalidate
               * Semaphore.Transparent
               * Semaphore.Disable
               * Semaphore.Red
               * Semaphore.Yellow
               * Semaphore.Green
                 */
                if (StatusCode.IsGood(ltavgval.SemaphoreStatus.ValueInfo))
                {
                    // Values 1 to 3 show the bands and a black range line; any other value hides
                    // both.
                    switch (ltavgval.SemaphoreStatus.Value)
                    {
                        case 1://green
                            minmaxline.Stroke = new SolidColorBrush(Colors.Black);
                            rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                            rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                            rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                            break;
                        case 2://yellow
                            minmaxline.Stroke = new SolidColorBrush(Colors.Black);
                            rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                            rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                            rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                            break;
                        case 3://red
                            minmaxline.Stroke = new SolidColorBrush(Colors.Black);
                            rect_green.Fill = new SolidColorBrush(App.settings.HDWMGreen);
                            rect_yellow.Fill = new SolidColorBrush(App.settings.HDWMYellow);
                            rect_red.Fill = new SolidColorBrush(App.settings.HDWMRed);
                            break;
                        default://disable or invalidate or any else
                            minmaxline.Stroke = new SolidColorBrush(Colors.Transparent);
                            rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Transparent);
                            break;
                    }
                }
                else
                {
                    // As in DrawLive, a status that is not good paints every band gray.
                    rect_green.Fill = rect_yellow.Fill = rect_red.Fill = new SolidColorBrush(Colors.Gray);
                }
                // Same stacking as DrawLive; see the worked example there.
                double greenHeight = Max > 0 ? (cnvs.Height - 1) * act / Max : 0;//zöld magasság, ha nem futunk tulcsordulást
                double warningHeight = Max > 0 ? Math.Max(0, (cnvs.Height - 1) * defect.warning.Value / Max) : 0;//zöld csak eddig nyúlhat
                double dangerHeight = Max > 0 ? Math.Max(0, (cnvs.Height - 1) * defect.danger.Value / Max) : 0;//zöld után sárga csak eddig terjedhet // utána = piros
                rect_green.Height = greenHeight > warningHeight ? warningHeight : greenHeight < 1 ? 1 : greenHeight;
                rect_yellow.Height = greenHeight > dangerHeight ? dangerHeight : greenHeight <= warningHeight ? 0 : greenHeight;
                rect_red.Height = greenHeight <= dangerHeight ? 0 : greenHeight;
                if (rect_green.Height == 0)
                {
                    rect_green.Height = 1;
                }
                Canvas.SetTop(rect_red, cnvs.Height - 1 - rect_red.Height);
                Canvas.SetTop(rect_yellow, cnvs.Height - 1 - rect_yellow.Height);
                Canvas.SetTop(rect_green, cnvs.Height - 1 - rect_green.Height);

                // The range line is drawn only when both Min and Max carry good status codes and
                // hold zero or normal values; otherwise it collapses to the bottom row and is
                // hidden.
                if (StatusCode.IsGood(ltavgval.Min.ValueInfo.Code) && StatusCode.IsGood(ltavgval.Max.ValueInfo.Code))
                {
                    bool okMin = ltavgval.Min.Value == 0 || float.IsNormal(ltavgval.Min.Value);
                    bool okMax = ltavgval.Max.Value == 0 || float.IsNormal(ltavgval.Max.Value);
                    if (okMin && okMax)
                    {
                        // Y1 is the top end, from Max, and Y2 the bottom end, from Min, each
                        // capped at the graph maximum. For example, with a 100 px canvas and Max
                        // 10, a block max of 12 gives Y1 0 and a min of 5 gives Y2 49.5. The
                        // stroke stays as the switch above set it, so under a non-good semaphore
                        // status it keeps its previous brush.
                        minmaxline.Y1 = Max > 0 ? cnvs.Height - 1 - ((cnvs.Height - 1) * (ltavgval.Max.Value > Max ? Max : ltavgval.Max.Value) / Max) : cnvs.Height-1;
                        minmaxline.Y2 = Max > 0 ? cnvs.Height - 1 - ((cnvs.Height - 1) * (ltavgval.Min.Value > Max ? Max : ltavgval.Min.Value) / Max) : cnvs.Height - 1;
                    }
                    else
                    {
                        minmaxline.Y1 = minmaxline.Y2 = cnvs.Height - 1;
                        minmaxline.Stroke = new SolidColorBrush(Colors.Transparent);
                    }
                }
                else
                {
                    minmaxline.Y1 = minmaxline.Y2 = cnvs.Height - 1;
                    minmaxline.Stroke = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Bars from left to right: M, W, D, H and then the live value L; the first four take the
        /// LTAVG blocks with the same letters.
        /// </summary>
        Bar bM = new Bar();
        Bar bW = new Bar();
        Bar bD = new Bar();
        Bar bH = new Bar();
        Bar bL = new Bar();

        /// <summary>
        /// Horizontal lines across the whole canvas at the warning and danger levels, on the same
        /// scale as the bars.
        /// </summary>
        Line lWarning;
        Line lDanger;

        /// <summary>
        /// The source of every value drawn; each DrawValues call reads it again.
        /// </summary>
        PointDefect defectValues;
        /// <summary>
        /// Text panel of raw OPC values; it is null while App.settings.ShowOpcLines is off.
        /// </summary>
        StackPanel dataPanel;

        /// <summary>
        /// The order of steps matters. Both lines must exist before InitGraph adds them, and
        /// defectValues must be set before TestShowOpcLines may fill the data panel. Named XAML
        /// elements such as cnvs and graphPanel exist only after InitializeComponent. strIcon names
        /// a file under the application's img resource folder.
        /// </summary>
        public HDWMGraph(PointDefect defectValues, string strTitle, string strIcon)
        {
            lWarning = new Line();
            lWarning.Stroke = new SolidColorBrush(App.settings.HDWMYellow);
            lWarning.StrokeThickness = 2;

            lDanger = new Line();
            lDanger.Stroke = new SolidColorBrush(App.settings.HDWMRed);
            lDanger.StrokeThickness = 2;

            this.defectValues = defectValues;
            InitializeComponent();
            lblTitle.Content = strTitle;
            TestShowOpcLines();
            
            BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/img/" + strIcon, UriKind.RelativeOrAbsolute));
            imagePanel.Source = bmp;
            fsPanel.Source = new BitmapImage(new Uri("pack://application:,,,/img/fastchange_alfa.png", UriKind.RelativeOrAbsolute));
            InitGraph();
            DrawValues();
        }

        /// <summary>
        /// Brings dataPanel in line with the ShowOpcLines setting: it removes the panel when the
        /// setting is off, creates and fills it when on, and otherwise does nothing. DrawDataPanel
        /// calls back into this method, but by then dataPanel is set, so the recursion stops after
        /// one level.
        /// </summary>
        private void TestShowOpcLines()
        {
            if (dataPanel != null && !App.settings.ShowOpcLines)
            {
                graphPanel.Children.Remove(dataPanel);
                dataPanel = null;
                return;
            }
            if (dataPanel == null && App.settings.ShowOpcLines)
            {
                dataPanel = new StackPanel();
                graphPanel.Children.Add(dataPanel);
                DrawDataPanel();
            }
        }

        /// <summary>
        /// Adds one row made of the name, value, status code text and UTC timestamp; it does
        /// nothing while the panel is hidden.
        /// </summary>
        private void AddFloatValue(string text, OpcFloatValue val)
        {
            if (dataPanel == null)
            {
                return;
            }
            dataPanel.Children.Add(new TextBox { Text = string.Format("{0}: {1} {2} {3}", text, val.Value, val.ValueInfo.ToString(), val.TimeUTC) } );
        }
        private void AddUIntValue(string text, OpcUIntValue val)
        {
            if (dataPanel == null)
            {
                return;
            }
            dataPanel.Children.Add(new TextBox { Text = string.Format("{0}: {1} {2} {3}", text, val.Value, val.ValueInfo.ToString(), val.TimeUTC) });
        }


        /// <summary>
        /// An LTAVG block gets four rows: its act value under the bare name, then min, max and
        /// semaphore status. The live block in AddLive has no semaphore row.
        /// </summary>
        private void AddLTAVG(string Name, OpcDefect.LTAVG defect)
        {
            AddFloatValue(Name, defect.Act);
            AddFloatValue(Name + "-min", defect.Min);
            AddFloatValue(Name + "-max", defect.Max);
            AddUIntValue(Name + "-semaphoreStatus", defect.SemaphoreStatus);
        }
        private void AddLive(string Name, OpcDefect.Live defect)
        {
            AddFloatValue(Name, defect.Act);
            AddFloatValue(Name + "-min", defect.Min);
            AddFloatValue(Name + "-max", defect.Max);
        }

        /// <summary>
        /// Rebuilds every row from scratch on each call, after rechecking the setting, so the panel
        /// follows both value changes and the setting being switched on or off.
        /// </summary>
        private void DrawDataPanel()
        {
            TestShowOpcLines();
            if (dataPanel == null)
            {
                return;
            }
            dataPanel.Children.Clear();

            AddUIntValue("PointId", defectValues.opcdefect.pointId);
            AddFloatValue("Reference", defectValues.opcdefect.reference);
            AddFloatValue("Warning", defectValues.opcdefect.warning);
            AddFloatValue("Danger", defectValues.opcdefect.danger);
            AddFloatValue("SpeedHz", defectValues.opcdefect.speedHz);
            AddUIntValue("Status", defectValues.opcdefect.status);
            AddUIntValue("Semaphore", defectValues.opcdefect.semaphore);
            AddFloatValue("FastChange", defectValues.opcdefect.FastChange);
            AddFloatValue("FastChange-warn", defectValues.opcdefect.FastChange_warn);
            AddFloatValue("FastChange-danger", defectValues.opcdefect.FastChange_danger);
            AddUIntValue("FastChange-semaphore", defectValues.opcdefect.FastChange_semaphore);

            AddLive("Live", defectValues.opcdefect.xLive);
            AddLTAVG("H", defectValues.opcdefect.xH);
            AddLTAVG("D", defectValues.opcdefect.xD);
            AddLTAVG("W", defectValues.opcdefect.xW);
            AddLTAVG("M", defectValues.opcdefect.xM);
        }

        /// <summary>
        /// Builds the static layout once. Every position comes from cnvs.Width and cnvs.Height, so
        /// those need explicit values. Four separators split the width into fifths, and each bar
        /// fills one fifth with a 2 px gap beside each separator. On a 500 px canvas the separators
        /// sit at 100, 200, 300 and 400, bM spans 0 to 98, bW 102 to 198 and bL 402 to 500.
        /// </summary>
        private void InitGraph()
        {
            Line l1 = new Line()
            {
                X1 = cnvs.Width * 1 / 5,
                X2 = cnvs.Width * 1 / 5,
                Y1 = 0,
                Y2 = cnvs.Height - 1,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(App.settings.HDWMBarSep),
            };
            Line l2 = new Line()
            {
                X1 = cnvs.Width * 2 / 5,
                X2 = cnvs.Width * 2 / 5,
                Y1 = 0,
                Y2 = cnvs.Height - 1,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(App.settings.HDWMBarSep),
            };
            Line l3 = new Line()
            {
                X1 = cnvs.Width * 3 / 5,
                X2 = cnvs.Width * 3 / 5,
                Y1 = 0,
                Y2 = cnvs.Height - 1,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(App.settings.HDWMBarSep),
            };
            Line l4 = new Line()
            {
                X1 = cnvs.Width * 4 / 5,
                X2 = cnvs.Width * 4 / 5,
                Y1 = 0,
                Y2 = cnvs.Height - 1,
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(App.settings.HDWMBarSep),
            };
            cnvs.Children.Add(l1);
            cnvs.Children.Add(l2);
            cnvs.Children.Add(l3);
            cnvs.Children.Add(l4);
            
            // Both threshold lines start on the bottom row; DrawHDWMGraph moves them.
            lWarning.X1 = 1;
            lWarning.X2 = cnvs.Width - 1;
            lWarning.Y1 = lWarning.Y2 = cnvs.Height - 1;
            lDanger.X1 = 1;
            lDanger.X2 = cnvs.Width - 1;
            lDanger.Y1 = lDanger.Y2 = cnvs.Height - 1;

            // These are added before the bars, so the bars are drawn over the separators and the
            // threshold lines.
            cnvs.Children.Add(lWarning);
            cnvs.Children.Add(lDanger);

            // Bars start with zero height; only their left edge and width matter here.
            bM.AddToCanvas(cnvs, 0, 0, l1.X1 - 2, 0);
            bW.AddToCanvas(cnvs, l1.X1 + 2, 0, l2.X1 - l1.X1 - 4, 0);
            bD.AddToCanvas(cnvs, l2.X1 + 2, 0, l3.X1 - l2.X1 - 4, 0);
            bH.AddToCanvas(cnvs, l3.X1 + 2, 0, l4.X1 - l3.X1 - 4, 0);
            bL.AddToCanvas(cnvs, l4.X1 + 2, 0, cnvs.Width - l4.X1 - 2, 0);

            cnvs.Background = new SolidColorBrush(App.settings.HDWMBackground);
        }

        /// <summary>
        /// Redraws the bars and threshold lines against the maximum from GetGraphMax. If that call
        /// fails or gives zero, a negative, NaN, infinite or subnormal value, everything is hidden
        /// instead, since no scale can be built.
        /// </summary>
        private void DrawHDWMGraph()
        {
            double graphMax = 0;
            if (defectValues.opcdefect.GetGraphMax(ref graphMax) && double.IsNormal(graphMax) && graphMax > 0)
            {
                bM.DrawLTAVG(cnvs, graphMax, defectValues.opcdefect, defectValues.opcdefect.xM);
                bW.DrawLTAVG(cnvs, graphMax, defectValues.opcdefect, defectValues.opcdefect.xW);
                bD.DrawLTAVG(cnvs, graphMax, defectValues.opcdefect, defectValues.opcdefect.xD);
                bH.DrawLTAVG(cnvs, graphMax, defectValues.opcdefect, defectValues.opcdefect.xH);
                bL.DrawLive(cnvs, graphMax, defectValues.opcdefect, defectValues.opcdefect.xLive);

                // The strokes are restored here because the failure branch turns them transparent.
                lWarning.Stroke = new SolidColorBrush(App.settings.HDWMYellow);
                lDanger.Stroke = new SolidColorBrush(App.settings.HDWMRed);
                if (graphMax <= 0)
                {
                    lWarning.Y1 = lWarning.Y2 = cnvs.Height - 1;
                    lDanger.Y1 = lDanger.Y2 = cnvs.Height - 1;
                }
                else
                {
                    // A value maps to the bottom row minus its share of the usable height, then
                    // one more pixel up. For example, on a 100 px canvas with maximum 10 and
                    // warning 4, Y is 99 - 39.6 - 1 = 58.4.
                    lWarning.Y1 = lWarning.Y2 = cnvs.Height - 1 - ((cnvs.Height - 1) * defectValues.opcdefect.warning.Value / graphMax) - 1;
                    lDanger.Y1 = lDanger.Y2 = cnvs.Height - 1 - ((cnvs.Height - 1) * defectValues.opcdefect.danger.Value / graphMax) - 1;
                }
                
            }
            else
            {
                lWarning.Stroke = lDanger.Stroke = new SolidColorBrush(Colors.Transparent);
                bM.HideLTAVGBar();
                bW.HideLTAVGBar();
                bD.HideLTAVGBar();
                bH.HideLTAVGBar();
                bL.HideLTAVGBar();
            }
        }

        /// <summary>
        /// Actual status time, act, fastchange
        /// </summary>
        private void DrawActual()
        {
            // The reason text and the background color both come from one GetValSemaphoreAndInfo
            // call, which fills reason through the ref argument.
            string reason = "";
            Semaphore res = defectValues.GetValSemaphoreAndInfo(ref reason);
            actualState.Text = reason;

            imgBgnd.Background = new SolidColorBrush(ClrConvert.GetColor(res));
            // A live timestamp before the year 2000, such as DateTime's default, is treated as
            // missing and leaves both fields empty.
            if(defectValues.opcdefect.xLive.Act.TimeUTC.Year < 2000)
            {
                actTimeDate.Text = "";
                actTimeTime.Text = "";
            }
            else
            {
                // Shown in local time, with the date in the short pattern "d" and the time in the
                // long pattern "T" of the current culture.
                actTimeDate.Text = defectValues.opcdefect.xLive.Act.TimeUTC.ToLocalTime().ToString("d");
                actTimeTime.Text = defectValues.opcdefect.xLive.Act.TimeUTC.ToLocalTime().ToString("T");
            }
            // The fast-change indicator needs an exactly Good status code. Any other status, or a
            // semaphore that maps to Transparent, hides its icon and clears its background.
            if (defectValues.opcdefect.FastChange_semaphore.ValueInfo == StatusCodes.Good)
            {
                Semaphore fsSem = ClrConvert.SemValue2Enum(defectValues.opcdefect.FastChange_semaphore);
                if (fsSem == Semaphore.Transparent)
                {
                    fsBgnd.Background = new SolidColorBrush(Colors.Transparent);
                    fsPanel.Visibility = Visibility.Hidden;
                }
                else
                {
                    fsPanel.Visibility = Visibility.Visible;
                    fsBgnd.Background = new SolidColorBrush(ClrConvert.GetColor(fsSem));
                }
            }
            else
            {
                fsBgnd.Background = new SolidColorBrush(Colors.Transparent);
                fsPanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Refreshes the whole control from defectValues. The data panel goes first, and that step
        /// also applies any change to the ShowOpcLines setting.
        /// </summary>
        public void DrawValues()
        {
            DrawDataPanel();
            DrawActual();

            // The bar chart is redrawn only while hdwmGraphArea is among mainStackPanel's
            // children; otherwise its bars keep their last state.
            if (mainStackPanel.Children.Contains(hdwmGraphArea))
            {
                DrawHDWMGraph();
            }

        }
    }
}
