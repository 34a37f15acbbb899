namespace torneTec.HostCoreServer.DataModelDisplay{
    /// <summary>
    /// A category of the adapter as its translator sees it: the layout id and the label,
    /// description and icon keys with their resources.
    /// </summary>
    public interface IAdapterCategory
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
