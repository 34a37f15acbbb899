using System.Collections.Generic;
using System.ComponentModel;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Base class for all objects that are used in the PropertyGrid.
    /// </summary>
    public abstract class PropertyGridItemBase : DMSourceItem, IPropertyGridItem
    {
        /// <summary>
        /// Label and Description start null; Templates from the base also start null.
        /// </summary>
        private IComplexLabel label;
        private IComplexLabel description;
        /// <summary>
        /// Help ID templates start null; readers must handle a missing dictionary.
        /// </summary>
        private IDictionary<string, IDMSourceItem> helpIDSourceTemplates;
        private IDictionary<string, string> helpIDValueTemplates;

        /// <summary>
        /// Constructs a PropertyGridItemBase with empty properties.
        /// </summary>
        protected PropertyGridItemBase()
            : base()
        {
        }

        /// <summary>
        /// Constructs a PropertyGridItemBase with the given properties.
        /// </summary>
        /// <param name="resource">Resource to get the value from.</param>
        /// <param name="source">Name to get the value from.</param>
        protected PropertyGridItemBase(string resource, string source)
            : base(resource, source)
        {
        }

        #region Properties

        /// <summary>
        /// Label, caption for this Item in a PropertyGrid.
        /// </summary>
        public IComplexLabel Label
        {
            get { return label; }
            set { label = value; }
        }

        /// <summary>
        /// Description, tooltip for this Item in a PropertyGrid.
        /// </summary>
        public IComplexLabel Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Dictionary of all help ID source templates.
        /// </summary>
        public IDictionary<string, IDMSourceItem> HelpIdSourceTemplates
        {
            get { return helpIDSourceTemplates; }
            set { helpIDSourceTemplates = value; }
        }

        /// <summary>
        /// Dictionary of all help ID value templates.
        /// </summary>
        public IDictionary<string, string> HelpIdValueTemplates
        {
            get { return helpIDValueTemplates; }
            set { helpIDValueTemplates = value; }
        }

        #endregion Properties
    }
}
