namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// A DataModelValue
    /// </summary>
    internal sealed class DataModelValue : VariableDefinitionBase
    {
        /// <summary>
        /// The getter
        /// </summary>
        private DataModelGetter getter;
        
        /// <summary>
        /// The string modifier
        /// </summary>
        private CustomActionSource stringModifier;

        /// <summary>
        /// The data model source
        /// </summary>
        private readonly DataModelSource dataModelSource;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelValue"/> class.
        /// </summary>
        /// <param name="id">The identification string for the variable.</param>
        /// <param name="context">The context.</param>
        /// <param name="path">The path.</param>
        /// <param name="getter">The getter.</param>
        public DataModelValue(string id, string context, string path, DataModelGetter getter)
            : 
                base(id)
        {
            // The source is fixed at construction; only Getter and StringModifier can change
            // later.
            this.dataModelSource = new DataModelSource(context, path);
            this.getter = getter;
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
        /// Gets or sets the string modifier.
        /// </summary>
        public CustomActionSource StringModifier
        {
            // Null when no string modifier is set.
            get
            {
                return this.stringModifier;
            }
            set
            {
                this.stringModifier = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the getter.
        /// </summary>
        public DataModelGetter Getter
        {
            // Selects which piece of information is read from the element, per DataModelGetter.
            get
            {
                return this.getter;
            }
            set
            {
                this.getter = value;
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
            // Returns only the default type name; the Id and path are not included.
            return base.ToString();
        }
    }
}
