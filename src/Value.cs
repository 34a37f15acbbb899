namespace torneTec.HostCoreServer.DataModelDisplay
{
	/// <summary>
	/// Used to display the value, its control and formatter in a PropertyGrid.
	/// </summary>
    public class Value : ResourceItem, IValue
    {
        /// <summary>
        /// Control and formatter start null.
        /// </summary>
        private IControl control;
        private IValueFormatter valueFormatter;

		/// <summary>
		/// Constructs a Value with empty properties.
		/// </summary>
        public Value()
            : base()
        {
            
        }

		/// <summary>
		/// Constructs a Value with the given name.
		/// </summary>
		/// <param name="name">Name to construct the Value with.</param>
        public Value(string name)
            : base(name)
        {

        }

        #region Properties

        /// <summary>
        /// Control of the value that is to be displayed in a PropertyGrid.
        /// </summary>
        public IControl Control
        {
            get { return control; }
            set { control = value; }
        }

        /// <summary>
        /// ValueFormatter used to format the Value that is displayed in a PropertyGrid.
        /// </summary>
        public IValueFormatter ValueFormatter
        {
            get { return valueFormatter; }
            set { valueFormatter = value; }
        }

        #endregion Properties
    }
}
