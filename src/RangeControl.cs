namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Control that is used to set the value of a property using mouse buttons.
    /// </summary>
    public class RangeControl : Control, IRangeControl
    {
        /// <summary>
        /// Kept as a string; it is not parsed here.
        /// </summary>
        private string stepSize;

        public RangeControl(ControlType ctrlType)
            : base(ctrlType)
        {
        }

        #region Properties

        /// <summary>
        /// Specifies the incremental change to the value.
        /// </summary>
        public string StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }
        #endregion Properties

    }
}
