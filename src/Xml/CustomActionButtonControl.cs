namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// A button that runs a custom action and can stay enabled on read-only properties.
    /// </summary>
    internal class CustomActionButtonControl : Control
    {
        private readonly string buttonText;

        /// <summary>
        /// When true, the button is enabled even on a read-only property.
        /// </summary>
        private readonly bool enableOnReadOnly;

        /// <summary>
        /// The action source
        /// </summary>
        private CustomActionSource actionSource;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomActionButtonControl"/> class.
        /// </summary>
        /// <param name="buttonText">The button text.</param>
        /// <param name="enableOnReadOnly"><c>true</c> to enable button on readonly, otherwise <c>false</c>.</param>
        public CustomActionButtonControl(string buttonText, bool enableOnReadOnly)
            : 
                base(ControlType.CustomActionButton)
        {
            this.buttonText = buttonText;
            this.enableOnReadOnly = enableOnReadOnly;
        }
        
        /// <summary>
        /// Gets the button text.
        /// </summary>
        /// <value>The button text.</value>
        public string ButtonText
        {
            get
            {
                return this.buttonText;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether [enable on readonly].
        /// </summary>
        /// <value><c>true</c> if [enable on readonly]; otherwise, <c>false</c>.</value>
        public bool EnableOnReadOnly
        {
            get
            {
                return this.enableOnReadOnly;
            }
        }
        
        /// <summary>
        /// Gets or sets the action source.
        /// </summary>
        /// <value>The action source.</value>
        public CustomActionSource ActionSource
        {
            get
            {
                return this.actionSource;
            }
            set
            {
                this.actionSource = value;
            }
        }
    }
}
