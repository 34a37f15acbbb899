using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Used to display properties of a PropertyGrid.
    /// </summary>
    public class Property : PropertyGridItemBase, IProperty
    {
        private IValue value;
        private IResourceItem unit;
        /// <summary>
        /// Created once and exposed without a setter, so the entries are changed in place.
        /// </summary>
        private IDictionary<string, object> valueTranslationMap = new Dictionary<string, object>();
        /// <summary>
        /// Delegate; it stays null unless assigned.
        /// </summary>
        Update updateProperty;

        /// <summary>
        /// Constructs a Property with empty properties.
        /// </summary>
        public Property()
            : base()
        {
        }

        /// <summary>
        /// Constructs a Property with the given properties.
        /// </summary>
        /// <param name="resource">Resource to get the value from.</param>
        /// <param name="source">Name to get the value from.</param>
        public Property(string resource, string source)
            : base(resource, source)
        {
        }

        #region Properties

        /// <summary>
        /// Specifies the unit of the property.
        /// </summary>
        public IResourceItem Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        /// <summary>
        /// Specifies the property value to be displayed by the property editor.
        /// </summary>
        public IValue Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Dictionary used to translate the display value of a property to
        /// the core value. Can be used with a ComboControl for example.
        /// </summary>
        public IDictionary<string, object> ValueTranslationMap
        {
            get { return valueTranslationMap; }
        }

        /// <summary>
        /// Specifies a method that updates the value of the PropertyGrid Property.
        /// </summary>
        /// <remarks>It is up to the PropertyGrid adapter implementation how this method is called.</remarks>
        public Update UpdateProperty
        {
            get { return updateProperty; }
            set { updateProperty = value; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Prints the Property as its source name.
        /// </summary>
        public override string ToString()
        {
            return Source;
        }

        #endregion Methods
    }
}
