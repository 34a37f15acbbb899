namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;
    
    /// <summary>
    /// the root data class for the xml layout file
    /// </summary>
    internal class XmlLayout
    {

        /// <summary>
        /// Each flag is nullable so "not set" differs from "set to false"; the setters write only
        /// the first time.
        /// </summary>
        private bool? useProxyEvents;

        /// <summary>
        /// Unset reads as true.
        /// </summary>
        private bool? useRefreshEvents;

        /// <summary>
        /// Unset reads as false.
        /// </summary>
        private bool? forcedCheckMode;

        private string translationDomain;
        
        /// <summary>
        /// The help file name
        /// </summary>
        private ComplexDataModelString helpFileName;

        /// <summary>
        /// Gets or sets the translation domain.
        /// </summary>
        public string TranslationDomain
        {
            get
            {
                return this.translationDomain;
            }
            set
            {
                this.translationDomain = value;
            }
        }

        /// <summary>
        /// Gets or sets the help file name.
        /// </summary>
        public ComplexDataModelString HelpFileName
        {
            get
            {
                return this.helpFileName;
            }
            set
            {
                this.helpFileName = value;
            }
        }

        /// <summary>
        /// Gets the global variables.
        /// </summary>
        /// <value>The global variables.</value>
        public IList<VariableDefinitionBase> GlobalVariables
        {
            // Read-only property, but the list is shared and callers can add to it.
            get
            {
                return this.globalVariables;
            }
        }

        /// <summary>
        /// The dialog title
        /// </summary>
        private ComplexDataModelString dialogTitle;

        /// <summary>
        /// Gets or sets the dialog title.
        /// </summary>
        public ComplexDataModelString DialogTitle
        {
            get
            {
                return this.dialogTitle;
            }

            set
            {
                this.dialogTitle = value;
            }
        }

        /// <summary>
        /// The global variables
        /// </summary>
        private IList<VariableDefinitionBase> globalVariables = new List<VariableDefinitionBase>();

        /// <summary>
        /// Gets the tree types.
        /// </summary>
        /// <value>The tree types.</value>
        public IDictionary<string, TreeType> TreeTypes
        {
            // Tree types keyed by id; adding the same id twice throws.
            get
            {
                return this.treeTypes;
            }
        }

        /// <summary>
        /// Gets the tree type mappings.
        /// </summary>
        /// <value>The tree type mappings.</value>
        public IDictionary<string, TreeTypeMapping> TreeTypeMappings
        {
            get
            {
                return this.treeTypeMappings;
            }
        }

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <value>The categories.</value>
        public IDictionary<string, Category> Categories
        {
            get
            {
                return this.categories;
            }
        }

        /// <summary>
        /// Gets the info bars.
        /// </summary>
        /// <value>The info bars.</value>
        public IDictionary<string, InfoBar> InfoBars
        {
            get
            {
                return this.infoBars;
            }
        }

        /// <summary>
        /// Gets the property grid types.
        /// </summary>
        /// <value>The property grid types.</value>
        public IDictionary<string, PropertyGridType> PropertyGridTypes
        {
            get
            {
                return this.propertyGridTypes;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use proxy events].
        /// </summary>
        /// <value><c>true</c> if [use proxy events]; otherwise, <c>false</c>.</value>
        public bool UseProxyEvents
        {
            get
            {
                // Without a value from the layout, proxy events are used.
                if (!this.useProxyEvents.HasValue)
                {
                    return true;
                }

                return (bool)this.useProxyEvents;
            }

            set
            {
                // Only the first assignment counts; later ones are ignored, so the first value
                // read stays in force.
                if (!this.useProxyEvents.HasValue)
                {
                    this.useProxyEvents = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use refresh events].
        /// </summary>
        /// <value><c>true</c> if [use refresh events]; otherwise, <c>false</c>.</value>
        public bool UseRefreshEvents
        {
            get
            {
                if (!this.useRefreshEvents.HasValue)
                {
                    return true;
                }

                return (bool)this.useRefreshEvents;
            }

            set
            {
                // First assignment wins, as for UseProxyEvents.
                if (!this.useRefreshEvents.HasValue)
                {
                    this.useRefreshEvents = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [forced check mode].
        /// </summary>
        /// <value><c>true</c> if [forced check mode]; otherwise, <c>false</c>.</value>
        public bool ForcedCheckMode
        {
            get
            {
                // Without a value, forced check mode is off.
                if (!this.forcedCheckMode.HasValue)
                {
                    return false;
                }

                return (bool)this.forcedCheckMode;
            }

            set
            {
                // First assignment wins; later assignments are ignored.
                if (!this.forcedCheckMode.HasValue)
                {
                    this.forcedCheckMode = value;
                }
            }
        }
        
        /// <summary>
        /// The tree types
        /// </summary>
        private IDictionary<string, TreeType> treeTypes = new Dictionary<string, TreeType>();

        /// <summary>
        /// The tree type mappings
        /// </summary>
        private IDictionary<string, TreeTypeMapping> treeTypeMappings = new Dictionary<string, TreeTypeMapping>();
        
        /// <summary>
        /// The category collection
        /// </summary>
        private IDictionary<string, Category> categories = new Dictionary<string, Category>();
        
        /// <summary>
        /// The infobars
        /// </summary>
        private IDictionary<string, InfoBar> infoBars = new Dictionary<string, InfoBar>();
        
        /// <summary>
        /// The property grid types
        /// </summary>
        private IDictionary<string, PropertyGridType> propertyGridTypes = new Dictionary<string, PropertyGridType>();
    }
}
