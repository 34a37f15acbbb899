namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// An item (node) in the treeview on a user interface
    /// </summary>
    internal class TreeItemType : TreeEntryBase
    {
        /// <summary>
        /// A tree item type describes one kind of tree node: expand mode, preselection, look, help,
        /// variables, context menu and sub types.
        /// </summary>
        private readonly string id;

        /// <summary>
        /// a flag that indicates if the treeitemtype is virtual (meaning no valid data model node)
        /// </summary>
        private readonly bool isVirtual;

        /// <summary>
        /// the expand mode
        /// </summary>
        private ExpandedMode expand;

        /// <summary>
        /// the preselect id()
        /// </summary>
        private string preSelectId;

        /// <summary>
        /// a serialized .NET data template resource string.
        /// </summary>
        private string resource;

        /// <summary>
        /// The label
        /// </summary>
        private ComplexDataModelString label;
        
        /// <summary>
        /// The icon
        /// </summary>
        private ComplexDataModelString icon;
        
        /// <summary>
        /// The description
        /// </summary>
        private ComplexDataModelString description;
        
        /// <summary>
        /// The help id
        /// </summary>
        private ComplexDataModelString helpId;

        /// <summary>
        /// the list of menu entries
        /// </summary>
        private IList<ContextMenuEntry> contextMenu;

        /// <summary>
        /// an optional list of subtreeitemtypes
        /// </summary>
        private IList<TreeEntryBase> subTreeItemTypes;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemType"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public TreeItemType(string id)
            : this(id, ExpandedMode.Always)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemType"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="isVirtual">if set to <c>true</c> [is virtual].</param>
        public TreeItemType(string id, bool isVirtual)
        {
            // This constructor leaves Expand at Never, the zero value, and PreSelectId null.
            this.id = id;
            // A virtual item has no data model node behind it.
            this.isVirtual = isVirtual;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemType"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="expand">The expand.</param>
        public TreeItemType(string id, ExpandedMode expand)
            : this(id, expand, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeItemType"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="expand">The expand.</param>
        /// <param name="preSelectId">The pre select id.</param>
        public TreeItemType(string id, ExpandedMode expand, string preSelectId)
        {
            // The items built by this constructor are never virtual.
            this.id = id;
            this.expand = expand;
            this.preSelectId = preSelectId;
        }
        
        /// <summary>
        /// Gets the Id.
        /// </summary>
        /// <value></value>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is virtual.
        /// </summary>
        /// <value><c>true</c> if this instance is virtual; otherwise, <c>false</c>.</value>
        public bool IsVirtual
        {
            get
            {
                return this.isVirtual;
            }
        }

        /// <summary>
        /// Gets or sets the expand.
        /// </summary>
        /// <value>The expand.</value>
        public ExpandedMode Expand
        {
            get
            {
                return this.expand;
            }
            set
            {
                this.expand = value;
            }
        }

        /// <summary>
        /// Gets or sets the pre select id.
        /// </summary>
        /// <value>The pre select id.</value>
        public string PreSelectId
        {
            get
            {
                return this.preSelectId;
            }
            set
            {
                this.preSelectId = value;
            }
        }

        /// <summary>
        /// Gets or sets the resource.
        /// </summary>
        /// <value>The resource.</value>
        public string Resource
        {
            get
            {
                return this.resource;
            }
            set
            {
                this.resource = value;
            }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public ComplexDataModelString Label
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public ComplexDataModelString Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public ComplexDataModelString Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the help id.
        /// </summary>
        public ComplexDataModelString HelpId
        {
            get
            {
                return this.helpId;
            }
            set
            {
                this.helpId = value;
            }
        }

        /// <summary>
        /// Variables starts as an empty list, but ContextMenu and SubTreeItemTypes start as null
        /// until set.
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();
        
        /// <summary>
        /// Gets or sets the variables.
        /// </summary>
        /// <value>The variables.</value>
        public IList<VariableDefinitionBase> Variables
        {
            get
            {
                return this.variables;
            }
            set
            {
                this.variables = value;
            }
        }

        /// <summary>
        /// Gets or sets the context menu.
        /// </summary>
        /// <value>The context menu.</value>
        public IList<ContextMenuEntry> ContextMenu
        {
            // Null until set, so callers must check it before walking the menu.
            get
            {
                return this.contextMenu;
            }
            set
            {
                this.contextMenu = value;
            }
        }

        /// <summary>
        /// Gets or sets the sub tree item types.
        /// </summary>
        /// <value>The sub tree item types.</value>
        public IList<TreeEntryBase> SubTreeItemTypes
        {
            // Null when there are no sub types, unlike Variables.
            get
            {
                return this.subTreeItemTypes;
            }
            set
            {
                this.subTreeItemTypes = value;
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
            // Returns the id for debugger views and lists.
            return this.id;
        }
    }
}
