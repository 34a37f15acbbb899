namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// Base for all controls; the control type is fixed at construction.
    /// </summary>
    internal class Control
    {
        /// <summary>
        /// The type of the control
        /// </summary>
        private readonly ControlType controlType;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Control"/> class.
        /// </summary>
        /// <param name="ctrlType">Type of the control.</param>
        public Control(ControlType ctrlType)
        {
            // Subclasses pass their own type, for example CustomStringTextbox passes
            // ControlType.CustomStringTextbox.
            this.controlType = ctrlType;
        }
        
        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        /// <value>The type of the control.</value>
        public ControlType ControlType
        {
            get
            {
                return this.controlType;
            }
        }
    }
}
