/*
 * Sets the background of the tab's dockPane. The constructor applies a tiled image bundled with
 * the application, and ChangeBackgroundImage swaps in a caller-supplied image scaled to fill.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Omega
{
    /// <summary>
    /// Interaction logic for ProjectTab.xaml
    /// </summary>
    public partial class ProjectTab : UserControl
    {
        public void SetDefaultBackground()
        {
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = new BitmapImage(new System.Uri("pack://application:,,,/img/OmegaBG.png", System.UriKind.Absolute));
            // With absolute units, each tile is 300 by 200 device-independent pixels whatever the
            // pane's size.
            imageBrush.Viewport = new System.Windows.Rect(0, 0, 300, 200);
            imageBrush.TileMode = TileMode.Tile;
            imageBrush.ViewportUnits = BrushMappingMode.Absolute;
            dockPane.Background = imageBrush;
        }

        public void ChangeBackgroundImage(BitmapImage img)
        {
            ImageBrush imageBrush = new ImageBrush();
            imageBrush.ImageSource = img;
            

            // UniformToFill keeps the aspect ratio and crops any overflow instead of tiling.
            imageBrush.Stretch = Stretch.UniformToFill;
            dockPane.Background = imageBrush;
        }
        public ProjectTab()
        {
            // Must run first so that dockPane exists before its background is set.
            InitializeComponent();
            dockPane.Background = new SolidColorBrush(App.settings.Tab_Color);
            SetDefaultBackground();
        }
    }
}
