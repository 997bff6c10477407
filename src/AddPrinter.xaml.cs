/*
 * Lets a user register a printer against a SharePoint site through the client object model, with
 * every server round trip run asynchronously and its success callback marshalled back to the UI
 * thread via Dispatcher.BeginInvoke. The constructor loads printer models, which fill the make and
 * model combo boxes. Saving adds an item to the printer list and then writes a VBScript that
 * connects to the printer and makes it the default, uploads it to a document library, and rebuilds
 * datas so datareturn can report the script URL and title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.SharePoint.Client;
using System.IO.IsolatedStorage;

namespace UI
{
    public partial class AddPrinter : UserControl
    {
        private ClientContext context;
        private List listOfPrinters;
        private List listForUpload;
        private List printerModels;
        private List printerDrivers;
        private ListItemCollection models;
        private ListItemCollection drivers;
        /// <summary>
        /// Two-element array of script URL and printer title, rebuilt from the current control
        /// values in the constructor, saveButton_Click and upload.
        /// </summary>
        private string[] datas;
        /// <summary>
        /// Index 0 is used as the building and index 1 as the floor, so save needs at least two
        /// elements.
        /// </summary>
        private string[] buildingAndFloor;
        Point pt;
        /// <summary>
        /// Backs the Datas property only and is separate from datas, which datareturn returns.
        /// </summary>
        private string[] datasValue;

        public AddPrinter(string[] f, Point p)
        {
            InitializeComponent();

            context = ClientContext.Current;

            Guid pmid = new Guid("E13831E1-AD8C-42DA-8FE2-F62BB793C6D5");
            printerModels = context.Web.Lists.GetById(pmid);
            context.Load(printerModels);
            CamlQuery query = new CamlQuery();
            // With an empty query and a row limit, at most the first 1000 model items are loaded.
            query.ViewXml = "<View><Query></Query><RowLimit>1000</RowLimit></View>";
            models = printerModels.GetItems(query);
            context.Load(models);
            buildingAndFloor = f;
            pt = p;
            // Built from whatever the controls hold at construction time; saving rebuilds it with
            // the values the user entered.
            datas = new string[2] { context.Url.ToString()+"/PrinterScripts/"+buildingAndFloor[0]+textBox4.Text+"-"+comboBox1.SelectionBoxItem+comboBox2.SelectedItem+".vbs" ,textBox1.Text};
            context.ExecuteQueryAsync(OnModelsRequestSucceeded, null);
        }
        /* upload script */
        private void OnUploadRequestSucceeded(object sender, ClientRequestSucceededEventArgs args)
        {
            Dispatcher.BeginInvoke(upload);
        }
        private void upload()
        {

            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                String data;
                // The name joins building, room, make and model, so building "B1", room "204",
                // make "HP" and model "4050" give "B1204-HP4050.vbs"; the same pattern forms the
                // script URL elsewhere.
                String filename = buildingAndFloor[0] + textBox4.Text + "-" + comboBox1.SelectionBoxItem.ToString() + comboBox2.SelectedItem.ToString() + ".vbs";
                IsolatedStorageFileStream myFile = storage.OpenFile(filename, System.IO.FileMode.Create);
                String Server = "\\\\printserver.example\\2031CAT-" + VbsEscape(buildingAndFloor[0] + textBox4.Text + "-" + comboBox1.SelectionBoxItem.ToString() + comboBox2.SelectedItem.ToString()) + "\"";
                // The trailing quote added to Server closes each VBScript string literal opened
                // here, so only the escaped name part can affect quoting.
                data = "Set objNetwork = CreateObject(\"WScript.Network\")\n objNetwork.AddWindowsPrinterConnection \"" + Server + "\n objNetwork.SetDefaultPrinter \"" + Server;
                myFile.Write(System.Text.Encoding.UTF8.GetBytes(data), 0, System.Text.Encoding.UTF8.GetBytes(data).Length);
                myFile.Close();


                // The script is read back from isolated storage into a byte array because
                // FileCreationInformation takes its content as bytes.
                FileCreationInformation fc = new FileCreationInformation();
                myFile = new IsolatedStorageFileStream(filename, System.IO.FileMode.Open, storage);
                byte[] buffer = new byte[myFile.Length];
                myFile.Read(buffer, 0, (int)myFile.Length);
                myFile.Close();
                fc.Content = buffer;
                fc.Url = filename;
                Guid guid = new Guid("C81B8B0A-2185-4012-A893-4624F8FBADA2");
                listForUpload = context.Web.Lists.GetById(guid);
                Microsoft.SharePoint.Client.File f = listForUpload.RootFolder.Files.Add(fc);
                context.Load(f);
                storage.Dispose();
                this.datas = new string[2] { context.Url.ToString() + "/PrinterScripts/" + buildingAndFloor[0] + textBox4.Text + "-" + comboBox1.SelectionBoxItem.ToString() + comboBox2.SelectedItem.ToString() + ".vbs", textBox1.Text };

            }
            // Sends the queued file upload; its success callback does nothing further.
            context.ExecuteQueryAsync(OnScriptUploadSucceeded, null);
            
        }
        /// <summary>
        /// Doubles quotes and replaces CR and LF with Chr calls so the text stays inside one
        /// VBScript string literal, for example A"B becomes A""B.
        /// </summary>
        private static string VbsEscape(string s)
        {
            return s.Replace("\"", "\"\"").Replace("\r", "\" & Chr(13) & \"").Replace("\n", "\" & Chr(10) & \"");
        }
        private void OnModelsRequestSucceeded(object sender, ClientRequestSucceededEventArgs args)
        {
            Dispatcher.BeginInvoke(populateModels);
        }
        private void OnScriptUploadSucceeded(object sender, ClientRequestSucceededEventArgs args)
        {
        }
        /// <summary>
        /// Collects distinct Make values in first-seen order; every item must have a Make value
        /// because ToString is called on it.
        /// </summary>
        private void populateModels()
        {
            List<string> ms = new List<string>();
            foreach (ListItem l in models)
            {
                if (!ms.Contains(l["Make"].ToString()))
                {
                    ms.Add(l["Make"].ToString());
                }
            }
            comboBox1.ItemsSource = ms;
        }
        public string[] Datas
        {
            get { return datasValue; }
            set { datasValue = value; }
        }
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            datas = new string[2] { context.Url.ToString() + "/PrinterScripts/" + buildingAndFloor[0] + textBox4.Text + "-" + comboBox1.SelectionBoxItem.ToString() + comboBox2.SelectedItem.ToString() + ".vbs", textBox1.Text };
            Guid printersId = new Guid("258B877C-A031-4B3C-BF01-F6CA9A9FD0DD");
            listOfPrinters = context.Web.Lists.GetById(printersId);
            ListItemCreationInformation listItemCreationInformation = new ListItemCreationInformation();
            ListItem listItem = listOfPrinters.AddItem(listItemCreationInformation);
            listItem["Script_x0020_URL"] = context.Url.ToString() + "/PrinterScripts/" + buildingAndFloor[0] + textBox4.Text + "-" + comboBox1.SelectionBoxItem.ToString() + comboBox2.SelectedItem.ToString() + ".vbs";
            listItem["Title"] = textBox1.Text;
            listItem["make"] = comboBox1.SelectionBoxItem.ToString();
            listItem["model"] = comboBox2.SelectedItem.ToString();
            // The click point is stored shifted by fixed offsets, so a point at (300, 100) is
            // saved as x 51 and y 60.
            listItem["x"] = pt.X - 249;
            listItem["y"] = pt.Y - 40;
            listItem["building"] = buildingAndFloor[0];
            listItem["floor"] = buildingAndFloor[1];
            listItem["room"] = textBox4.Text;
            listItem.Update();

            // The driver list and its items are queued on the same request as the new printer
            // item, so a single ExecuteQueryAsync sends both.
            CamlQuery query2 = new CamlQuery();
            query2.ViewXml = "<View><Query></Query><RowLimit>1000</RowLimit></View>";
            Guid driv = new Guid("9576EA9A-004F-4A1A-B377-EFCC506F2330");
            printerDrivers = context.Web.Lists.GetById(driv);
            context.Load(printerDrivers);
            drivers = printerDrivers.GetItems(query2);
            context.Load(drivers);
            // On success, the script upload starts, so the printer item is saved before its script
            // file exists.
            context.ExecuteQueryAsync(OnUploadRequestSucceeded, null);
        }
        public string[] datareturn()
        {
            return this.datas;
        }

        /// <summary>
        /// Lists the models whose Make equals the chosen make; if nothing is selected, no item
        /// matches and the model list is empty.
        /// </summary>
        private void comboBox1_DropDownClosed(object sender, EventArgs e)
        {
            List<string> model = new List<string>();
            foreach(ListItem l in models)
            {
                if(l["Make"].ToString().Equals(comboBox1.SelectedValue))
                {
                    model.Add(l["Model"].ToString());
                }
            }
            comboBox2.ItemsSource = model;
        }
    }
}
