/*
 * Stateless base shared by TreeItemType and TreeTypeRef, used as tree roots and sub-items.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    internal abstract class TreeEntryBase
    {
        protected TreeEntryBase()
        {
        }
    }
}
