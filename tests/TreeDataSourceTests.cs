/*
 * Checks TreeDataSource against a temporary site whose one list holds three items, two for Hall
 * and one for Annex. The test loads the list and an unfiltered query through the client stub and
 * waits on an event for the asynchronous success callback. It then builds the tree from the loaded
 * items. The assertions expect buildings in order of first appearance with duplicates merged, and
 * each floor's label and map name as listed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint.Client;
using UI;
using Xunit;

namespace UI.Tests
{
    public class TreeDataSourceTests
    {
        [Fact]
        public void ListsEachBuildingOnceWithItsFloorsAsMainPageLoadsThem()
        {
            string site = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            System.IO.File.WriteAllText(Path.Combine(site, "site.xml"),
                "<Site><List Id='C4BAA325-B3E6-4A48-BF04-B43B68DB0C64'>" +
                "<Item Building='Hall' Floor='2' /><Item Building='Annex' Floor='0' /><Item Building='Hall' Floor='0' />" +
                "</List></Site>");
            ClientContext context = new ClientContext(site);
            List floorPlansList = context.Web.Lists.GetById(new Guid("C4BAA325-B3E6-4A48-BF04-B43B68DB0C64"));
            context.Load(floorPlansList);
            CamlQuery qry = new CamlQuery();
            qry.ViewXml = "<View><Query></Query><RowLimit>10000</RowLimit></View>";
            ListItemCollection allCampus = floorPlansList.GetItems(qry);
            context.Load(allCampus);
            ManualResetEvent loaded = new ManualResetEvent(false);
            // The failure handler is null, so a failed request leaves the event unset and the test
            // fails on the ten-second wait, not on the exception.
            context.ExecuteQueryAsync((sender, args) => loaded.Set(), null);
            Assert.True(loaded.WaitOne(10000));

            TreeDataSource tree = new TreeDataSource(allCampus);

            Assert.Equal(new[] { "Hall", "Annex" }, tree.Select(b => b.Name));
            // Hall's items come in the order Floor='2', then Floor='0'. The expected labels are
            // "Floor 2" and "Floor 1", and the Floor='0' map is named by the building alone.
            Assert.Equal(new[] { "Floor 2", "Floor 1" }, tree[0].Floors.Select(f => f.Label));
            Assert.Equal(new[] { "Hall Floor 2", "Hall" }, tree[0].Floors.Select(f => f.Map));
            Assert.Equal(new[] { "Annex" }, tree[1].Floors.Select(f => f.Map));
        }
    }
}
