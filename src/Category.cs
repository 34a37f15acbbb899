using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
	/// <summary>
	/// Used to display category types in a PropertyGrid.
	/// </summary>
    public class Category : ComplexLabel, ICategory
    {
        private string id;
        private IComplexLabel description;
        private IComplexLabel icon;
        /// <summary>
        /// Both help template dictionaries start null.
        /// </summary>
        private IDictionary<string, IDMSourceItem> helpIDSourceTemplates;
        private IDictionary<string, string> helpIDValueTemplates;

        /// <summary>
        /// Only constructor; Name stays null unless set, and ToString then returns null.
        /// </summary>
        public Category(string id)
        {
            this.id = id;
        }

        #region Properties

        /// <summary>
        /// Id of this category. Must be a unique identifier in the LayoutObjectModel.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Description of this category.
        /// </summary>
        public IComplexLabel Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Icon of this category.
        /// </summary>
        public IComplexLabel Icon
        {
            get { return icon; }
            set { icon = value; }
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

        #region Methods

        /// <summary>
        /// Shows the Name, not the Id.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #endregion Methods
    }
}
