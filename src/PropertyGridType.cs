using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Represents a group of properties that logically belong together.
    /// </summary>
	public class PropertyGridType : IPropertyGridType
    {
        /// <summary>
        /// ResourceFile starts null and is separate from any ResourceItem.ResourceFile.
        /// </summary>
        private string resourceFile;
        private string id;
        /// <summary>
        /// XmlCategory holds the category id as read; Category is the resolved object and stays
        /// null until assigned.
        /// </summary>
        private string xmlCategory;

        private ICategory category;
        /// <summary>
        /// The backing field is named "extends" but is exposed as SubTypes. It has no setter, so
        /// callers add to the list in place.
        /// </summary>
        private IList<IPropertyGridType> extends = new List<IPropertyGridType>();
        private IList<IPropertyGridTypeExtension> extensions = new List<IPropertyGridTypeExtension>();
        private IList<IPropertyGridItem> properties = new List<IPropertyGridItem>();

        /// <summary>
        /// Constructs a PropertyGridType with empty properties and the given id.
        /// </summary>
        public PropertyGridType(string name)
        {
            id = name;
        }

        #region Properties

        /// <summary>
        /// Category of this PropertyGridType.
        /// 
        /// Categories group property groups in a PropertyGrid.
        /// </summary>
        public ICategory Category
        {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Unique id.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Name of the resource file.
        /// </summary>
        public string ResourceFile
        {
            get { return resourceFile; }
            set { resourceFile = value; }
        }

        /// <summary>
        /// Properties of this PropertyGridType.
        /// </summary>
        public IList<IPropertyGridItem> Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        /// <summary>
        /// SubTypes of this type.
        /// </summary>
        public IList<IPropertyGridType> SubTypes
        {
            get { return extends; }
        }

        /// <summary>
        /// Extensions for this Type.
        /// </summary>
        public IList<IPropertyGridTypeExtension> Extensions
        {
            get { return extensions; }
            set { extensions = value; }
        }

        /// <summary>
        /// Id of this category. (Used for Deserialization)
        /// </summary>
        public string XmlCategory
        {
            get { return xmlCategory; }
            set { xmlCategory = value; }
        }
        #endregion Properties
    }
}
