/*
 * Builds the tree's data from the floor-plan list items: one Building per distinct "Building"
 * value, in first-seen order. Each building holds one Floor per matching item. A Floor pairs a
 * label with a name in the "<Building> Floor <n>" form that MainPage.createMap parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace UI
{
    public class TreeDataSource : List<Building>
    {
        public TreeDataSource(ListItemCollection allCampus)
        {
            List<string> allBuildings = new List<string>();
            foreach (ListItem item in allCampus)
            {
                // The Contains check keeps each building once, in list order; an item with no
                // Building value throws on ToString.
                if (!allBuildings.Contains( item["Building"].ToString()))
                {
                    allBuildings.Add(item["Building"].ToString());
                }
            }
            foreach (string i in allBuildings)
            {
                Building building = new Building(i);
                // Every building rescans all items, so its floors follow list order, and a
                // repeated building and floor row yields two Floor entries.
                foreach (ListItem item in allCampus)
                {
                    if (item["Building"].ToString().Equals(i))
                    {
                        // Floor 0 items are labelled "Floor 1" and carry only the bare building
                        // name, which createMap reads as floor 0. Hall/0 gives ("Floor 1",
                        // "Hall"), while Hall/2 gives ("Floor 2", "Hall Floor 2").
                        if (item["Floor"].ToString().Equals("0"))
                        {
                            building.Floors.Add(new Floor("Floor 1", item["Building"].ToString()));
                        }
                        else
                        {
                            building.Floors.Add(new Floor("Floor " + item["Floor"].ToString(),
                                                    item["Building"].ToString() + " Floor " + item["Floor"].ToString()));
                        }
                    }
                }
                this.Add(building);
            }
        }
    }
}
