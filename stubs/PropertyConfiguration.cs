// Stand-in for the host's configurator (torneTec.Common.PropertyConfiguration): the adapter
// contract, the dialog's events and update arguments, value formats and ranges, and
// PropertyConfiguratorDialog, a plain dialog without a window that raises its events when a
// program acts for the user and prints what the adapter tells it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PropertyValueChangedEventArgs = torneTec.HostCoreServer.PropertyValueChangedEventArgs;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.HostCoreServer;

namespace torneTec.Common.PropertyConfiguration
{
    public interface IDataSourceAdapter : IDisposable
    {
        bool CanConfigure(object dataSource, object selectedItem);
        void BuildDataStructure(object dataSource, object selectedItem);
        bool Commit();
        ImageList Images { get; set; }
        void Initialize(IPropertyConfiguratorCallback propertyConfigurator);
        ITreeNodeItem RootNode { get; set; }
        ITreeNodeItem SelectedNode { get; set; }
    }

    /// <summary>
    /// Marks an adapter class with the type of data source it shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataSourceAdapterPluginAttribute : Attribute
    {
        public DataSourceAdapterPluginAttribute(Type dataSourceType)
        {
            DataSourceType = dataSourceType;
        }

        public Type DataSourceType { get; private set; }
    }

    public delegate bool PropertyChangeValidator(IPropertyValue propertyValue, object newValue);

    public delegate void PropertyValidationFailAction(IPropertyValue propertyValue, object invalidValue);

    public interface IPropertyConfiguratorCallback
    {
        event EventHandler<TreeNodeSelectionChangedEventArgs> TreeNodeSelectionChanged;
        event EventHandler<TreeNodeContextMenuClickedEventArgs> TreeNodeContextMenuClicked;
        event EventHandler<PropertySelectionChangedEventArgs> PropertySelectionChanged;
        event EventHandler<PropertyValueChangedEventArgs> PropertyValueChanged;
        event EventHandler<PropertyButtonClickedEventArgs> PropertyButtonClicked;
        event EventHandler<PropertyConfiguratorDialogClosingEventArgs> Closing;
        PropertyChangeValidator ValidatePropertyChangeHandler { get; set; }
        PropertyValidationFailAction PropertyValidationFailHandler { get; set; }
        string DialogTitle { get; set; }
        string HelpFile { get; set; }
        PropertyConfigurationInfoBar PropertyInfoBar { get; }
        void Refresh();
        void EnsureVisible(IDataItem item);
        void UpdatePropertyItems(PropertyItemChangedEventArgs[] changedItems);
        void UpdateTreeNodeItems(TreeNodeItemChangedEventArgs[] changedItems);
    }

    public class TreeNodeSelectionChangedEventArgs : EventArgs
    {
        public TreeNodeSelectionChangedEventArgs(ITreeNodeItem previous, ITreeNodeItem selected)
        {
            Previous = previous;
            Selected = selected;
        }

        public ITreeNodeItem Previous { get; private set; }
        public ITreeNodeItem Selected { get; private set; }
    }

    public class TreeNodeContextMenuClickedEventArgs : EventArgs
    {
        public TreeNodeContextMenuClickedEventArgs(ITreeNodeItem node, int menuIndex)
        {
            Node = node;
            MenuIndex = menuIndex;
        }

        public ITreeNodeItem Node { get; private set; }
        public int MenuIndex { get; private set; }
    }

    public class PropertySelectionChangedEventArgs : EventArgs
    {
        public PropertySelectionChangedEventArgs(IPropertyItem propertyItem)
        {
            PropertyItem = propertyItem;
        }

        public IPropertyItem PropertyItem { get; private set; }
    }

    public class PropertyButtonClickedEventArgs : EventArgs
    {
        public PropertyButtonClickedEventArgs(IPropertyValue property)
        {
            Property = property;
        }

        public IPropertyValue Property { get; private set; }
    }

    public class PropertyConfiguratorDialogClosingEventArgs : EventArgs
    {
        public PropertyConfiguratorDialogClosingEventArgs(DialogResult result)
        {
            Result = result;
        }

        public DialogResult Result { get; private set; }
        public bool Cancel { get; set; }
    }

    [Flags]
    public enum PropertyItemChangeStates
    {
        Changed = 1,
        ChangedName = 2,
        ChangedValue = 4,
        ReadOnly = 8
    }

    public class PropertyItemChangedEventArgs : EventArgs
    {
        public PropertyItemChangedEventArgs(IPropertyItem item, PropertyItemChangeStates changeStates)
        {
            Item = item;
            ChangeStates = changeStates;
        }

        public IPropertyItem Item { get; private set; }
        public PropertyItemChangeStates ChangeStates { get; private set; }
    }

    [Flags]
    public enum TreeNodeItemChangeState
    {
        ChangedImageIndex = 1,
        ChangedImageKey = 2,
        ChangedLongDescription = 4,
        ChangedShortDescription = 8
    }

    public class TreeNodeItemChangedEventArgs : EventArgs
    {
        public TreeNodeItemChangedEventArgs(ITreeNodeItem item, TreeNodeItemChangeState changeState)
        {
            Item = item;
            ChangeState = changeState;
        }

        public ITreeNodeItem Item { get; private set; }
        public TreeNodeItemChangeState ChangeState { get; private set; }
    }

    public interface IPropertyValueFilter
    {
        bool CanFilter(string stringValue);
        bool CanFilter(object value);
        object Filter(string stringValue);
        string Filter(object value);
    }

    /// <summary>
    /// How the dialog shows a value: the filter's text where it has one, else the value formatted
    /// with Format and FormatProvider.
    /// </summary>
    public class DisplayValueFormatter
    {
        private readonly IPropertyValueFilter filter;

        public DisplayValueFormatter(IPropertyValueFilter filter)
        {
            this.filter = filter;
        }

        public IFormatProvider FormatProvider { get; set; }
        public string Format { get; set; }

        public string FormatValue(object value)
        {
            if (filter != null && filter.CanFilter(value))
            {
                return filter.Filter(value);
            }
            IFormattable formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(Format, FormatProvider);
            }
            return Convert.ToString(value, FormatProvider);
        }
    }

    [Flags]
    public enum RangeBoundaries
    {
        Unbounded = 0,
        ExcludeMin = 1,
        ExcludeMax = 2
    }

    public interface IPropertyValueRange
    {
        RangeBoundaries Boundary { get; set; }
    }

    public class PropertyValueRange<T> : IPropertyValueRange
    {
        public PropertyValueRange(T minValue, T maxValue, T stepSize)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            StepSize = stepSize;
        }

        public T MinValue { get; private set; }
        public T MaxValue { get; private set; }
        public T StepSize { get; private set; }
        public RangeBoundaries Boundary { get; set; }

        public override string ToString()
        {
            return string.Format("{0}{1} .. {2}{3}",
                (Boundary & RangeBoundaries.ExcludeMin) != 0 ? "(" : "[", MinValue, MaxValue,
                (Boundary & RangeBoundaries.ExcludeMax) != 0 ? ")" : "]");
        }
    }

    /// <summary>
    /// The dialog without a window: it keeps title, help file and info bar, raises its events when
    /// a program acts for the user, and prints what the adapter tells it to Output.
    /// </summary>
    public class PropertyConfiguratorDialog : IPropertyConfiguratorCallback
    {
        private readonly PropertyConfigurationInfoBar infoBar = new PropertyConfigurationInfoBar();
        private IDataSourceAdapter adapter;
        private ITreeNodeItem selected;

        public PropertyConfiguratorDialog()
        {
            Output = Console.Out;
        }

        public event EventHandler<TreeNodeSelectionChangedEventArgs> TreeNodeSelectionChanged;
        public event EventHandler<TreeNodeContextMenuClickedEventArgs> TreeNodeContextMenuClicked;
        public event EventHandler<PropertySelectionChangedEventArgs> PropertySelectionChanged;
        public event EventHandler<PropertyValueChangedEventArgs> PropertyValueChanged;
        public event EventHandler<PropertyButtonClickedEventArgs> PropertyButtonClicked;
        public event EventHandler<PropertyConfiguratorDialogClosingEventArgs> Closing;

        public PropertyChangeValidator ValidatePropertyChangeHandler { get; set; }
        public PropertyValidationFailAction PropertyValidationFailHandler { get; set; }
        public string DialogTitle { get; set; }
        public string HelpFile { get; set; }
        public TextWriter Output { get; set; }

        public PropertyConfigurationInfoBar PropertyInfoBar
        {
            get { return infoBar; }
        }

        /// <summary>The root node the adapter built.</summary>
        public ITreeNodeItem Root
        {
            get { return adapter == null ? null : adapter.RootNode; }
        }

        /// <summary>The node the dialog shows.</summary>
        public ITreeNodeItem Selected
        {
            get { return selected; }
        }

        /// <summary>
        /// Opens the dialog as the host does: Initialize, BuildDataStructure, then selects the
        /// adapter's selected node or the root.
        /// </summary>
        public void Open(IDataSourceAdapter dataSourceAdapter, object dataSource, object selectedItem)
        {
            adapter = dataSourceAdapter;
            adapter.Initialize(this);
            adapter.BuildDataStructure(dataSource, selectedItem);
            Select(adapter.SelectedNode ?? adapter.RootNode);
        }

        public void Select(ITreeNodeItem node)
        {
            ITreeNodeItem previous = selected;
            selected = node;
            if (TreeNodeSelectionChanged != null)
            {
                TreeNodeSelectionChanged(this, new TreeNodeSelectionChangedEventArgs(previous, node));
            }
        }

        public void SelectProperty(IPropertyItem item)
        {
            if (PropertySelectionChanged != null)
            {
                PropertySelectionChanged(this, new PropertySelectionChangedEventArgs(item));
            }
        }

        /// <summary>
        /// An edit in the grid: a read-only or disabled value cannot be edited; else the validator
        /// decides, an accepted value raises PropertyValueChanged, a refused one calls the fail handler.
        /// </summary>
        public bool Edit(IPropertyValue property, object newValue)
        {
            if (!Editable(property))
            {
                return false;
            }
            if (ValidatePropertyChangeHandler != null && !ValidatePropertyChangeHandler(property, newValue))
            {
                if (PropertyValidationFailHandler != null)
                {
                    PropertyValidationFailHandler(property, newValue);
                }
                return false;
            }
            PropertyValue value = property as PropertyValue;
            if (value != null)
            {
                value.Value = newValue;
            }
            if (PropertyValueChanged != null)
            {
                PropertyValueChanged(this, new PropertyValueChangedEventArgs(property));
            }
            return true;
        }

        /// <summary>A click on a value's button; false when the value is read-only or disabled.</summary>
        public bool ClickButton(IPropertyValue property)
        {
            if (!Editable(property))
            {
                return false;
            }
            if (PropertyButtonClicked != null)
            {
                PropertyButtonClicked(this, new PropertyButtonClickedEventArgs(property));
            }
            return true;
        }

        private static bool Editable(IPropertyValue property)
        {
            PropertyValue value = property as PropertyValue;
            return value == null || (!value.ReadOnly && value.Enabled);
        }

        public void ClickContextMenu(ITreeNodeItem node, int menuIndex)
        {
            if (TreeNodeContextMenuClicked != null)
            {
                TreeNodeContextMenuClicked(this, new TreeNodeContextMenuClickedEventArgs(node, menuIndex));
            }
        }

        /// <summary>Raises Closing; true when the dialog may close.</summary>
        public bool Close(DialogResult result)
        {
            PropertyConfiguratorDialogClosingEventArgs args = new PropertyConfiguratorDialogClosingEventArgs(result);
            if (Closing != null)
            {
                Closing(this, args);
            }
            return !args.Cancel;
        }

        /// <summary>
        /// Shows the adapter's tree again, with the node the adapter selected (once the dialog is
        /// open).
        /// </summary>
        public void Refresh()
        {
            Output.WriteLine("[dialog] Refresh");
            if (adapter != null && adapter.SelectedNode != null)
            {
                selected = adapter.SelectedNode;
            }
        }

        public void EnsureVisible(IDataItem item)
        {
            Output.WriteLine("[dialog] EnsureVisible " + NameOf(item));
        }

        public void UpdatePropertyItems(PropertyItemChangedEventArgs[] changedItems)
        {
            foreach (PropertyItemChangedEventArgs args in changedItems)
            {
                Output.WriteLine("[dialog] UpdatePropertyItems " + NameOf(args.Item) + " (" + args.ChangeStates + ")");
            }
        }

        public void UpdateTreeNodeItems(TreeNodeItemChangedEventArgs[] changedItems)
        {
            foreach (TreeNodeItemChangedEventArgs args in changedItems)
            {
                Output.WriteLine("[dialog] UpdateTreeNodeItems " + NameOf(args.Item));
            }
        }

        private static string NameOf(object item)
        {
            TreeNodeItem node = item as TreeNodeItem;
            if (node != null)
            {
                return node.DisplayName;
            }
            PropertyNode category = item as PropertyNode;
            if (category != null)
            {
                return category.DisplayName;
            }
            PropertyValue value = item as PropertyValue;
            if (value != null)
            {
                return value.DisplayName + " = " + value.Value;
            }
            return Convert.ToString(item);
        }
    }
}
