namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System.Collections.Generic;

    /// <summary>
    /// An infobar is a tooltip that is associate with a property.
    /// </summary>
    internal class InfoBar
    {        
        /// <summary>
        /// The id is fixed at construction.
        /// </summary>
        private readonly string id;
        
        /// <summary>
        /// the entries in the infobar
        /// </summary>
        private IList<InfoBarEntry> infoBarEntries = new List<InfoBarEntry>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoBar"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        public InfoBar(string id)
        {
            this.id = id;
        }
        
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get
            {
                return this.id;
            }
        }
        
        /// <summary>
        /// Starts as an empty list; the setter can replace it, including with null.
        /// </summary>
        public IList<InfoBarEntry> InfoBarEntries
        {
            get
            {
                return this.infoBarEntries;
            }
            set
            {
                this.infoBarEntries = value;
            }
        }
    }
}
