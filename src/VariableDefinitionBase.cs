namespace torneTec.HostCoreServer.DataModelDisplay{
    /// <summary>
    /// Debugger windows show each variable by its Id, so a readable Id makes layout variables easy
    /// to tell apart while stepping.
    /// </summary>
    [System.Diagnostics.DebuggerDisplayAttribute("Variable \'{Id}\'")]
    public abstract class VariableDefinitionBase
    {
        /// <summary>
        /// The identification string for the variable
        /// </summary>
        private string id;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">identification string for the variable</param>
        public VariableDefinitionBase(string id)
        {
            this.id = id;
        }
    
        /// <summary>
        /// The Id is set once in the constructor and has no setter, so a variable's identity never
        /// changes after creation.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
        }
    }
}
