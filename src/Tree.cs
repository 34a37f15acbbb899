using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Corresponds to one node in the ItemTreeControl.
    /// </summary>
    public class Tree : ITree
    {
        private string id;
        /// <summary>
        /// Items has no setter; children are added to this dictionary in place, keyed by name.
        /// </summary>
        private IDictionary<string, IItem> items = new Dictionary<string, IItem>();
        private IItemType treeTypeRoot;
        private string xmlTreeType;

        /// <summary>
        /// Constructs an Tree with empty properties.
        /// </summary>
        public Tree(string name)
        {
            this.id = name;
        }

        /// <summary>
        /// Constructs an Tree with target and empty properties.
        /// </summary>
        /// <param name="treeTypeRoot">TreeTypeRoot to construct the Tree with.</param>
        public Tree(string name, IItemType treeTypeRoot)
        {
            this.id = name;
            this.treeTypeRoot = treeTypeRoot;
        }

        #region Properties

        /// <summary>
        /// Dictionary of children of this node.
        /// </summary>
        public IDictionary<string, IItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Name of this tree.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Defines the trees root element that is displayed directly under the tree node.
        /// </summary>
        public IItemType TreeTypeRoot
        {
            get { return treeTypeRoot; }
            set { treeTypeRoot = value; }
        }

        /// <summary>
        /// Treetype to be used as a ItemTree root element (as string id). (Used for Deserialization).
        /// </summary>
        public string XmlTreeType
        {
            get { return xmlTreeType; }
            set { xmlTreeType = value; }
        }
        #endregion Properties
    }
}
