using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Used to build complex labels out of resource outputs or dm. name values.
    /// </summary>
    public class ComplexLabel : ResourceItem, IComplexLabel
    {
        /// <summary>
        /// Starts empty, unlike the help template dictionaries elsewhere, which start null.
        /// </summary>
        private IDictionary<string, IDMSourceItem> sourceTemaplates = new Dictionary<string,IDMSourceItem>();

        /// <summary>
        /// Constructs an empty ComplexLabel.
        /// </summary>
        public ComplexLabel()
        {
        }

        #region Properties

        /// <summary>
        /// Dictionary of all source templates.
        /// </summary>
        public IDictionary<string, IDMSourceItem> SourceTemplates
        {
            get { return sourceTemaplates; }
            set { sourceTemaplates = value; }
        }

        #endregion Properties
    }
}
