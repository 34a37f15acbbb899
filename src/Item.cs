using System;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Object used to display 1 to n DataModel objects if those objects will be loaded.
    /// </summary>
    public class Item : IItem
    {
        /// <summary>
        /// Both hold string ids as read; nothing here resolves them.
        /// </summary>
        private string xmlMap;
        private string xmlItemType;

        /// <summary>
        /// Constructs an Item with empty properties.
        /// </summary>
        public Item()
        {
        }

        /// <summary>
        /// Reference to the source to be loaded to know if this Item has to be displayed.
        /// </summary>
        public string XmlMap
        {
            get { return xmlMap; }
            set { xmlMap = value; }
        }

        /// <summary>
        /// ItemType to use when displaying instances of this type.
        /// </summary>
        public string XmlItemType
        {
            get { return xmlItemType; }
            set { xmlItemType = value; }
        }
    }
}
