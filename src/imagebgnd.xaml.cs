/*
 * Previews and edits a machine's background image, and commits the choice to the project only when
 * Get runs. Set shows the stored image. Picking a file fills both the preview and the pending
 * bitmap, while removal clears only the preview. Get checks the preview first, so a removal wins
 * over an earlier pick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Microsoft.Win32;
using static Omega.Project;
using System.IO;
using System.Reflection;

namespace Omega
{
    public partial class ImageBgnd : UserControl
    {
        /// <summary>
        /// Last file loaded by the picker. Removal does not clear it, so Get must test the preview
        /// before using it.
        /// </summary>
        private BitmapImage bmp = null;

        public ImageBgnd()
        {
            InitializeComponent();
        }

        public void Set(MachineItem projectItem)
        {
            var i = projectItem.GetImage();
            if (i != null)
            {
                img.Source = i.Value.Value;
            }
        }

        public void Get(MachineItem projectItem)
        {
            if (img.Source == null)
            {
                projectItem.imageId = -1;
                projectItem.mProject.RemoveUnusedImages();
                return;
            }
            // A preview that still shows the stored image leaves imageId unchanged.
            if (bmp != null)
            {
                projectItem.imageId = projectItem.mProject.InsertImage(bmp);
            }
        }

        private void btnSelectImage_Click(object sender, RoutedEventArgs e)
        {
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp|All Files|*.*";
                dialog.Title = Resource.SelectImage;
                dialog.DefaultDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\images";
                if (!dialog.ShowDialog().GetValueOrDefault())
                    return;
                // A file that fails to load leaves both the preview and the pending bitmap as they
                // were.
                try{
                    bmp = new BitmapImage(new Uri(dialog.FileName, UriKind.RelativeOrAbsolute));
                    img.Source = bmp;
                }catch(Exception){}
             }
        }

        private void btnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            img.Source = null;
        }
    }
}
