namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// A string built from a base string, variables, an optional resource and the sources that
    /// trigger an update.
    /// </summary>
    internal class ComplexDataModelString
    {
        private string baseString;
        
        /// <summary>
        /// The resource
        /// </summary>
        private string resource;
        
        /// <summary>
        /// all dependecies given in a string
        /// </summary>
        private IList<DataModelSource> updateDependencies;
        
        /// <summary>
        /// The variables
        /// </summary>
        private IList<VariableDefinitionBase> variables = new List<VariableDefinitionBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexDataModelString"/> class.
        /// </summary>
        /// <param name="baseStr">The base string.</param>
        public ComplexDataModelString(string baseStr)
        {
            // Only the base string is set here; the other parts are filled in later.
            this.baseString = baseStr;
        }
        
        /// <summary>
        /// Gets or sets the base string.
        /// </summary>
        /// <value>The base string.</value>
        public string BaseString
        {
            get
            {
                return this.baseString;
            }
            set
            {
                this.baseString = value;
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
        /// Gets the variables.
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
        /// Gets or sets the update dependencies.
        /// </summary>
        /// <value>The update dependencies.</value>
        public IList<DataModelSource> UpdateDependencies
        {
            get
            {
                return this.updateDependencies;
            }
            set
            {
                this.updateDependencies = value;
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
            // Returns only the base string, not the resolved text.
            return this.baseString;
        }
    }
}
