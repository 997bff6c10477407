using System;
using System.Collections.Generic;

namespace UI
{
    /// <summary>
    /// A building of the tree, with the floors that have a map.
    /// </summary>
    public class Building
    {
        public Building(string name)
        {
            Name = name;
            Floors = new List<Floor>();
        }

        public string Name { get; private set; }

        public List<Floor> Floors { get; private set; }
    }
}
