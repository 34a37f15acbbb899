namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A SimpleValue
    /// </summary>
    internal sealed class SimpleValue : VariableDefinitionBase
    {        
        /// <summary>
        /// The value
        /// </summary>
        private readonly string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleValue" /> class.
        /// </summary>
        /// <param name="id">The identification string for the variable.</param>
        /// <param name="value">The value.</param>
        public SimpleValue(string id, string value)
            : base(id)
        {
            // The value is fixed at construction; there is no setter.
            this.value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get
            {
                return this.value;
            }
        }
    }
}
