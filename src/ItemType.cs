using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Type used to display DataModel object types in a ItemTreeControl.
    /// </summary>
    public class ItemType : ComplexLabel, IItemType
    {
        private string id;
        /// <summary>
        /// PreSelectionId, Icon, Description and the help templates start null. SubItemTypes and
        /// PropertyGridTypes start empty.
        /// </summary>
        private string preSelectionID;
        private Expand expandItem;
        private IComplexLabel icon;
        private IDictionary<string, IDMSourceItem> helpIDSourceTemplates;
        private IDictionary<string, string> helpIDValueTemplates;
        private IList<IItemType> subItemTypes = new List<IItemType>();
        private IComplexLabel description;
        private IList<IPropertyGridType> propertyGridTypes = new List<IPropertyGridType>();

        /// <summary>
        /// Constructs an ItemType with empty properties and the given id.
        /// </summary>
        public ItemType(string id)
        {
            this.id = id;
        }

        #region Properties

        /// <summary>
        /// Id of this ItemType.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Id of the item that should be presetected when expanding the item instance in a ItemTreeControl.
        /// </summary>
        public string PreSelectionId
        {
            get { return preSelectionID; }
            set { preSelectionID = value; }
        }

        /// <summary>
        /// Specifies when the item instance should be expanded in a ItemTreeControl.
        /// </summary>
        public Expand ExpandItem
        {
            get { return expandItem; }
            set { expandItem = value; }
        }

        /// <summary>
        /// Specifies the icon to be used for object instances, when displayed in a ItemTreeControl.
        /// </summary>
        public IComplexLabel Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        /// <summary>
        /// List of item types of whose instances will be shown in a ItemTreeControl if this type is loaded.
        /// </summary>
        public IList<IItemType> SubItemTypes
        {
            get { return subItemTypes; }
            set { subItemTypes = value; }
        }

        /// <summary>
        /// Description of this ItemType.
        /// </summary>
        public IComplexLabel Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// List of PropertyGridTypes that will be loaded when displaying this ItemType.
        /// </summary>
        public IList<IPropertyGridType> PropertyGridTypes
        {
            get { return propertyGridTypes; }
            set { propertyGridTypes = value; }
        }

        /// <summary>
        /// Dictionary of all help ID source templates.
        /// </summary>
        public IDictionary<string, IDMSourceItem> HelpIdSourceTemplates
        {
            get { return helpIDSourceTemplates; }
            set { helpIDSourceTemplates = value; }
        }

        /// <summary>
        /// Dictionary of all help ID value templates.
        /// </summary>
        public IDictionary<string, string> HelpIdValueTemplates
        {
            get { return helpIDValueTemplates; }
            set { helpIDValueTemplates = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Shows the Id, while Category shows its Name.
        /// </summary>
        public override string ToString()
        {
            return id;
        }

        #endregion Methods
    }
}
