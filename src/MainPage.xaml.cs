/*
 * Drives a campus map page over SharePoint lists. On load it queues the floor-plan items, the
 * current user and one site group's users into one async request, then fills the tree and shows
 * options only to group members. Picking a tree item loads that floor's picture and queries the
 * printer list for its building and floor, and each printer becomes a circle tagged with its
 * script URL and title. Hovering a circle opens a ChildWindow1 popup through UIHelper timers.
 * Allowed users can drag a new circle onto the map and describe it in an AddPrinter popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SharePoint.Client;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Browser;
using System.Windows.Shapes;
using System.Security.Cryptography;

namespace UI
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Set from ClientContext.Current in MainPage_Loaded, so createMap and the later handlers
        /// rely on Loaded having run first.
        /// </summary>
        private ClientContext context;
        private List floorPlansList;
        private List listOfPrinters;
        private ListItemCollection allCampus;
        private ListItemCollection allPrinters;
        private GroupCollection allGroups;
        private Group printerAdminsGroup;
        private UserCollection printerAdmins;
        private User currentUser;
        private Popup printerPopup;
        private Popup addPrinterPopup;
        private Ellipse draggingCirc;
        private Ellipse placedCirc;

        /// <summary>
        /// Keys returned by UIHelper.SetTimeout for the pending open and close timers. Each new
        /// SetTimeout call replaces the stored key.
        /// </summary>
        private int timerKey;
        private int closeKey;
        /// <summary>
        /// Holds the building and the floor of the current map. It is set in createMap and passed
        /// to AddPrinter.
        /// </summary>
        private string[] buildingAndFloor;

        /// <summary>
        /// isAllowed is set when the current user is in the group; enabled arms the next map press
        /// to place a circle; poppedUp blocks a second printer popup.
        /// </summary>
        private bool isAllowed;
        private bool enabled;
        private bool poppedUp = false;
        public MainPage()
        {
            InitializeComponent();
            isAllowed = poppedUp = enabled = false;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            // One ellipse is reused as the drag preview; it is added to content on press and
            // removed on release.
            draggingCirc = makeCircle();
            BitmapImage bgSource = new BitmapImage();
            bgSource.BeginInit();
            bgSource.UriSource = new Uri("homePage.png", UriKind.Relative);
            bgSource.EndInit();
            bg.Source = bgSource;

            // Load only queues requests: the list, its items, the user, the groups, one group and
            // its users all go in the single ExecuteQueryAsync round trip.
            context = ClientContext.Current;
            Guid listID = new Guid("C4BAA325-B3E6-4A48-BF04-B43B68DB0C64");
            floorPlansList = context.Web.Lists.GetById(listID);
            context.Load(floorPlansList);
            CamlQuery qry = new CamlQuery();
            // An empty query with a row limit returns up to 10000 items, unfiltered.
            qry.ViewXml = "<View><Query></Query><RowLimit>10000</RowLimit></View>";
            allCampus = floorPlansList.GetItems(qry);
            context.Load(allCampus);

            currentUser = context.Web.CurrentUser;
            context.Load(currentUser);
            allGroups = context.Site.RootWeb.SiteGroups;
            context.Load(allGroups);
            printerAdminsGroup = allGroups.GetById(684);
            context.Load(printerAdminsGroup);
            printerAdmins = printerAdminsGroup.Users;
            context.Load(printerAdmins);
            context.ExecuteQueryAsync(Success, null);
        }

        /// <summary>
        /// The callback runs off the UI thread, so the tree and control updates are handed to the
        /// dispatcher.
        /// </summary>
        private void Success(object sender, ClientRequestSucceededEventArgs args)
        {
            Dispatcher.BeginInvoke(populateTree);
        }
        private void populateTree()
        {
            Tree.ItemsSource = new TreeDataSource(allCampus);
            // Login names are compared with case-sensitive Equals; the first match sets isAllowed
            // and ends the loop, and with no match options stays hidden.
            foreach (User user in printerAdmins)
            {
                if (user.LoginName.Equals(currentUser.LoginName))
                {
                    isAllowed = true;
                    break;
                }
            }
            if(isAllowed)
            {
                options.Visibility = System.Windows.Visibility.Visible;
            }

        }
        private void TreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // sender must be a TextBlock; its Tag string is the picture name passed to createMap.
            TextBlock clickedItem = (TextBlock)sender;
            createMap(clickedItem.Tag.ToString());
        }
        public void createMap(string img)
        {
            BitmapImage bgSource = new BitmapImage();
            bgSource.BeginInit();
            // The picture is loaded before the floor suffix is appended below, so a bare building
            // name "Hall" loads "Campus pictures/Hall.png".
            bgSource.UriSource = new Uri(context.Url + "/Campus pictures/" + img + ".png");
            bgSource.EndInit();
            bg.Source = bgSource;
            // Clearing content also drops the previous floor's circles and popups.
            content.Children.Clear();
            // The map stays in content, under the printers.
            content.Children.Add(bg);
            // img reads "<Building> Floor <n>": "Hall Floor 2" gives building "Hall" and flr "2".
            // Only the one character after "Floor " is taken. A bare building name is its floor 0.
            if (img.IndexOf(" Floor") < 0)
            {
                img += " Floor 0";
            }
            string building = img.Substring(0, img.IndexOf(" Floor"));
            string flr = img.Substring(img.IndexOf("Floor") + 6, 1);
            buildingAndFloor = new string[] {building, flr};



            // Each call re-fetches the printer list and replaces allPrinters, sent in the same
            // async way as the page load.
            Guid listID2 = new Guid("258B877C-A031-4B3C-BF01-F6CA9A9FD0DD");
            listOfPrinters = context.Web.Lists.GetById(listID2);
            context.Load(listOfPrinters);
            CamlQuery qry = new CamlQuery();
            // Both values are HTML-encoded for the CAML XML and compared as Text. For example,
            // "Hall Floor 2" matches up to 1000 items with building Hall and floor 2.
            qry.ViewXml =
            @"<View><Query><Where><And><Eq><FieldRef Name='building'/><Value Type='Text'>"+HttpUtility.HtmlEncode(building)+@"</Value></Eq><Eq><FieldRef Name='floor'/><Value Type='Text'>"+HttpUtility.HtmlEncode(flr)+@"</Value></Eq></And></Where></Query><RowLimit>1000</RowLimit></View>";
            allPrinters = listOfPrinters.GetItems(qry);
            context.Load(allPrinters);
            context.ExecuteQueryAsync(OnRequestSucceeded, null);
        }
        private void OnRequestSucceeded(Object sender, ClientRequestSucceededEventArgs args)
        {
            Dispatcher.BeginInvoke(populatePrinters);
        }
        public void populatePrinters()
        {
            // Each item needs Script_x0020_URL, Title, x and y fields; x and y must parse as
            // doubles, and they are used directly as canvas coordinates, with no offset.
            foreach (ListItem printr in allPrinters)
            {
                // ChildWindow1 reads this tag as data and uses data[0] as its link.
                string[] p = new string[] { printr["Script_x0020_URL"].ToString(), printr["Title"].ToString() };
                Ellipse r = makeCircle();
                r.Visibility = Visibility.Visible;
                r.MouseEnter += new MouseEventHandler(r_MouseEnter);
                r.MouseLeave += new MouseEventHandler(r_MouseLeave);
                r.Tag = p;
                content.Children.Add(r);
                setCoord(r, new Point(double.Parse(printr["x"].ToString()), double.Parse(printr["y"].ToString())));
            }
        }

        private void r_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving within 400 ms cancels the pending open. Once the timer has fired its key is
            // gone, and ClearTimeout just returns false.
            UIHelper.ClearTimeout(timerKey);
        }

        private void r_MouseEnter(object sender, MouseEventArgs e)
        {
            // installPopup is scheduled 400 ms later with the captured sender and args, and the
            // pointer position is read from e only when the timer fires.
            timerKey = UIHelper.SetTimeout(400, () => installPopup(sender, e));
        }

        private void installPopup(object sender, MouseEventArgs e)
        {
            // While poppedUp is set, further hovers do nothing until closeInstall clears it.
            if (!poppedUp)
            {
                printerPopup = new Popup();
                content.Children.Add(printerPopup);

                ChildWindow1 popcont = new ChildWindow1(sender, isAllowed);
                popcont.Background = new SolidColorBrush(Color.FromArgb(255, 239, 241, 243));
                printerPopup.Child = popcont;
                // The popup is placed at the pointer in content coordinates, raised by the child's
                // DesiredSize height.
                setCoord(printerPopup, new Point(e.GetPosition(content).X, e.GetPosition(content).Y - popcont.DesiredSize.Height));
                printerPopup.IsOpen = true;
                popcont.MouseLeave += new MouseEventHandler(popcont_MouseLeave);
                popcont.MouseEnter += new MouseEventHandler(pop_MouseEnter);
                poppedUp = true;
                // The popup closes after 1000 ms unless the pointer enters it; pop_MouseEnter
                // cancels that close and popcont_MouseLeave starts a 500 ms one.
                closeKey = UIHelper.SetTimeout(1000, () => closeInstall());

            }

        }

        private void pop_MouseEnter(object sender, MouseEventArgs e)
        {
            UIHelper.ClearTimeout(closeKey);
        }

        private void popcont_MouseLeave(object sender, MouseEventArgs e)
        {
            closeKey = UIHelper.SetTimeout(500, () => closeInstall());
        }
        private void closeInstall()
        {
            printerPopup.IsOpen = false;
            // Clearing poppedUp lets the next hover open a new popup.
            poppedUp = false;
            content.Children.Remove(printerPopup);
        }
        private void setCoord(UIElement o, Point p)
        {
            Canvas.SetLeft(o, p.X); Canvas.SetTop(o, p.Y);
        }
        /// <summary>
        /// The offsets are subtracted: offsets 249 and 40 move point (300, 100) to (51, 60).
        /// </summary>
        private void setCoord(UIElement o, Point p, int offsetX, int offsetY)
        {
            setCoord(o, new Point(p.X - offsetX, p.Y - offsetY));
        }






        /// <summary>
        /// This arms one placement; adding_MouseLeftButtonUp clears enabled after a circle is
        /// dropped.
        /// </summary>
        private void options_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            enabled = true;
            options.Background = new SolidColorBrush(Color.FromArgb(255, 59, 89, 152));//back to blue
            options.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 59, 89, 152));
        }
        private void content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)


        {
            // Both flags are needed: group members see no preview until options has been clicked.
            if (isAllowed && enabled)
            {
                content.Children.Add(draggingCirc);
                draggingCirc.Visibility = Visibility.Visible;
            }
        }

        private void adding_MouseMove(object sender, MouseEventArgs e)
        {
            if (isAllowed && enabled)
            {
                // The same 249 and 40 offsets as the drop below are subtracted, here from the
                // position relative to LayoutRoot.
                Canvas.SetLeft(draggingCirc, e.GetPosition(LayoutRoot).X - 249);
                Canvas.SetTop(draggingCirc, e.GetPosition(LayoutRoot).Y - 40);
            }
        }
        private Ellipse makeCircle()
        {
            // New circles start Collapsed, 12 by 12, with one fixed fill; callers make them
            // Visible.
            Ellipse e = new Ellipse();
            e.Visibility = Visibility.Collapsed;
            e.Height = e.Width = 12;
            e.Fill = new SolidColorBrush(Color.FromArgb(255, 56, 148, 255));
            return e;
        }
        private void adding_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isAllowed && enabled)
            {
                // GetPosition(null) gives the position relative to the whole plugin surface, not
                // content.
                Point p = e.GetPosition(null);
                draggingCirc.Visibility = Visibility.Collapsed;
                placedCirc = makeCircle();
                // Removing the preview lets draggingCirc be added to content again on the next
                // press.
                content.Children.Remove(draggingCirc);
                content.Children.Add(placedCirc);
                setCoord(placedCirc, p, 249, 40);
                // AddPrinter gets the current building through buildingAndFloor and the unadjusted
                // pointer position.
                AddPrinter apr = new AddPrinter(buildingAndFloor, p);
                apr.cancleButton.Click += new RoutedEventHandler(cancleButton_Click);
                apr.saveButton.Click += new RoutedEventHandler(saveButton_Click);
                addPrinterPopup = new Popup();
                content.Children.Add(addPrinterPopup);
                addPrinterPopup.Child = apr;
                setCoord(addPrinterPopup, p, 249, 40);
                addPrinterPopup.IsOpen = true;
                // Placement is one-shot, so options must be clicked again before the next circle.
                enabled = false;
                placedCirc.Visibility = Visibility.Visible;
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // The circle's tag becomes whatever AddPrinter.datareturn gives, and ChildWindow1
            // later reads that tag as a string array.
            placedCirc.Tag = ((AddPrinter)addPrinterPopup.Child).datareturn();
            // Hovering the saved circle starts and leaving it cancels the same install popup timer
            // as for loaded printers.
            placedCirc.MouseEnter += new MouseEventHandler(r_MouseEnter);
            placedCirc.MouseLeave += new MouseEventHandler(r_MouseLeave);
            addPrinterPopup.IsOpen = false;
            content.Children.Remove(addPrinterPopup);
        }

        private void cancleButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel removes the dropped circle as well as the popup.
            content.Children.Remove(placedCirc);
            addPrinterPopup.IsOpen = false;
            content.Children.Remove(addPrinterPopup);
        }

        private void options_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            options.Background = new SolidColorBrush(Color.FromArgb(255, 56, 148, 255));//darker blue
            options.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 56, 148, 255));
        }

        private void options_MouseEnter(object sender, MouseEventArgs e)
        {
            options.Background = new SolidColorBrush(Color.FromArgb(255, 56, 148, 255));
            options.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 56, 148, 255));
        }

        private void options_MouseLeave(object sender, MouseEventArgs e)
        {
            options.Background = new SolidColorBrush(Color.FromArgb(255, 59, 89, 152));
            options.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 59, 89, 152));
        }







    }

}
