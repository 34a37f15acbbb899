namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// Links an item type to the property grid type used to show it; both are fixed at
    /// construction.
    /// </summary>
    internal class ItemTypeMapping
    {
        private readonly string itemType;
        private readonly string propertyGridType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemTypeMapping"/> class.
        /// </summary>
        /// <param name="itemType">Type of the item.</param>
        /// <param name="propertyGridType">Type of the property grid.</param>
        public ItemTypeMapping(string itemType, string propertyGridType)
        {
            this.itemType = itemType;
            this.propertyGridType = propertyGridType;
        }
        
        /// <summary>
        /// Gets the type of the item.
        /// </summary>
        /// <value>The type of the item.</value>
        public string ItemType
        {
            get
            {
                return this.itemType;
            }
        }
        
        /// <summary>
        /// Gets the type of the property grid.
        /// </summary>
        /// <value>The type of the property grid.</value>
        public string PropertyGridType
        {
            get
            {
                return this.propertyGridType;
            }
        }
    }
}
