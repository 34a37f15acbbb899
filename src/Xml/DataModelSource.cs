namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// A DataModelPath
    /// </summary>
    internal class DataModelSource
    {
        /// <summary>
        /// A data model location given as a context and a path, both fixed at construction.
        /// </summary>
        private readonly string context;
        
        /// <summary>
        /// The path
        /// </summary>
        private readonly string path;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataModelSource"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="path">The path.</param>
        public DataModelSource(string context, string path)
        {
            this.context = context;
            this.path = path;
        }

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public string Context
        {
            get
            {
                return this.context;
            }
        }
        
        /// <summary>
        /// Gets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get
            {
                return this.path;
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
            // For example, context "A" and path "B/C" give "A - B/C".
            return this.context + " - " + this.path;
        }
    }
}
