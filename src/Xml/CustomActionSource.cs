namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// Names a custom action by id, optionally together with a type name.
    /// </summary>
    internal class CustomActionSource
    {
        private readonly string actionId;
        
        /// <summary>
        /// The type name
        /// </summary>
        private readonly string typeName;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomActionSource"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public CustomActionSource(string id)
        {
            // With this constructor TypeName stays null.
            this.actionId = id;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomActionSource"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="typeName">Name of the type.</param>
        public CustomActionSource(string id, string typeName)
        {
            this.actionId = id;
            this.typeName = typeName;
        }
        
        /// <summary>
        /// Gets Type of the custom action.
        /// </summary>
        public string TypeName
        {
            get
            {
                return this.typeName;
            }
        }
        
        /// <summary>
        /// Gets Id of the custom action.
        /// </summary>
        public string ActionId
        {
            get
            {
                return this.actionId;
            }
        }
    }
}
