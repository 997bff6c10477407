using System;
using System.Windows;
using Microsoft.SharePoint.Client;

namespace UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Opens the site named by the first argument, a folder such as stubs/site, and shows the map.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ClientContext.Current = new ClientContext(e.Args[0]);
            new Window { Title = "Printers", Content = new MainPage(), SizeToContent = SizeToContent.WidthAndHeight }.Show();
        }
    }
}
