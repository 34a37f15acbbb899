namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    
    /// <summary>
    /// A control for stepped values, such as the up-down control or the track bar.
    /// </summary>
    internal class RangeControl : Control
    {
        /// <summary>
        /// The step size
        /// </summary>
        private string stepSize;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RangeControl"/> class.
        /// </summary>
        /// <param name="ctrlType">Type of the control.</param>
        public RangeControl(ControlType ctrlType)
            : 
                base(ctrlType)
        {
        }

        /// <summary>
        /// Gets or sets the size of the step.
        /// </summary>
        /// <value>The size of the step.</value>
        public string StepSize
        {
            // Kept as text as read from the layout; nothing here converts it to a number.
            get
            {
                return this.stepSize;
            }
            set
            {
                this.stepSize = value;
            }
        }
    }
}
