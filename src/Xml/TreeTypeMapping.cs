namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Maps a DataModel node to a TreeNode in the TreeView.
    /// </summary>
    internal class TreeTypeMapping
    {
        /// <summary>
        /// Maps data model item names to item types for one tree type.
        /// </summary>
        private readonly string id;
        
        /// <summary>
        /// the id of the TreeNode in the TreeView.
        /// </summary>
        private readonly string treeType;
        
        /// <summary>
        /// maps a item name (e.g. the name of a DataModel node) to an TreeItemType id
        /// </summary>
        private IDictionary<string, ItemTypeMapping> itemTypeMappings = new Dictionary<string, ItemTypeMapping>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeTypeMapping"/> class.
        /// </summary>
        /// <param name="id">The ID of this TreeTypeMapping.</param>
        /// <param name="treeType">Id of the the TreeType this mapping belongs to.</param>
        public TreeTypeMapping(string id, string treeType)
        {
            this.id = id;
            this.treeType = treeType;
        }
        
        /// <summary>
        /// Gets the ID of this TreeTypeMapping.
        /// </summary>
        /// <value>The Id.</value>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets the type of the tree.
        /// </summary>
        /// <value>The type of the tree.</value>
        public string TreeType
        {
            get
            {
                return this.treeType;
            }
        }

        /// <summary>
        /// Gets a IDictionary mapping node name to TreeEntryBase.
        /// </summary>
        public IDictionary<string, ItemTypeMapping> ItemTypeMappings
        {
            get
            {
                return this.itemTypeMappings;
            }
            set
            {
                // The setter can replace the whole dictionary, including with null.
                this.itemTypeMappings = value;
            }
        }
        
        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.id;
        }
    }
}
