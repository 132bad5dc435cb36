/*
 * The small status light in a tree item's header, painted in the colour of the item's semaphore.
 * The items call Redraw from Update, once a second.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Omega.Project;

namespace Omega
{
    public class TreeSemaphore : Border
    {
        private readonly MachineItem item;

        public TreeSemaphore(MachineItem item)
        {
            this.item = item;
            Width = Height = 12;
            CornerRadius = new CornerRadius(6);
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Margin = new Thickness(2);
            VerticalAlignment = VerticalAlignment.Center;
        }

        public void Redraw()
        {
            Background = new SolidColorBrush(ClrConvert.GetColor(item.GetSemaphore()));
        }
    }
}
