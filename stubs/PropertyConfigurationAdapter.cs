// Stand-in for the host's configurator data items (torneTec.Common.PropertyConfiguration.Adapter):
// tree nodes, categories and values hold what is set on them, lists are created empty; the source
// stand-in (AdapterPluginSource) holds what the host module hands the adapter.
using System;
using System.Collections.Generic;
using System.Drawing;
using torneTec.HostCoreServer;

namespace torneTec.Common.PropertyConfiguration.Adapter
{
    public enum ConfigurationStatus
    {
        NotConfigured,
        Configured,
        Unloading,
        Unloaded
    }

    public struct LayoutStruct
    {
        private readonly string fileName;
        private readonly string treeName;

        public LayoutStruct(string fileName, string treeName)
        {
            this.fileName = fileName;
            this.treeName = treeName;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string TreeName
        {
            get { return treeName; }
        }
    }

    /// <summary>
    /// The host module whose data model contexts and layouts the adapter shows.
    /// </summary>
    public interface IAdapterPlugin
    {
        bool CanConfigure(object selectedItem);
        void OnConfigurationStatusChanged(ConfigurationStatus status);
        string PreSelectionId { get; }
        bool TryGetPreSelectionId(object selectedItem, out string preSelectionId);
        IEnumerable<LayoutStruct> Layouts { get; }
        event EventHandler RefreshDisplay;
        IDictionary<string, IConsistentElement> Contexts { get; }
        string DisplayContext { get; }
        void OnPropertyShow(IWorkingValue workingValue);
        void OnPropertyHide(IWorkingValue workingValue);
    }

    public interface IDataItem
    {
    }

    public interface ITreeNodeItem : IDataItem
    {
        ITreeNodeItem Parent { get; set; }
        IList<ITreeNodeItem> TreeNodeItems { get; set; }
        IList<IPropertyNode> PropertyNodes { get; set; }
        bool Expanded { get; set; }
    }

    public interface IPropertyItem : IDataItem
    {
        string Name { get; }
        IDataItem Parent { get; set; }
    }

    public interface IPropertyNode : IPropertyItem
    {
        string DisplayName { get; }
        IList<IPropertyItem> PropertyItems { get; }
        bool Expanded { get; set; }
    }

    public interface IPropertyValue : IPropertyItem
    {
    }

    public class TreeNodeItem : ITreeNodeItem
    {
        public TreeNodeItem(string name)
        {
            Name = name;
            DisplayName = name;
            ImageIndex = -1;
            TreeNodeItems = new List<ITreeNodeItem>();
            PropertyNodes = new List<IPropertyNode>();
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int ImageIndex { get; set; }
        public int HelpId { get; set; }
        public IList<string> ContextMenuItems { get; set; }
        public ITreeNodeItem Parent { get; set; }
        public IList<ITreeNodeItem> TreeNodeItems { get; set; }
        public IList<IPropertyNode> PropertyNodes { get; set; }
        public bool Expanded { get; set; }
    }

    /// <summary>
    /// A tree node that the dialog does not show itself, only its children.
    /// </summary>
    public class VirtualTreeNodeItem : TreeNodeItem
    {
        public VirtualTreeNodeItem()
            : this(string.Empty)
        {
        }

        public VirtualTreeNodeItem(string name)
            : base(name)
        {
            Expanded = true;
        }
    }

    public class PropertyNode : IPropertyNode
    {
        private readonly List<IPropertyItem> propertyItems = new List<IPropertyItem>();

        public PropertyNode(string name)
        {
            Name = name;
            DisplayName = name;
            ImageIndex = -1;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int ImageIndex { get; set; }
        public int HelpId { get; set; }
        public bool Expanded { get; set; }
        public IDataItem Parent { get; set; }

        public IList<IPropertyItem> PropertyItems
        {
            get { return propertyItems; }
        }
    }

    public enum ModificationType
    {
        None,
        Valid,
        OldAndValid,
        UserModified,
        DependendModified
    }

    public class PropertyValue : IPropertyValue
    {
        public PropertyValue(string name, object value)
        {
            Name = name;
            DisplayName = name;
            Value = value;
            Enabled = true;
            ForeColor = Color.Black;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
        public string Unit { get; set; }
        public bool ReadOnly { get; set; }
        public bool Enabled { get; set; }
        public int HelpId { get; set; }
        public Color ForeColor { get; set; }
        public ModificationType Modified { get; set; }
        public IPropertyValueRange Range { get; set; }
        public torneTec.Common.PropertyConfiguration.Controls.IPropertyCtrl PropertyControl { get; set; }
        public DisplayValueFormatter DisplayValueFormat { get; set; }
        public IDataItem Parent { get; set; }
    }

    /// <summary>
    /// The host module's side: holds the layouts, contexts, preselection id and display context,
    /// records status changes and the properties reported shown or hidden, and raises
    /// RefreshDisplay on request.
    /// </summary>
    public class AdapterPluginSource : IAdapterPlugin
    {
        private readonly List<LayoutStruct> layouts = new List<LayoutStruct>();
        private readonly Dictionary<string, IConsistentElement> contexts = new Dictionary<string, IConsistentElement>();
        private readonly List<ConfigurationStatus> statusChanges = new List<ConfigurationStatus>();
        private readonly List<string> reports = new List<string>();

        public event EventHandler RefreshDisplay;

        public List<LayoutStruct> LayoutList
        {
            get { return layouts; }
        }

        public IEnumerable<LayoutStruct> Layouts
        {
            get { return layouts; }
        }

        public IDictionary<string, IConsistentElement> Contexts
        {
            get { return contexts; }
        }

        public string PreSelectionId { get; set; }
        public string DisplayContext { get; set; }

        /// <summary>The status changes the adapter reported, in order.</summary>
        public List<ConfigurationStatus> StatusChanges
        {
            get { return statusChanges; }
        }

        /// <summary>"show path" and "hide path" for each monitored property reported.</summary>
        public List<string> Reports
        {
            get { return reports; }
        }

        public bool CanConfigure(object selectedItem)
        {
            return contexts.Count > 0 && layouts.Count > 0;
        }

        public bool TryGetPreSelectionId(object selectedItem, out string preSelectionId)
        {
            preSelectionId = selectedItem as string;
            return preSelectionId != null;
        }

        public void OnConfigurationStatusChanged(ConfigurationStatus status)
        {
            statusChanges.Add(status);
            Console.WriteLine("[source] status " + status);
        }

        public void OnPropertyShow(IWorkingValue workingValue)
        {
            Report("show " + workingValue.GetPath(null));
        }

        public void OnPropertyHide(IWorkingValue workingValue)
        {
            Report("hide " + workingValue.GetPath(null));
        }

        /// <summary>Raises RefreshDisplay, as the host module does when its data changed.</summary>
        public void Refresh()
        {
            if (RefreshDisplay != null)
            {
                RefreshDisplay(this, EventArgs.Empty);
            }
        }

        private void Report(string text)
        {
            lock (reports)
            {
                reports.Add(text);
            }
            Console.WriteLine("[source] " + text);
        }
    }
}
