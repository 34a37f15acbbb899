/*
 * Control kinds a layout can assign to a displayed value; CustomActionButton and
 * CustomStringTextbox are set by their control subclasses' constructors.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    /// <summary>
    /// The type of a control
    /// </summary>
    internal enum ControlType
    {
        Default = 0,
        Textbox = 1,
        ListBox = 2,
        Checkbox = 3,
        RadioButton = 4,
        UpDownControl = 5,
        Trackbar = 6,
        MultilineTextbox = 7,
        CustomActionButton = 8,
        CustomStringTextbox = 9,
    }
}
