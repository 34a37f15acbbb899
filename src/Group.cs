using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
	/// <summary>
	/// Used to display properties of a PropertyGrid in expandable groups.
	/// </summary>
    public class Group : PropertyGridItemBase, IGroup
    {
        /// <summary>
        /// Properties starts as an empty list, so a new group can be filled without assigning a
        /// list first. The setter may still replace it with null.
        /// </summary>
        private string display;
        private IList<IPropertyGridItem> properties = new List<IPropertyGridItem>();

        /// <summary>
        /// Constructs a Group with empty properties.
        /// </summary>
        public Group()
            : base()
        {
        }

        #region Properties

        /// <summary>
        /// Display of this group in a PropertyGrid.
        /// </summary>
        public string Display
        {
            get { return display; }
            set { display = value; }
        }

        /// <summary>
        /// List of properties that are displayed in this group of a PropertyGrid.
        /// </summary>
        public IList<IPropertyGridItem> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        #endregion Properties
    }
}
