/*
 * Holds a list of selectable key-value items together with a current item and a default item.
 */
using System.Collections.Generic;

namespace Cameras
{
    public class Enumeration
    {
        public List<KeyValueItem> Items { get; set; }

        public KeyValueItem Value { get; set; }

        public KeyValueItem DefaultValue { get; set; }
    }
}
