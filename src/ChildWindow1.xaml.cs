/*
 * Builds the body of a printer popup: one image button whose link is the first string in the
 * string array tagged on the hovered map circle. The constructor reads that tag first, and the
 * button is built only on Loaded, so the data is always set before it is used.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Microsoft.SharePoint.Client;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace UI
{
    public partial class ChildWindow1 : UserControl
    {
        string[] data;
        HyperlinkButton install;
        /// <summary>
        /// a must be an Ellipse, or the cast throws; if its Tag is not a string array, data is
        /// null.
        /// </summary>
        public ChildWindow1(object a, bool auth)
        {
            Ellipse f = (Ellipse)a;
            data = f.Tag as string[];
            this.Loaded += new RoutedEventHandler(Child_Loaded);
            InitializeComponent();

        }

        private void Child_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayListData();
        }
        private void DisplayListData()
        {
            install = new HyperlinkButton();
            install.Width = 82;
            install.Height = 29;
            BitmapImage iconSource = new BitmapImage();
            iconSource.BeginInit();
            iconSource.UriSource = new Uri("installButton.png", UriKind.Relative);
            iconSource.EndInit();
                Image i = new Image();
                i.Source = iconSource;
                install.Content = i;
                
                // data[0] is the script URL that MainPage puts first in each circle's tag. It must
                // be an absolute URI, or the Uri constructor throws.
                install.NavigateUri = new Uri(data[0]);
                LayoutRoot.Children.Add(install);
                // The button is pinned to the top of the LayoutRoot canvas.
                Canvas.SetTop(install,0);
        }
    }

}
