/*
 * Stateless base for the items a PropertyGridType lists in Entries.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    internal abstract class PropertyGridEntryBase
    {
        protected PropertyGridEntryBase()
        {
        }
    }
}
