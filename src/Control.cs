namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Base class for Controls in the PropertyGrid.
    /// </summary>
	public class Control : IControl
    {
        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        private ControlType controlType;
        public Control(ControlType ctrlType)
        {
            controlType = ctrlType;
        }

        public ControlType ControlType
        {
            get { return controlType; }
        }

    }
}
