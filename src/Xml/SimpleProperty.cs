namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;
    
    /// <summary>
    /// A SimpleProperty
    /// </summary>
    internal class SimpleProperty : PropertyGridEntryBase
    {
        /// <summary>
        /// The data model
        /// </summary>
        private readonly DataModelSource dataModelSource;
        
        /// <summary>
        /// The control
        /// </summary>
        private DisplayValue displayValue;

        /// <summary>
        /// Null means the property has no info bar.
        /// </summary>
        private string infoBarId;

        private ComplexDataModelString helpId;

        /// <summary>
        /// Both lists start empty and can be replaced through their setters, including with null.
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        private IList<DisplayRule> displayRules = new List<DisplayRule>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleProperty"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="path">The path.</param>
        public SimpleProperty(string context, string path)
        {
            // The source is fixed at construction; the display settings can be set later.
            this.dataModelSource = new DataModelSource(context, path);
        }
        
        /// <summary>
        /// Gets the data model source.
        /// </summary>
        /// <value>The data model source.</value>
        public DataModelSource DataModelSource
        {
            get
            {
                return this.dataModelSource;
            }
        }
        
        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        public DisplayValue DisplayValue
        {
            get
            {
                return this.displayValue;
            }
            set
            {
                this.displayValue = value;
            }
        }
        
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
        /// Gets or sets the display rules.
        /// </summary>
        /// <value>The display rules.</value>
        public IList<DisplayRule> DisplayRules
        {
            get
            {
                return this.displayRules;
            }
            set
            {
                this.displayRules = value;
            }
        }

        /// <summary>
        /// Gets or sets the id of the infobar to be used for this property.
        /// </summary>
        public string InfoBarId
        {
            get
            {
                return this.infoBarId;
            }
            set
            {
                this.infoBarId = value;
            }
        }
    }
}
