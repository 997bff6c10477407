using System;

namespace UI
{
    /// <summary>
    /// A floor of the tree: Label is what the tree shows, Map the name that createMap takes.
    /// </summary>
    public class Floor
    {
        public Floor(string label, string map)
        {
            Label = label;
            Map = map;
        }

        public string Label { get; private set; }

        public string Map { get; private set; }
    }
}
