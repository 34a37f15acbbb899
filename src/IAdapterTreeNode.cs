namespace torneTec.HostCoreServer.DataModelDisplay{
    /// <summary>
    /// A tree node of the adapter as its translator sees it: the layout id and the label,
    /// description and icon keys with their resources.
    /// </summary>
    public interface IAdapterTreeNode
    {
        string LayoutId { get; }

        string Label { get; }

        string LabelResource { get; }

        string Description { get; }

        string DescriptionResource { get; }

        string IconName { get; }

        string IconResource { get; }
    }
}
