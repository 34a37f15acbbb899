using System;

namespace torneTec.HostCoreServer.DataModelDisplay
{
	/// <summary>
	/// Specifies the link to a DataModel element.
	/// </summary>
    public class DMSourceItem : ResourceItem, IDMSourceItem
    {
        /// <summary>
        /// Source and context together identify a DataModel element, as shown by ToString.
        /// </summary>
        private string context;
        private string source;
        private DMElementGetter getter;
        /// <summary>
        /// Length and Fill are only stored here. They default to 0 and '\0'.
        /// </summary>
        private int length;
        private char fill;

        /// <summary>
        /// Constructs a DMSourceItem with empty properties.
        /// </summary>
        public DMSourceItem()
            : base()
        {
            
        }

        /// <summary>
        /// Constructs a DMSourceItem with the given properties.
        /// </summary>
        /// <param name="resource">Resource to get the value from.</param>
        /// <param name="source">Name to get the value from.</param>
        public DMSourceItem(string resource, string source)
            : base(resource)
        {
            this.source = source;
        }

        #region Properties

        /// <summary>
        /// Context in which the source name is intended to be used.
        /// </summary>
        public string Context
        {
            get { return context; }
            set { context = value; }
        }

        /// <summary>
        /// Getter for elements of the DataModel.
        /// </summary>
        public DMElementGetter Getter
        {
            get { return getter; }
            set { getter = value; }
        }

        /// <summary>
        /// Name of the source.
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Length to which the source value is filled to.
        /// </summary>
        public int Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Char used to fill up the source if it is in the Fill case.
        /// </summary>
        public char Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Prints the property group as "Source: ...; Context: ...".
        /// </summary>
        public override string ToString()
        {
            return "Source: " + source + "; Context: " + context;
        }

        #endregion Methods
    }
}
