using System.Collections.Generic;
using System.Collections;
using torneTec.HostCoreServer.DataModelDisplay;

namespace torneTec.HostCoreServer.DataModelDisplay
{
	/// <summary>
	/// Provides the data for the main elements of the DataModelDisplay.
	/// </summary>
    public class LayoutObjectModel : ILayoutObjectModel
    {
        /// <summary>
        /// The four dictionaries are created once and have no setters, so they are filled in place.
        /// </summary>
        private IDictionary<string, ICategory> categories = new Dictionary<string, ICategory>();
        private IDictionary<string, IPropertyGridType> propertyGridTypes = new Dictionary<string, IPropertyGridType>();
        private IDictionary<string, IItemType> treeTypes = new Dictionary<string, IItemType>();
        private IDictionary<string, ITree> trees = new Dictionary<string, ITree>();

        public IDictionary<string, ICategory> Categories
        {
            get { return categories; }
        }

        public IDictionary<string, IPropertyGridType> PropertyGridTypes
        {
            get { return propertyGridTypes; }
        }

        public IDictionary<string, IItemType> TreeTypes
        {
            get { return treeTypes; }
        }

        public IDictionary<string, ITree> Trees
        {
            get { return trees; }
        }

        /// <summary>
        /// ID to be used when the help function is invoked.
        /// </summary>
        private IComplexLabel helpID;
        public IComplexLabel HelpId
        {
            get { return helpID; }
            set { helpID = value; }
        }

        /// <summary>
        /// Specifies the dialog title.
        /// </summary>
        private IComplexLabel dialogTitle;
        public IComplexLabel DialogTitle
        {
            get { return dialogTitle; }
            set { dialogTitle = value; }
        }

        /// <summary>
        /// Specifies the help file used.
        /// </summary>
        private string helpFile;
        public string HelpFile
        {
            get { return helpFile; }
            set { helpFile = value; }
        }

    }
}
