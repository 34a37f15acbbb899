namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;

    /// <summary>
    /// Switches for the display of a property
    /// </summary>
    [Flags]
    internal enum DisplaySwitches
    {
        /// <summary>
        /// ReadOnly is zero, so as a flag it can never be tested with a bitwise AND; only Hide sets
        /// a bit.
        /// </summary>
        ReadOnly = 0,
        Hide = 1,
    }
}
