namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Control that is used for display of the property as a button a click on which opens
    /// a dialog with this property.
    /// </summary>
	public class PropertyButtonControl : Control, IPropertyButtonControl
    {
        /// <summary>
        /// All three fields start null.
        /// </summary>
        private string buttonText;
        private IDMSourceItem target;
        private string value;

        public PropertyButtonControl(ControlType ctrlType)
            : base(ctrlType)
        {
        }

        #region Properties
        /// <summary>
        /// Defines the string to be displayed as button text.
        /// </summary>
        public string ButtonText
        {
            get { return buttonText; }
            set { buttonText = value; }
        }

        /// <summary>
        /// Defines the target object that is to be displayed in a popup dialog
        /// when a user clicks the button.
        /// </summary>
        public IDMSourceItem Target
        {
            get { return target; }
            set { target = value; }
        }

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        #endregion Properties
    }
}
