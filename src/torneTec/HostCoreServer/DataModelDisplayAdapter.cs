using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using torneTec.HostCoreServer.DataModel;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.HostCoreServer.DataModelDisplay.Messages;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer.Translation;
using torneTec.Common.PropertyConfiguration;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.Common.PropertyConfiguration.Controls;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using Control = torneTec.HostCoreServer.DataModelDisplay.Xml.Control;

namespace torneTec.HostCoreServer
{
	/// <summary>
	/// The class implements a DataModelDisplay-Adapter to display HCS-data model elements
	/// in the HCS Configurator.
	/// </summary>
	/// <remarks>
	/// <para>
	/// DataModelDisplayAdapter itself (the implementation of the DataModelDisplayAdapter module)
	/// is a <see cref="IPropertyConfiguratorCallback">IPropertyConfiguratorCallback</see> implementation.
	/// It handles the following parts:
	/// - the adapter module registration for HCS Configurator
	/// - building the sources datastructure from a layout file for the HCS Configurator
	/// - the check and commit on data model elements contained in the source data structure
	/// </para>
	/// 
	/// <para>
	/// All additional data which is needed for the HCS Configurator is allocated in three
	/// helper classes:
	/// - the <see cref="ImageList">ImageList</see> represents the icons for the trees and tree nodes
	///   which are defined in the layout file with the &lt;Icon&gt; tag
	/// - the <see cref="Layout">Layout</see> represents the parsed information of the layout file
	///   with all references
	/// - the <see cref="DataModelPropertyConnector">DataModelPropertyConnector</see> represents
	///   handles the data model hooking mechanism which updates a display of data model elements
	///   if a data model element is changed
	/// - the <see cref="VariableManager">VariableManager</see> controls the value substitution of
	///   variables in strings
	/// - the <see cref="PropertyCheckResultRetriever">check result (significance) retriever</see>
	/// </para>
	/// 
	/// <para>
	/// The building of the source data structure is done in <see cref="CreateSourceDataStructure"/>
	/// which is called in <see cref="BuildDataStructure"/>. The HCS Configurator will call BuildDataStructure
	/// to ask the adapter if there are changes at the source data structure. The building of the
	/// source data structure requires a small layout parser which is implemented in
	/// <see cref="LayoutParser">LayoutParser</see>. The function of layout parser is to
	/// read and validate (if necessary) a given xml layout file. The xml layout file must conform
	/// to the torneTec.HostCoreServer.DataModelDisplay.xsd xml schema. During the reading
	/// process references are resolved. The layout parser will produce a set of structure
	/// which is compatible with the source data structure defined in the HCS Configurator.
	/// In this set of parsed structures:
	/// - the root node is stored in <see cref="RootNode"/>
	/// - all additional display data items, also resolved from the xml layout file (and stored in
	///   <see cref="Layout">Layout</see>), are created.
	///   (Resolving data model references will be done momentarily to the layout parser.)
	/// </para>
	/// 
	/// <para>
	/// The check and commit on data model elements is through-and-through with the HCS Configurator
	/// and its associations with working and consistent elements. A working element represents an
	/// instance of a consistent element during a configuration process (and it contains the check
	/// and commit functionality too).
	/// In the context of the <see cref="CreateSourceDataStructure"/>-function a consistent element
	/// is assigned to a StartupCommand which is actually the HCS Configurator itself,
	/// so that the consistent element is the data model element of the active simulation in HCS.
	/// The execution of <see cref="Commit"/> now ensures that the consistent element's state is
	/// changed by the associated working element.
	/// </para>
	/// 
	/// <para>
	/// To ensure that the sequence of function calls between source, HCS Configurator and DataModelDisplayAdapter
	/// are working correctly, DataModelDisplay provides an own FSM which is defined by
	/// <see cref="ConfigurationStatus">ConfigurationStatus</see> and constrained by following rules:
	/// - Update: <see cref="ConfigurationStatus.NotConfigured"/> -> <see cref="ConfigurationStatus.Configured"/>
	///   If all conditions are met, and therefore no missing sources exist, the adapter is able
	///   to build or modify a properly data structure.
	/// - Commit: <see cref="ConfigurationStatus.Configured"/> -> <see cref="ConfigurationStatus.Commited"/>
	///   only if the Configurator shall write configuration data to the target. Note that commit
	///   always includes an update.
	/// </para>
	/// 
	/// <para>
	/// The usage of the DataModelDisplayAdapter inside an other context than HCS will not provide
	/// a working configuration process.
	/// </para>
    /// </remarks>
    [DataSourceAdapterPluginAttribute(typeof(IAdapterPlugin))]
	public class DataModelDisplayAdapter: IDataSourceAdapter
    {
        #region Constant values

        /// <summary>
        /// Flag for the HCS-Messagehandler-Controller that says categories shall not be added to the
        /// data model when they are empty.
        /// </summary>
        private const bool PRUNE_EMPTY_CATEGORIES = true;

        /// <summary>
        /// Flag for the HCS-Messagehandler-Controller that says tree items shall not be added to the
        /// data model when they are empty.
        /// </summary>
        private const bool PRUNE_EMPTY_TREEITEMS = true;

        /// <summary>
        /// Defines the HCS message main number of this module.
        /// </summary>
        internal const int MainModuleNumber = 211;

        /// <summary>
        /// Defines the HCS message sub module number of this module.
        /// </summary>
        internal const int SubModuleNumber = 41;

        /// <summary>
        /// Defines the HCS module name of this module.
        /// </summary>
        internal const string ModuleName = "Display Adapter";

        /// <summary>
        /// Specifies the key for any DataModelDisplayAdapter specific tag property bag entries which
        /// are related to translation mappings.
        /// </summary>
        internal const string DisplayCoreValueTranslationTagKey = "DisplayCoreValueTranslation";

        /// <summary>
        /// Specifies the key for any DataModelDisplayAdapter specific tag property bag entries which
        /// relate to parsing errors for user input.
        /// </summary>
        internal const string FormatErrorMessageTagKey = "FormatErrorMessage";

        /// <summary>
        /// Specifies the start tag of a display adapter link.
        /// </summary>
        private const string ADAPTER_LINK_PREFIX = "<DisplayAdapterLink";

        /// <summary>
        /// Specifies the context attribute of a display adapter link.
        /// </summary>
        private const string CONTEXT_ATTRIBUTE = "context=";

        /// <summary>
        /// Specifies the path attribute of a display adapter link.
        /// </summary>
        private const string PATH_ATTRIBUTE = "path=";

        #endregion

        private IAdapterPlugin source;
		private string preSelectId;
		private string displayTree;
		private XmlLayout layout;
		private VariableManager variableManager;
		private ImageList imageList;
		private Dictionary<string, IWorkingElement> workingContexts;
		private DataModelPropertyConnector dmPropertyConnector;
		private IPropertyConfiguratorCallback propertyConfigurator;
        private ITreeNodeItem rootNode;
        private ITreeNodeItem selectedNode;
        private bool enableInfoBar;
		private bool configurationValid = true;
		private ITranslationContext translation;
		private IFormatProvider formatProvider;
		private IWorkingValue validationValue;
        private bool refreshRequested;
        private Dictionary<string, ModificationType> modifications;
        private AdapterPropertyValue highlightedProperty;
        private AdapterPropertyValue selectedProperty;
        private IMessageHandler messageHandler;

        /// <summary>
        /// Gets the dialog layout.
        /// </summary>
        internal XmlLayout Layout
        {
            get
            {
                return layout;
            }
        }

        /// <summary>
        /// Gets the variable manager.
        /// </summary>
        internal VariableManager VariableManager
        {
            get
            {
                return variableManager;
            }
        }

        /// <summary>
        /// Gets the translation context.
        /// </summary>
        internal ITranslationContext TranslationContext
        {
            get
            {
                return translation;
            }
        }

        /// <summary>
        /// Gets the property configurator callback.
        /// </summary>
        internal IPropertyConfiguratorCallback PropertyConfigurator
        {
            get
            {
                return propertyConfigurator;
            }
        }

        /// <summary>
        /// Gets the working value for which validation is currently in progress or null if no
        /// validation is in progress.
        /// </summary>
        internal IWorkingValue ValidationValue
        {
            get
            {
                return validationValue;
            }
        }

        /// <summary>
        /// Re-evaluates the dialog title string and applies the result as dialog title.
        /// </summary>
        internal void RefreshDialogTitle()
        {
            if (layout.DialogTitle != null)
            {
                // The order is data model substitution, then translation with the title's
                // resource, then the title's own variables. The title is set only when the text
                // changed.
                string title = ResolveComplexDataModelString(layout.DialogTitle);
                title = (string)translation.Translate(title, TranslatableProperty.Value, layout.DialogTitle.Resource);
                title = ResolveString(title, layout.DialogTitle.Variables);

                if (title != propertyConfigurator.DialogTitle)
                {
                    // The title changed. Apply the new title...
                    propertyConfigurator.DialogTitle = title;
                }
            }
        }

        #region IDataSourceAdapter Members

        /// <summary>
        /// <see cref="IDataSourceAdapter.CanConfigure">IDataSourceAdapter.CanConfigure</see>
        /// </summary>
        public bool CanConfigure(object dataSource, object selectedItem)
        {
            return ((IAdapterPlugin)dataSource).CanConfigure(selectedItem);
        }

        /// <summary>
        /// <see cref="IDataSourceAdapter.BuildDataStructure">IDataSourceAdapter.BuildDataStructure</see>
        /// </summary>
        public void BuildDataStructure(object dataSource, object selectedItem)
        {
            // The status is reset to NotConfigured at the start of every build. Only a successful
            // Commit sets it to Configured.
            source = (IAdapterPlugin)dataSource;
            source.OnConfigurationStatusChanged(ConfigurationStatus.NotConfigured);
			preSelectId = source.PreSelectionId;

            if (selectedItem != null)
            {
                IAdapterPlugin selectedAdapterPlugin = selectedItem as IAdapterPlugin;

                if (selectedAdapterPlugin == null)
                {
                    // A selected item that is not itself a plug-in is mapped to a preselection id
                    // by the source. If that mapping fails, the source's default id is used.
                    if (!source.TryGetPreSelectionId(selectedItem, out preSelectId))
                    {
                        preSelectId = source.PreSelectionId;
                    }
                }
                else
                {
                    preSelectId = selectedAdapterPlugin.PreSelectionId;
                }
            }

            // Try to open all source layouts until we find an applicable one.
            foreach (LayoutStruct layoutStruct in source.Layouts)
            {
                if (displayTree != null)
                {
                    break;
                }

                try
                {
                    // Parse the layout file.
                    LayoutParser layoutParser = new LayoutParser(layoutStruct.FileName);
                    layout = layoutParser.Parse();

                    // Store informations so that we can access them later...
                    displayTree = layoutStruct.TreeName;

                    // The refresh handler is added only for the layout that was accepted, because
                    // the loop stops after the first success. Dispose removes it only under the
                    // same condition.
                    if (layout.UseRefreshEvents)
                    {
                        source.RefreshDisplay += OnRefreshDisplay;
                    }
                }
                catch (InvalidLayoutException)
                {
                    // An invalid layout leaves displayTree null, so the next layout in the list is
                    // tried. The layout field may still hold a value from an earlier attempt.
                    displayTree = null;
                }
            }

            // One working copy is made per source context, keyed by the context name. Layout data
            // model sources refer to these keys. A second context with the same key makes
            // Dictionary.Add throw.
            foreach (KeyValuePair<string, IConsistentElement> entry in source.Contexts)
            {
                WorkingElement workingElement = null;
                IProxyManager proxyMgr = ProxyManagerBase.GetProxy(entry.Value);

                if (proxyMgr != null)
                {
                    workingElement = proxyMgr.CreateWorking() as WorkingElement;
                    // Proxied contexts get a WorkingElement whose manager is registered back with
                    // the proxy. Without a proxy, a plain working copy is created and no proxy
                    // events are wired.
                    proxyMgr.SetWorkingManager(workingElement.Manager, workingElement.Guid);
                    this.workingContexts.Add(entry.Key, workingElement);

                    if ((layout != null) && layout.UseProxyEvents)
                    {
                        proxyMgr.WorkingUpdated += OnRefreshDisplay;
                    }
                }
                else
                {
                    this.workingContexts.Add(entry.Key, entry.Value.CreateWorking());
                }
            }

				// Create data structure.
			try
			{
				// Any failure while building the dialog is reported to the host, the root node is
				// cleared, and the error is rethrown wrapped. The configurator is never handed a
				// half-built tree.
				this.CreateDialog(this.layout);
			}
			catch (Exception oException)
			{
				// Inform the Host Core Server about this error.
				WriteMessage(new DialogCreationError());

					// Clear the tree node.
				this.rootNode = null;

				// Rethrow the error wrapped for the caller.
				throw new Exception("Error during property creation", oException);
			}
        }

        /// <summary>
        /// <see cref="IDataSourceAdapter.Commit">IDataSourceAdapter.Commit</see>
        /// </summary>
        public bool Commit()
        {
            #region Check

					// Check all working elements.
			CheckResultCode checkCode = CheckResultCode.Ok;
            List<CheckResult> checkResults = new List<CheckResult>();

            foreach (IWorkingElement workingElement in workingContexts.Values)
            {
                CheckResultCode code;

					// If the layout specifies it, the elements are checked in "ForcedCheck"-mode...
                if (layout.ForcedCheckMode)
                {
                    code = workingElement.ForcedCheck();
                }

					// ...if not, they are checked in regular mode.
                else
                {
                    code = workingElement.Check();
                }

					// Compute the overall-status of the check.
                checkCode = (code > checkCode) ? code : checkCode;

					// Collect any check results for later display.
                if (workingElement.LastCheckResult != null)
                {
                    checkResults.AddRange(workingElement.LastCheckResult);
                }
            }
            #endregion

            #region Commit / Error-Handling

            // The overall code is the highest code of all elements. Commit goes ahead only when no
            // element reports worse than OkWithWarnings. For example, Ok, OkWithWarnings and Ok
            // together still commit.
            if (checkCode <= CheckResultCode.OkWithWarnings)
            {
                    // Things are OK, let's commit!
                configurationValid = true;
                foreach (IWorkingElement workingElement in workingContexts.Values)
                {
                    // For each element the order is SimpleCommit, then MetaCommit, then the
                    // proxy's UpdateConsistent. Settings tied to the meta commit therefore reach
                    // the consistent element last.
                    workingElement.SimpleCommit();
                    workingElement.MetaCommit();

                        // There might be configuration settings hooked to the Meta-Commit procedure. Let's
                        // make sure they are updated...
                    IProxyManager proxyMgr = ProxyManagerBase.GetProxy(workingElement);
                    if (proxyMgr != null)
                    {
                        proxyMgr.UpdateConsistent();
                    }
                }

                source.OnConfigurationStatusChanged(ConfigurationStatus.Configured);
                // After a successful commit no edit counts as pending any more, so rebuilt
                // properties no longer show a modified state.
                modifications.Clear();
                return true;
            }

				// The configuration is invalid, but the user might want to save even in this case so let's
				// keep this in mind.
			configurationValid = false;

            // Show a modeless error message if necessary.
            this.CreateModalDialog(checkResults);

            #endregion

            return false;
        }

        /// <summary>
        /// <see cref="IDataSourceAdapter.Images">IDataSourceAdapter.Images</see>
        /// </summary>
        public ImageList Images
        {
            get
            {
                return imageList;
            }

            set
            {
                imageList = value;
            }
        }
    	#endregion

        #region IAdapter members

        /// <summary>
        /// <see cref="torneTec.Common.PropertyConfiguration.PropertyConfiguratorAdapter.PropertyConfiguratorAdapter.Initialize">PropertyConfiguratorAdapter.Initialize</see>
        /// </summary>
        public void Initialize(IPropertyConfiguratorCallback propertyConfigurator)
		{
            translation = TranslatorFactory.CreateTranslationContext(Thread.CurrentThread.CurrentUICulture.Name);
			formatProvider = Thread.CurrentThread.CurrentUICulture;
			this.propertyConfigurator = propertyConfigurator;
            workingContexts = new Dictionary<string, IWorkingElement>();
            this.propertyConfigurator.TreeNodeSelectionChanged += new EventHandler<TreeNodeSelectionChangedEventArgs>(OnTreeSelectionChanged);
            this.propertyConfigurator.TreeNodeContextMenuClicked += new EventHandler<TreeNodeContextMenuClickedEventArgs>(OnContextMenuClicked);
            this.propertyConfigurator.PropertySelectionChanged += new EventHandler<PropertySelectionChangedEventArgs>(OnPropertySelectionChanged);
            this.propertyConfigurator.PropertyValueChanged += new EventHandler<PropertyValueChangedEventArgs>(OnAcceptUserInput);
            this.propertyConfigurator.ValidatePropertyChangeHandler = new PropertyChangeValidator(OnValidateUserInput);
            this.propertyConfigurator.PropertyValidationFailHandler = new PropertyValidationFailAction(OnUserInputValidationFailed);
            this.propertyConfigurator.PropertyButtonClicked += new EventHandler<PropertyButtonClickedEventArgs>(OnPropertyButtonClicked);
            this.propertyConfigurator.Closing += new EventHandler<PropertyConfiguratorDialogClosingEventArgs>(OnConfigurationDialogClose);
            dmPropertyConnector = new DataModelPropertyConnector(this);
            variableManager = new VariableManager(this);
            modifications = new Dictionary<string, ModificationType>();
            messageHandler = MessageHandlerFactory.CreateMessageHandler(MainModuleNumber, SubModuleNumber, ModuleName);
		}

        /// <summary>
        /// <see cref="torneTec.Common.PropertyConfiguration.IDataSourceAdapter.RootNode">DataSourceAdapter.RootNode</see>
        /// </summary>
        /// <remarks>
        /// The <i>RootNode</i> is used by the HCS Configurator to get the data source of
        /// the configuration it should display in the interface.
        /// </remarks>
        public ITreeNodeItem RootNode
        {
            get
            {
                return rootNode;
            }

            set
            {
                rootNode = value;
            }
        }

        /// <summary>
        /// <see cref="torneTec.Common.PropertyConfiguration.IDataSourceAdapter.SelectedNode">DataSourceAdapter.SelectedNode</see>
        /// </summary>
        public ITreeNodeItem SelectedNode
        {
            get { return selectedNode; }
            set { selectedNode = value; }
        }

        #endregion

        #region GUI-configuration methods

        /// <summary>
        /// Creates a dialog for all trees defined in the wrapping file.
        /// </summary>
        private void CreateDialog(XmlLayout layout)
        {
            if (layout == null)
            {
		       throw new ArgumentException("layout");
            }

            // Create the property structure for the configurator.
            rootNode = CreatePropertyStructure(displayTree);
			// The preselection id has been used once, during the first structure build. Clearing
			// it stops later rebuilds in OnRefreshDisplay from moving the selection back to the
			// preselected node.
			preSelectId = null;

            // The dialog title.  Localized using the string translation from above.
			if (layout.DialogTitle != null)
			{
				string title = ResolveComplexDataModelString(layout.DialogTitle);
				title = (string)translation.Translate(title, TranslatableProperty.Value, layout.DialogTitle.Resource);
				title = ResolveString(title, layout.DialogTitle.Variables);
				propertyConfigurator.DialogTitle = title;
			}

			// Specify where help page will be stored.
            if (layout.HelpFileName != null)
            {
                propertyConfigurator.HelpFile = ResolveComplexDataModelString(layout.HelpFileName);
            }

            // enableInfoBar is set by SetInfoBarItems while the property structure is built, so
            // this check must come after CreatePropertyStructure. One hidden placeholder item is
            // added so the bar exists before any property is selected.
            if (enableInfoBar)
            {
                propertyConfigurator.PropertyInfoBar.AddItem(new PropertyConfigurationInfoBarItem(string.Empty));
                propertyConfigurator.PropertyInfoBar.InfoBarItems[0].Visible = false;
                propertyConfigurator.PropertyInfoBar.Visible = true;
            }
        }

        /// <summary>
        /// Dispose all ressources that are used by this adapter.
        /// </summary>
        public void Dispose()
        {
            // Connector registrations and the proxy and source event handlers are removed under
            // the same layout conditions that added them in BuildDataStructure.
            dmPropertyConnector.DeregisterAll();
            foreach (IWorkingElement workingElement in workingContexts.Values)
            {
                IProxyManager proxyMgr = ProxyManagerBase.GetProxy(workingElement);
                if (proxyMgr != null && layout != null && layout.UseProxyEvents)
                {
                    proxyMgr.WorkingUpdated -= OnRefreshDisplay;
                }
            }

            if (layout != null && layout.UseRefreshEvents)
            {
                source.RefreshDisplay -= OnRefreshDisplay;
            }

            // Monitored properties on the currently selected node are reported hidden on a pool
            // thread when the adapter is disposed.
            if (selectedNode != null)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o)
                {
                    List<IPropertyItem> propertyItems = new List<IPropertyItem>();

                    foreach (IPropertyNode node in selectedNode.PropertyNodes)
                    {
                        propertyItems.Add(node);
                    }

                    UpdateVisibility(propertyItems, false);
                }));
            }

            if (propertyConfigurator != null)
            {
                propertyConfigurator.TreeNodeSelectionChanged -= new EventHandler<TreeNodeSelectionChangedEventArgs>(OnTreeSelectionChanged);
                propertyConfigurator.TreeNodeContextMenuClicked -= new EventHandler<TreeNodeContextMenuClickedEventArgs>(OnContextMenuClicked);
                propertyConfigurator.PropertySelectionChanged -= new EventHandler<PropertySelectionChangedEventArgs>(OnPropertySelectionChanged);
                propertyConfigurator.PropertyValueChanged -= new EventHandler<PropertyValueChangedEventArgs>(OnAcceptUserInput);
                propertyConfigurator.PropertyValidationFailHandler = null;
                propertyConfigurator.ValidatePropertyChangeHandler = null;
                propertyConfigurator.PropertyButtonClicked -= new EventHandler<PropertyButtonClickedEventArgs>(OnPropertyButtonClicked);
                propertyConfigurator.Closing -= new EventHandler<PropertyConfiguratorDialogClosingEventArgs>(OnConfigurationDialogClose);
            }

            if (imageList != null)
            {
                imageList.Dispose();
            }
        }
        #endregion

        #region methods about displaying a dialog

        /// <summary>
        /// This will return the wished working element in the according context
        /// </summary>
        /// <param name="dataModelSource">The data model source that should be updated with data model elements</param>
        /// <param name="varManager">The instance of the used VariableManager</param>
        /// <returns>The matching working element, or null or not found</returns>
        internal IWorkingElement GetWorkingElement(DataModelSource dataModelSource, VariableManager varManager)
        {
            // The context key is used as given. Only the path gets variable substitution and
            // trimming.
            string contextKey = dataModelSource.Context;
            string path = TrimPath(varManager.SubstituteVariables(dataModelSource.Path));

            IWorkingElement context;
            if (!workingContexts.TryGetValue(contextKey, out context))
            {
                // Wished context not found, return null.
                return null;
            }

            // This assumes every context root is an IWorkingNode.
            IWorkingNode parentNode = context as IWorkingNode;
            // An empty path, after trimming, addresses the context root itself. For example, ".\"
            // trims to "", so the whole context is returned.
            if (!string.IsNullOrEmpty(path))
            {
                // The path is not relativ, so we need to search the first specified node...
                IWorkingElement workingElement;
                if (!parentNode.TryGetElement(path, out workingElement))
                {
                    // Wished data model element not found, return null.
                    return null;
                }

                return workingElement;
            }

            return parentNode;
        }

        /// <summary>
        /// Trimes the given path.
        /// </summary>
        /// <param name="path">The path to trim.</param>
        /// <returns>A clean path.</returns>
        /// <remarks>Doubled backslashes are shortened, leading dots are erased.</remarks>
        internal static string TrimPath(string path)
        {
            // Make sure the paths don't have double backslashes.
            while (path.Contains(@"\\"))
            {
                path = path.Replace(@"\\", @"\");
            }

            // Convert ".\" to "".
            if (path.IndexOf(@".\") == 0)
            {
                path = path.Substring(2);
            }

            // Make sure paths don't end in backslash.
            if (!string.IsNullOrEmpty(path) && path.LastIndexOf(@"\") == path.Length - 1)
            {
                path = path.Substring(0, path.Length - 1);
            }

            return path;
        }

		/// <summary>
		/// Loads the necessary image and returns the index.
		/// </summary>
		/// <param name="entity">The entity to create a display image for.</param>
        /// <returns>The index of the image in this adapter's image list.</returns>
		internal int LoadImageAndGetIndex(object entity)
		{
            // Only property nodes and tree node items carry an icon key here. Anything else is a
            // caller error.
            if (!(entity is AdapterPropertyNode) && !(entity is TreeNodeItem))
            {
                throw new ArgumentException("Entity must be of type 'AdapterPropertyNode' or 'TreeNodeItem'.");
            }

			// Create the image list on demand.
			if (imageList == null)
			{
				imageList = new ImageList();
				imageList.TransparentColor = Color.Transparent;
                imageList.ColorDepth = ColorDepth.Depth32Bit;
			}

            string imageKey = null;
            if (entity is AdapterPropertyNode)
            {
                AdapterPropertyNode propertyNode = entity as AdapterPropertyNode;
                if (!string.IsNullOrEmpty(propertyNode.IconKey))
                {
                    imageKey = propertyNode.IconKey;
                }
            }
            else if (entity is AdapterTreeNodeItem)
            {
                AdapterTreeNodeItem treeNodeItem = entity as AdapterTreeNodeItem;
                if (!string.IsNullOrEmpty(treeNodeItem.IconKey))
                {
                    imageKey = treeNodeItem.IconKey;
                }
            }

            int index = -1;

            // Check whether we already have an image with the current uri...
            if (imageList.Images.ContainsKey(imageKey))
            {
                return imageList.Images.IndexOfKey(imageKey);
            }

			// The translator may return an Image or an Icon. Each kind is added to the list in its
			// own way, and both are registered under the icon key.
			object result = translation.Translate(entity, TranslatableProperty.Media, layout.TranslationDomain);

				// Did we retrieve an image object?
			Image bitmap = result as Image;
			if (bitmap != null)
			{
                index = imageList.Images.Add(bitmap, Color.Transparent);
                imageList.Images.SetKeyName(index, imageKey);
                return index;
            }

				// If it is an icon...
			Icon icon = result as Icon;
			if (icon != null)
			{
				imageList.Images.Add(icon);
                index = imageList.Images.Count - 1;
                imageList.Images.SetKeyName(index, imageKey);
                return index;
            }

			// Neither an icon nor a bitmap has been returned. Apparently an error occurred.
            return index;
		}

        /// <summary>
        /// Checks whether the given object is a generic colleciton.
        /// </summary>
        /// <param name="value">Object to check.</param>
        /// <returns>True if the given object is a generic collection. False otherwise.</returns>
        internal static bool IsGenericCollection(Object value)
        {
            // Example like: System.Collections.Generic.List`1[System.Single]

					// The object is not a generic type so it can't be a collection.
            if ((value is IEnumerable) == false ||
                value.GetType().IsGenericType == false)
            {
                return false;
            }

				// Determine the inner type of the generic collection.
            Type innerType = value.GetType().GetGenericArguments()[0];

				// Make sure that the object is a list of T, not just any list.
            if (typeof(ICollection<>).MakeGenericType(innerType).IsInstanceOfType(value) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Submits the given message to the HCS messaging architecture. In other words, it
        /// displays the given message as either a modeless or modal message dialog.
        /// </summary>
        /// <param name="message"></param>
        internal static void WriteMessage(BaseMessage message)
        {
            using (MessageWrapper wrapper = new MessageWrapper(MainModuleNumber, SubModuleNumber, ModuleName))
            {
                wrapper.Submit(message);
            }
        }

        /// <summary>
        /// Gets the parent AdapterTreeNodeItem given an IDataItem.
        /// </summary>
        /// <param name="item">The IDataItem to find a parent node for.</param>
        /// <returns>The AdapterTreeNodeItem that is the parent or null if no parent could be found.</returns>
        internal static AdapterTreeNodeItem GetParentTreeNodeItem(IDataItem item)
        {
            IPropertyItem propertyItem = item as IPropertyItem;

            if (propertyItem != null)
            {
                if (propertyItem.Parent != null)
                {
                    AdapterTreeNodeItem parentTreeNode = propertyItem.Parent as AdapterTreeNodeItem;

                    if (parentTreeNode != null)
                    {
                        return parentTreeNode;
                    }
                    else
                    {
                        return GetParentTreeNodeItem(propertyItem.Parent);
                    }
                }
            }

            ITreeNodeItem treeItem = item as ITreeNodeItem;

            if (treeItem != null)
            {
                return treeItem.Parent as AdapterTreeNodeItem;
            }

            return null;
        }

        /// <summary>
        /// Gets an identifier for a given tree node.
        /// </summary>
        /// <param name="treeNodeItem">The tree node to create the id for.</param>
        /// <returns>The gathered id.</returns>
        internal static string GetTreeNodeId(AdapterTreeNodeItem treeNodeItem)
        {
            AdapterTreeNodeItem parent = treeNodeItem.Parent as AdapterTreeNodeItem;

            if (parent != null)
            {
                // Example: a node with id "Leaf" under "Child" under root "Root" gets
                // "Root_Child_Leaf". Nodes built from the same layout entry in different
                // iterations share this id, so callers also compare dependencies.
                return GetTreeNodeId(parent) + "_" + treeNodeItem.XmlDefinition.Id;
            }

            return treeNodeItem.XmlDefinition.Id;
        }

        /// <summary>
        /// Matches treeNodeItem with reference.
        /// </summary>
        /// <param name="treeNodeItem">The tree node to match.</param>
        /// <param name="reference">The reference to compare with.</param>
        /// <returns></returns>
        internal static AdapterTreeNodeItem FindMatch(ITreeNodeItem treeNodeItem, AdapterTreeNodeItem reference)
        {
            string id = GetTreeNodeId(reference);
            AdapterTreeNodeItem adapterTreeNodeItem = treeNodeItem as AdapterTreeNodeItem;

            // Depth-first search. The first node whose id chain and dependencies match is
            // returned. Null means no match anywhere in this subtree. A virtual root only holds
            // the nodes to search.
            if (adapterTreeNodeItem != null && GetTreeNodeId(adapterTreeNodeItem) == id &&
                AdapterTreeNodeItem.DependenciesMatch(reference.Dependencies, adapterTreeNodeItem.Dependencies))
            {
                return adapterTreeNodeItem;
            }

            foreach (ITreeNodeItem item in treeNodeItem.TreeNodeItems)
            {
                AdapterTreeNodeItem candidate = FindMatch(item, reference);
                if (candidate != null)
                {
                    return candidate;
                }
            }

            return null;
        }
        #endregion

        #region Events

        /// <summary>
        /// Called if a refresh for the displayed comfiguration is triggered.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The EvenArgs.</param>
        private void OnRefreshDisplay(object sender, EventArgs args)
        {
            // A refresh during validation is postponed. OnAcceptUserInput picks it up through
            // refreshRequested once the edit is accepted.
            if (validationValue != null)
            {
                refreshRequested = true;
                return;
            }

            // Rebuild property structure.
            ITreeNodeItem oldRootNode = rootNode;
            ITreeNodeItem newRootNode = CreatePropertyStructure(displayTree);
            ITreeNodeItem lastTreeNodeSelection = selectedNode;

            AdapterTreeNodeItem newAdapterRoot = newRootNode as AdapterTreeNodeItem;
            AdapterTreeNodeItem oldAdapterRoot = rootNode as AdapterTreeNodeItem;

            // When both roots are adapter nodes, the whole tree is synced from the root.
            // Otherwise, for example with a virtual root, each top-level child is matched against
            // the old root's children.
            if (newAdapterRoot != null && oldAdapterRoot != null)
            {
                SyncTreeNodeItem(newAdapterRoot, oldAdapterRoot);
            }
            else
            {
                foreach (AdapterTreeNodeItem newTreeNodeItem in newRootNode.TreeNodeItems)
                {
                    AdapterTreeNodeItem oldMatch = AdapterTreeNodeItem.GetMatch(newTreeNodeItem, oldRootNode.TreeNodeItems);
                    if (oldMatch != null)
                    {
                        SyncTreeNodeItem(newTreeNodeItem, oldMatch);
                    }
                }
            }

            // The old tree's connector registrations are removed before the new root replaces it.
            // Otherwise data model changes would still update nodes that are no longer shown.
            UnregisterTree(oldRootNode);
            rootNode = newRootNode;

            // If a property node was selected, we need to re-select the new instance...
            if (selectedProperty != null)
            {
                // The old selection is mapped to the new tree through its working value. If no
                // property is registered for that instance, the data model path is used instead,
                // because a rebuilt tree may hold new working value instances.
                IWorkingValue workingValue = selectedProperty.WorkingValue;
                AdapterTreeNodeItem treeItem = GetParentTreeNodeItem(selectedProperty);

                AdapterPropertyValue newSelection = null;
                IList<AdapterPropertyValue> list = dmPropertyConnector.GetProperties(workingValue);

                if (list.Count == 0)
                {
                    list = dmPropertyConnector.GetProperties(workingValue.GetPath(null));
                }

                if (list.Count == 1)
                {
                    // We found exactly one property value, so we have a succeeded search.
                    // Knowing how the OnTreeSelectionChanged-method is actually reloading the
                    // properties of the newly selected tree NODE when a tree node is selected
                    // this single property found here is probably enough to scroll to the
                    // corresponding property item node...
                    newSelection = list[0];
                }
                else if (list.Count > 1)
                {
                    // Ok, we found too much possible candidates. Let's find some more
                    // precise search criteria...
                    string id = GetTreeNodeId(treeItem);

                    foreach (AdapterPropertyValue value in list)
                    {
                        // Since we have to handle working element with same paths we could get a more
                        // than one matching properties here, so we try to find the right one by checking
                        // the related parents first...
                        AdapterTreeNodeItem parent = GetParentTreeNodeItem(value);

                        if (GetTreeNodeId(parent) == id &&
                            AdapterTreeNodeItem.DependenciesMatch(treeItem.Dependencies, parent.Dependencies))
                        {
                            newSelection = value;
                            break;
                        }
                    }

                    // OK, the parent-method list doesn't contained an element to scroll to, so we
                    // have to found it here.
                    if (newSelection == null)
                    {
                        newSelection = list[0];
                    }
                }

                if (newSelection != null)
                {
                    // ...we found one!
                    selectedProperty = newSelection;
                    selectedNode = GetParentTreeNodeItem(newSelection);
                }
                else
                {
                    // ...missed it...
                    selectedProperty = null;
                }
            }

            // With no property selected, the old node is searched for in the new tree, walking up
            // through its ancestors until one of them matches. If none does, the selection falls
            // back to the new root.
            if (selectedProperty == null && selectedNode != null)
            {
                AdapterTreeNodeItem selectedTreeNode = selectedNode as AdapterTreeNodeItem;
                AdapterTreeNodeItem match = null;

                // Walk the tree from the bottom to the root.
                while (selectedTreeNode != null && match == null)
                {
					match = FindMatch(newRootNode, selectedTreeNode);
					selectedTreeNode = selectedTreeNode.Parent as AdapterTreeNodeItem;
				}

                this.selectedNode = match != null ? match : newRootNode;
            }

            RefreshDialogTitle();
            propertyConfigurator.Refresh();

            if (selectedProperty != null)
            {
                propertyConfigurator.EnsureVisible(selectedProperty);
            }
            else
            {
                propertyConfigurator.EnsureVisible(selectedNode);
            }

            // Monitored properties of the node selected before the refresh, if any, are reported
            // hidden on a pool thread. This runs after the UI refresh and does not block it.
            if (lastTreeNodeSelection != null)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o)
                {
                    List<IPropertyItem> propertyItems = new List<IPropertyItem>();

                    foreach (IPropertyNode node in lastTreeNodeSelection.PropertyNodes)
                    {
                        propertyItems.Add(node);
                    }

                    UpdateVisibility(propertyItems, false);
                }));
            }
        }

        /// <summary>
        /// Syncronizes two AdapterTreeNodeItem instances.
        /// </summary>
        /// <param name="newTreeNodeItem">The instance of the new tree node.</param>
        /// <param name="oldTreeNodeItem">The instance of the old tree node.</param>
        private void SyncTreeNodeItem(AdapterTreeNodeItem newTreeNodeItem, AdapterTreeNodeItem oldTreeNodeItem)
        {
            foreach (AdapterTreeNodeItem item in newTreeNodeItem.TreeNodeItems)
            {
                AdapterTreeNodeItem oldMatchItem = oldTreeNodeItem.GetMatchingSubTreeItem(item);
                if (oldMatchItem != null)
                {
                    SyncTreeNodeItem(item, oldMatchItem);
                }
            }

            SyncPropertyNodes(newTreeNodeItem, oldTreeNodeItem);
            // Child nodes are synced before the node's own property nodes and expansion state.
            // Only items that have a match in the old tree keep their old expansion state. New
            // items keep the state set by the layout.
            newTreeNodeItem.Expanded = oldTreeNodeItem.Expanded;
        }

        /// <summary>
        /// Syncs all property nodes of a tree node item instance.
        /// </summary>
        /// <param name="newTreeNodeItem">The tree node item to sync.</param>
        /// <param name="oldTreeNodeItem">The tree node item to sync against.</param>
        private void SyncPropertyNodes(AdapterTreeNodeItem newTreeNodeItem, AdapterTreeNodeItem oldTreeNodeItem)
        {
            foreach (AdapterPropertyNode node in newTreeNodeItem.PropertyNodes)
            {
                AdapterPropertyNode oldCategory = oldTreeNodeItem.GetMatchingCategory(node);
                if (oldCategory != null)
                {
                    SyncPropertyNode(node, oldCategory);
                }
            }
        }

        /// <summary>
        /// Syncronizes a property node with a given cache node.
        /// </summary>
        /// <param name="propertyNode">The property node to syncronize.</param>
        /// <param name="oldCategory">The cached old property node.</param>
        private void SyncPropertyNode(AdapterPropertyNode propertyNode, AdapterPropertyNode oldCategory)
        {
            foreach (IPropertyItem item in propertyNode.PropertyItems)
            {
                AdapterPropertyNode propertyItemNode = item as AdapterPropertyNode;

                if (propertyItemNode != null)
                {
                    AdapterPropertyNode oldCategoryPropertyItem = oldCategory.GetMatchingSubCategory(propertyItemNode);
                    if (oldCategoryPropertyItem != null)
                    {
                        SyncPropertyNode(propertyItemNode, oldCategoryPropertyItem);
                    }
                }
            }

            // Sub-categories are matched recursively, and each matched category takes over the old
            // expanded state.
            propertyNode.Expanded = oldCategory.Expanded;
        }

        /// <summary>
        /// Unregisters the given tree.
        /// </summary>
        /// <param name="treeNodeItem">The tree node to unregister.</param>
        private void UnregisterTree(ITreeNodeItem treeNodeItem)
        {
            // An adapter root is unregistered together with its whole subtree. Otherwise, for
            // example with a virtual root, which is not itself registered, only its children are
            // unregistered.
            AdapterTreeNodeItem aTreeNodeItem = treeNodeItem as AdapterTreeNodeItem;

            if (aTreeNodeItem != null)
            {
                UnregisterTreeNodeItem(aTreeNodeItem);
                return;
            }

            foreach (AdapterTreeNodeItem treeItem in treeNodeItem.TreeNodeItems)
            {
                UnregisterTreeNodeItem(treeItem);
            }
        }

        /// <summary>
        /// Unregisters the given tree node.
        /// </summary>
        /// <param name="treeNodeItem">The tree node to unregister.</param>
        private void UnregisterTreeNodeItem(AdapterTreeNodeItem treeNodeItem)
        {
            // Unregister sub-tree-items.
            foreach (AdapterTreeNodeItem subItem in treeNodeItem.TreeNodeItems)
            {
                UnregisterTreeNodeItem(subItem);
            }

            // Unregister property nodes.
            foreach (IPropertyNode node in treeNodeItem.PropertyNodes)
            {
                UnregisterPropertyNode(node as AdapterPropertyNode);
            }

            dmPropertyConnector.DeregisterTreeNode(treeNodeItem);
        }

        /// <summary>
        /// Unregister the given property node.
        /// </summary>
        /// <param name="propertyNode">The property node to unregister.</param>
        private void UnregisterPropertyNode(AdapterPropertyNode propertyNode)
        {
            foreach (IPropertyItem item in propertyNode.PropertyItems)
            {
                UnregisterPropertyItem(item);
            }

            dmPropertyConnector.DeregisterCategory(propertyNode);
        }

        /// <summary>
        /// Unregisters the given property item.
        /// </summary>
        /// <param name="propertyItem">The property item to unregister.</param>
        private void UnregisterPropertyItem(IPropertyItem propertyItem)
        {
            AdapterPropertyNode propertyNode = propertyItem as AdapterPropertyNode;

            if (propertyNode != null)
            {
                UnregisterPropertyNode(propertyNode);
                return;
            }

            AdapterPropertyValue propertyValue = propertyItem as AdapterPropertyValue;

            if (propertyValue != null)
            {
                dmPropertyConnector.DeregisterProperty(propertyValue);
                return;
            }
        }

        /// <summary>
        /// <see cref="PropertyConfiguratorAdapter.OnAcceptUserInput">PropertyConfiguratorAdapter.OnAcceptUserInput</see>
        /// </summary>
        private void OnAcceptUserInput(object sender, PropertyValueChangedEventArgs args)
        {
            IWorkingValue workingValue = (args.Property as AdapterPropertyValue).WorkingValue;

            // A refresh that came in during validation is run here, after the edit has been
            // accepted. The flag is cleared first, so this refresh runs once.
            if (refreshRequested)
            {
                refreshRequested = false;
                OnRefreshDisplay(this, new EventArgs());

                // No dmPropertyconnector-update needed here because it will happen automatically
                // withing the OnRefreshDisplay method.
            }
            else
            {
                // Update the display of all values that might have been affected by this change (dependent values, etc. ).
                dmPropertyConnector.UpdateDisplay(workingValue, true);
            }
        }

        /// <summary>
        /// <see cref="DataSourceAdapter.OnValidateUserInput">DataSourceAdapter.OnValidateUserInput</see>
        /// </summary>
        private bool OnValidateUserInput(IPropertyValue propertyValue, object newValue)
        {
            // Validation hook for a user edit. The new value is applied to the working value for
            // Check and stays there only when the check does not fail. Returning false rejects the
            // edit, and OnUserInputValidationFailed then shows the reason.
            AdapterPropertyValue propVal = propertyValue as AdapterPropertyValue;
            IWorkingValue workingValue = propVal.WorkingValue;
            object oldValue = workingValue.Value;
            object retransValue;

            if (!RetranslateDisplayValue(propVal, newValue, out retransValue))
            {
                return false;
            }

            // Remembers the previous modification state for this path, so a failed check can
            // restore it exactly: either the earlier state or no entry at all.
            ModificationType? oldModification = null;
            if (modifications.ContainsKey(workingValue.GetPath(null)))
            {
                oldModification = modifications[workingValue.GetPath(null)];
            }

            // The path is marked Valid before Check runs. If the tree is rebuilt from inside
            // Check, CreatePropertyValue already sees the new state.
            modifications[workingValue.GetPath(null)] = ModificationType.Valid;

            bool isValid = true;

            // Marks a validation as in progress. While this is non-null, OnRefreshDisplay only
            // sets refreshRequested and returns, so the tree is not rebuilt while the working
            // value holds a value that has not been checked yet.
            this.validationValue = workingValue;

            // We temporarily apply the new value so we can check it.
            workingValue.Value = retransValue;

            // Only Failed rejects the edit. Warnings and other results below Failed keep the new
            // value.
            if (workingValue.Check() == CheckResultCode.Failed)
            {
                isValid = false;
                if (oldModification.HasValue)
                {
                    modifications[workingValue.GetPath(null)] = oldModification.Value;
                }
                else
                {
                    modifications.Remove(workingValue.GetPath(null));
                }

                // Apply the old value again.
                workingValue.Value = oldValue;
            }

            // Must be reset on every path out of this method. Otherwise OnRefreshDisplay would
            // defer every later refresh.
            this.validationValue = null;

            return isValid;
        }

        /// <summary>
        /// <see cref="DataSourceAdapter.OnUserInputValidationFailed">DataSourceAdapter.OnUserInputValidationFailed</see>
        /// </summary>
        private void OnUserInputValidationFailed(IPropertyValue propertyValue, object invalidValue)
        {
            AdapterPropertyValue propVal = propertyValue as AdapterPropertyValue;

            IWorkingValue workingValue = propVal.WorkingValue;

            if(workingValue.Tags.ContainsKey(FormatErrorMessageTagKey))
            {
                // A parse error stored by RetranslateDisplayValue takes precedence over check
                // results, and it is removed once shown so it does not come up again for a later
                // edit.
                CreateModalDialog((IMessage)workingValue.Tags[FormatErrorMessageTagKey]);
                workingValue.Tags.Remove(FormatErrorMessageTagKey);
            }
            else
            {
                CreateModalDialog(workingValue.LastCheckResult);
            }
        }

        private bool RetranslateDisplayValue(AdapterPropertyValue propertyValue, object newValue, out object retranslationValue)
        {
            // Turns the displayed value back into a core value. Returns false only when a custom
            // parser rejects the input. In that case the error message is left in the value's tags
            // for OnUserInputValidationFailed.
            retranslationValue = null;

            IWorkingValue workingValue = propertyValue.WorkingValue;

            Control control = TryGetControl(propertyValue.Definition);

            if(control != null && control.ControlType == ControlType.CustomStringTextbox)
            {
                CustomStringTextbox customStringTextbox = (CustomStringTextbox)control;

                object customFormatterObject;
                MethodInfo retranslatorMethodInfo;

                if (TryResolveParser(customStringTextbox.Parser, out retranslatorMethodInfo, out customFormatterObject))
                {
                    try
                    {
                        // The parser's signature is taken from the argument layout: working value,
                        // input, then two out parameters for the parsed value and an error
                        // message. Reflection copies out parameters back into this array, which is
                        // why index 2 and 3 are read afterwards.
                        object[] args = new object[] { workingValue, newValue, null, null };

                        if ((bool)retranslatorMethodInfo.Invoke(customFormatterObject, args))
                        {
                            retranslationValue = args[2];
                            return true;
                        }
                        else
                        {
                            IMessage message = (IMessage) args[3];

                            // A parser that fails without supplying a message gets a generic parse
                            // error, so the user is always shown something.
                            if (message == null)
                            {
                                message = messageHandler.SubmitMessage(new UnknownParseStringError(), null, null);
                            }

                            workingValue.Tags[FormatErrorMessageTagKey] = message;
                        }
                    }
                    catch (TargetInvocationException)
                    {
                        IMessage message = messageHandler.SubmitMessage(new UnknownParseStringError(), null, null);
                        workingValue.Tags[FormatErrorMessageTagKey] = message;
                    }

                    return false;
                }
            }

            // Translate display value back into core value if necessary.
            // Values with a stored display-to-core mapping are looked up, string values are
            // splitted at 'Environment.NewLine' if the property's value is a generic collection.

            if (workingValue.Tags.ContainsKey(DisplayCoreValueTranslationTagKey))
            {
                // OK, we find a direct and simple mapping from display to core value.
                // Lets translate it...
                object obj;

                // Display strings that come from translation are mapped back to their core value.
                // Input that has no mapping is passed on unchanged, which happens for example with
                // free text in a translated field.
                if (!((IDictionary<string, object>)workingValue.Tags[DisplayCoreValueTranslationTagKey]).TryGetValue(newValue.ToString(), out obj))
                {
                    obj = newValue;
                }

                retranslationValue = obj;

                return true;
            }
            else if (newValue is string && DataModelDisplayAdapter.IsGenericCollection(workingValue.Value))
            {
                // Each line becomes one element. Empty lines are kept, and int.MaxValue means no
                // limit on the count. Example: "1<NL>2" becomes two elements, each converted with
                // the UI culture format provider. The display ends every element with a line
                // break, so the empty rest after the last one is no element: "1<NL>2<NL>" gives
                // two elements too.
                var splitStrings = ((string)newValue).Split(new[] { Environment.NewLine }, int.MaxValue, StringSplitOptions.None);
                if (splitStrings[splitStrings.Length - 1].Length == 0)
                {
                    Array.Resize(ref splitStrings, splitStrings.Length - 1);
                }

                var innerType = workingValue.Value.GetType().GetGenericArguments()[0];
                var iCollection = typeof (ICollection<>).MakeGenericType(innerType);

                // Just to make sure that it's IEquatable...
                typeof(IEquatable<>).MakeGenericType(innerType);

                var list = new List<object>(splitStrings.Length);
                foreach (var s in splitStrings)
                {
                    // A line that the inner type cannot parse makes ChangeType throw, and the
                    // working value's collection stays unchanged.
                    list.Add(System.Convert.ChangeType(s, innerType, formatProvider));
                }

                innerType.GetMethod("Equals", new[] { innerType });
                var addMethodInfo = iCollection.GetMethod("Add", new[] { innerType });

                // A new collection of the same type is filled and returned, so the old value kept
                // for restoring in OnValidateUserInput still holds the old elements.
                var collection = Activator.CreateInstance(workingValue.Value.GetType());

                foreach (var obj in list)
                {
                    addMethodInfo.Invoke(collection, new[] {obj});
                }

                retranslationValue = collection;

                return true;
            }
            else
            {
                retranslationValue = newValue;

                return true;
            }
        }

        private void OnPropertyButtonClicked(object sender, PropertyButtonClickedEventArgs args)
        {
            AdapterPropertyValue adapterProp = args.Property as AdapterPropertyValue;

            object invocationObj;
            MethodInfo methodInfo;
            // Button handlers are resolved by their action id. A true return value means the
            // handler changed the working value, so every property bound to that value is marked
            // Valid and repainted.
            if (TryResolveCustomAction(adapterProp.ButtonActionSource,
                out methodInfo, out invocationObj))
            {
                try
                {
                    IWorkingElement value = adapterProp.WorkingValue;
                    object rv = methodInfo.Invoke(invocationObj, new object[] { value });

                    if (rv != null && (bool)rv)
                    {
                        // Button-Handler has changed the data model elements, so we have
                        // to update all connected AdapterPropertyValue items.
                        IWorkingValue workingValue = value as IWorkingValue;

                        if (workingValue != null)
                        {
                            List<PropertyItemChangedEventArgs> items = new List<PropertyItemChangedEventArgs>();
                            IList<AdapterPropertyValue> properties = dmPropertyConnector.GetProperties(workingValue);
                            foreach (AdapterPropertyValue property in properties)
                            {
                                property.Modified = ModificationType.Valid;
                                items.Add(new PropertyItemChangedEventArgs(property, PropertyItemChangeStates.Changed));
                            }

                            propertyConfigurator.UpdatePropertyItems(items.ToArray());
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// This event is called when the user has selected an item from the tree nodes conext menu.
        /// </summary>
        /// <param name="sender">The event-sender.</param>
        /// <param name="args">The event-args.</param>
        private void OnContextMenuClicked(object sender, TreeNodeContextMenuClickedEventArgs args)
        {
            AdapterTreeNodeItem treeNode = args.Node as AdapterTreeNodeItem;

            // The menu index selects a label. Label, action and sender are kept in maps keyed by
            // that label, in CreateTreeNodeItem.
            string menuLabel = treeNode.ContextMenuItems[args.MenuIndex];
            CustomActionSource invocationActionSource = treeNode.ContextMenuActions[menuLabel];

            object invocationObj;
            MethodInfo methodInfo;
            if (TryResolveCustomAction(invocationActionSource,
                out methodInfo, out invocationObj))
            {
                try
                {
                    IWorkingElement value = treeNode.ContextMenuSenders[menuLabel];
                    methodInfo.Invoke(invocationObj, new object[] { value });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Tryies to resolve a custom action and all needed data as described in the
        /// given custom action source.
        /// </summary>
        /// <param name="customActionSource">The custom action dources to try to resolve the action.</param>
        /// <param name="methodInfo">Out parameter that will represent the method to invoke.</param>
        /// <param name="invokationObj">Out parameter that will represent the invocation object.</param>
        /// <returns>True, if resolving succeeded or false otherwise.</returns>
        private bool TryResolveCustomAction(CustomActionSource customActionSource, out MethodInfo methodInfo, out object invokationObj)
        {
            Type type = null;

            // Without a type name, the action is looked up on the source plug-in's own type and
            // called on that instance. With a type name, the target is null, so only static
            // methods can be called.
            if (customActionSource.TypeName == null)
            {
                type = source.GetType();
                invokationObj = source;
            }
            else
            {
                type = torneTec.HostCoreServer.AssemblyLoader.GetType(customActionSource.TypeName);
                invokationObj = null;
            }

            if (type != null)
            {
                foreach (MethodInfo mi in type.GetMethods())
                {
                    // The first public method whose attribute carries a matching action id wins.
                    // Declaration order therefore decides between duplicate ids.
                    foreach (object o in mi.GetCustomAttributes(typeof(AdapterCustomActionAttribute), false))
                    {
                        AdapterCustomActionAttribute customActionAttribute = o as AdapterCustomActionAttribute;

                        if (customActionAttribute != null &&
                            customActionAttribute.ActionId == customActionSource.ActionId)
                        {
                            methodInfo = mi;
                            return true;
                        }
                    }
                }
            }

            methodInfo = null;
            invokationObj = null;
            return false;
        }

        private void OnPropertySelectionChanged(object sender, PropertySelectionChangedEventArgs args)
        {
            // The highlight from a previous selection is removed first, and the configurator is
            // refreshed to show the change.
            if (highlightedProperty != null)
            {
                highlightedProperty.ForeColor = Color.Black;
                highlightedProperty = null;
                propertyConfigurator.Refresh();
            }

            // Every info bar slot is hidden first. Existing slots are then reused by index, and
            // new ones are appended when the property has more entries than there are slots.
            foreach (PropertyConfigurationInfoBarItem item in propertyConfigurator.PropertyInfoBar.InfoBarItems)
            {
                item.Visible = false;
            }

            AdapterPropertyValue adapterProp = args.PropertyItem as AdapterPropertyValue;
            if (adapterProp != null &&
                adapterProp.InfoBarItems != null)
            {
                for (int i = 0; i < adapterProp.InfoBarItems.Count; i++)
                {
                    string label = adapterProp.InfoBarItems[i].Name;
                    string value = adapterProp.InfoBarItems[i].Value;

                    if (i < propertyConfigurator.PropertyInfoBar.Count)
                    {
                        propertyConfigurator.PropertyInfoBar.InfoBarItems[i].Label = label;
                        propertyConfigurator.PropertyInfoBar.InfoBarItems[i].Value = value;
                        propertyConfigurator.PropertyInfoBar.InfoBarItems[i].Visible = true;
                    }
                    else
                    {
                        propertyConfigurator.PropertyInfoBar.AddItem(new PropertyConfigurationInfoBarItem(label, value));
                    }
                }
            }

            selectedProperty = adapterProp;
        }

        /// <summary>
        /// Handles the selection change in the tree menus...
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The selection args.</param>
        private void OnTreeSelectionChanged(object sender, TreeNodeSelectionChangedEventArgs args)
        {
            // Reselecting the same node skips the monitoring updates. The selected property is
            // still cleared.
            if (args.Previous != args.Selected)
            {
                foreach (PropertyConfigurationInfoBarItem item in propertyConfigurator.PropertyInfoBar.InfoBarItems)
                {
                    item.Visible = false;
                }

                // Monitored values of the previous node are reported hidden before those of the
                // new node are reported shown. This runs on a pool thread and not on the UI
                // thread.
                ThreadPool.QueueUserWorkItem(new WaitCallback(delegate(object o)
                {
                    List<IPropertyItem> propertyItems = new List<IPropertyItem>();

                    if (args.Previous != null)
                    {
                        foreach (IPropertyNode node in args.Previous.PropertyNodes)
                        {
                            propertyItems.Add(node);
                        }

                        UpdateVisibility(propertyItems, false);
                    }

                    propertyItems = new List<IPropertyItem>();
                    foreach (IPropertyNode node in args.Selected.PropertyNodes)
                    {
                        propertyItems.Add(node);
                    }

                    UpdateVisibility(propertyItems, true);
                }));
            }

            selectedNode = args.Selected;
            selectedProperty = null;
        }

        /// <summary>
        /// Notifies the source about monitored properties becoming visible or hidden.
        /// </summary>
        /// <param name="propertyItems">The collection of PropertyItems to iterate.</param>
        /// <param name="visible">The value if visible</param>
        private void UpdateVisibility(ICollection<IPropertyItem> propertyItems, bool visible)
        {
            // Recurses through categories. Only property values whose layout marks them as
            // Monitoring are reported to the source.
            foreach (IPropertyItem item in propertyItems)
            {
                IPropertyNode node = item as IPropertyNode;

                if (node != null)
                {
                    UpdateVisibility(node.PropertyItems, visible);
                }
                else
                {
                    AdapterPropertyValue prop = item as AdapterPropertyValue;

                    if (prop != null &&
                        prop.Definition != null &&
                        prop.Definition.DisplayValue != null &&
                        prop.Definition.DisplayValue.UpdateType == DisplayValueUpdateType.Monitoring)
                    {
                        if (visible)
                        {
                            source.OnPropertyShow(prop.WorkingValue);
                        }
                        else
                        {
                            source.OnPropertyHide(prop.WorkingValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the configuration dialog closes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="args">The event args.</param>
        private void OnConfigurationDialogClose(object sender, PropertyConfiguratorDialogClosingEventArgs args)
        {
            // OK is refused while the last Commit failed its check, so the dialog stays open.
            // Cancel reports Unloading before Unloaded. Any other result reports only Unloaded.
            if (args.Result == DialogResult.OK && configurationValid == false)
            {
                args.Cancel = true;
                return;
            }
            else if (args.Result == DialogResult.Cancel)
            {
                source.OnConfigurationStatusChanged(ConfigurationStatus.Unloading);
            }

            source.OnConfigurationStatusChanged(ConfigurationStatus.Unloaded);
        }

		/// <summary>
		/// Create an overview dialog about the most important warnings and errors that occured during
		/// the creation and structuring of the datastructure of the source data model.
		/// </summary>
		private void CreateModalDialog(IEnumerable<CheckResult> checkResults)
		{
            List<IMessage> messages = new List<IMessage>();

            foreach (CheckResult checkResult in checkResults)
            {
                messages.Add(checkResult.Message);
            }

            // A single message is shown as a plain error. Several messages open the message
            // browser. With no message, nothing is shown.
            if (messages.Count == 1)
            {
                WriteMessage(new InvalidConfigurationError(messages[0].GetMessageText()));
            }
            else if (messages.Count > 0)
            {
                messageHandler.DisplayMessageBrowserDialog(messages, "Invalid Configuration");
            }
		}

        private void CreateModalDialog(IMessage message)
        {
            messageHandler.DisplayMessages(message, null, "Invalid Configuration");
        }
		#endregion

        #region Data-Model-Helper-Methods

        /// <summary>
        /// Create a simple dialog from all simple object in the workingcontexts, it has
        /// nothing to do with the layout-file.
        /// </summary>
        /// <returns>The constructed data tree</returns>
        private ITreeNodeItem BuildDataStructureFallback()
        {
            // A fallback tree with one branch per context, built without any layout.
            ITreeNodeItem rootBranch = new VirtualTreeNodeItem("Contexts");
            rootBranch.PropertyNodes = new List<IPropertyNode>();

            foreach (KeyValuePair<string, IWorkingElement> workingElementPair in workingContexts)
            {
                ITreeNodeItem contextBranch = new TreeNodeItem(workingElementPair.Key);
                rootBranch.TreeNodeItems.Add(contextBranch);
                contextBranch.Parent = rootBranch;

                IPropertyNode miscNode = new PropertyNode("Misc");
                CreatePropertyItems(workingElementPair.Value, miscNode);
                contextBranch.PropertyNodes = DeleteMiscNodeIfNecessary(miscNode);
            }

            return rootBranch;
        }

        /// <summary>
        /// Create the sub node within a property node structure.
        /// </summary>
        /// <param name="workingElement">The current working element.</param>
        /// <param name="parentPropertyNode">The PropertyNode as parent.</param>
        private void CreatePropertyItems(IWorkingElement workingElement, IPropertyNode parentPropertyNode)
        {
            IWorkingNode workingParent = workingElement as IWorkingNode;

            // A node adds a category and recurses into it. An element that is both node and value
            // would also get a property value, because the two checks are independent.
            if (workingParent != null)
            {
                IPropertyNode childNode = new PropertyNode(workingParent.Name);
                parentPropertyNode.PropertyItems.Add(childNode);
                childNode.Parent = parentPropertyNode;

                foreach (IWorkingElement workingChild in workingParent)
                {
                    CreatePropertyItems(workingChild, childNode);
                }
            }

            IWorkingValue workingValue = workingElement as IWorkingValue;

            if (workingValue != null)
            {
                AdapterPropertyValue propertyValue = new AdapterPropertyValue(workingValue.Name, workingValue.Name, workingValue.Value);
                propertyValue.WorkingValue = workingValue;
                propertyValue.Unit = workingValue.Unit;
                propertyValue.ReadOnly = workingValue.ReadOnly;
                propertyValue.Enabled = workingValue.Enabled;
                parentPropertyNode.PropertyItems.Add(propertyValue);
                propertyValue.Parent = parentPropertyNode;
            }
        }

        /// <summary>
        /// Delete the node "Misc" when the property node has no sub nodes.
        /// </summary>
        /// <param name="miscNode">The node "Misc".</param>
        private IList<IPropertyNode> DeleteMiscNodeIfNecessary(IPropertyNode miscNode)
        {
            // If Misc holds only sub-nodes, those sub-nodes are used directly. As soon as it holds
            // a plain value, Misc itself is kept as the single wrapper. An empty Misc gives an
            // empty list.
            IList<IPropertyNode> nodes = new List<IPropertyNode>();

            foreach (IPropertyItem item in miscNode.PropertyItems)
            {
                IPropertyNode node = item as IPropertyNode;

                if (node != null)
                {
                    nodes.Add(node);
                }
                else
                {
                    nodes.Clear();
                    nodes.Add(miscNode);
                    break;
                }
            }

            return nodes;
        }
        #endregion

        #region Property Pane Generation

        /// <summary>
        /// Create all elements of the configuration view from the defined tree type.
        /// </summary>
        /// <param name="treeName">The name of the tree.</param>
        /// <returns>The complete view objects collection.</returns>
        private ITreeNodeItem CreatePropertyStructure(string treeName)
        {
            // Push the global variables and search the tree that is within the displayTree...
            variableManager.PushContext(layout.GlobalVariables);
            TreeTypeMapping tree;
            if (!layout.TreeTypeMappings.TryGetValue(treeName, out tree))
            {
                ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.TreeTypeMapping, treeName));
            }

            TreeType type;
            if (!layout.TreeTypes.TryGetValue(tree.TreeType, out type))
            {
                ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.TreeType, tree.TreeType));
            }

            // The tree mapping's root type is expected to give exactly one item, the root. Any
            // further items are ignored.
            ITreeNodeItem treeItem = ResolveTreeType(type, tree, null)[0];
            variableManager.Pop();

            return treeItem;
        }

        /// <summary>
        /// Creates tree items a defined tree type and its embedded data structure.
        /// </summary>
        /// <param name="treeType">The tree type to handle.</param>
        /// <param name="parent">The parent object.</param>
        /// <returns>The list of constructed tree items.</returns>
        private List<ITreeNodeItem> ResolveTreeType(TreeType treeType, TreeTypeMapping treeTypeMapping, ITreeNodeItem parent)
		{
            TreeItemType treeItemType = treeType.Root as TreeItemType;

            if (treeItemType != null)
			{
				List<ITreeNodeItem> treeItems;

				if (treeItemType.IsVirtual)
				{	// Virtual nodes are not bound to any mappings.
					treeItems = CreateTreeNodeItems(treeItemType, treeTypeMapping, parent);
				}

				else
				{
                    // find item type mappings first...
                    ItemTypeMapping itemMappings;
                    // A non-virtual root must have an item type mapping, or the layout reference
                    // is reported as undefined. Virtual roots skip this check.
                    if (!treeTypeMapping.ItemTypeMappings.TryGetValue(treeItemType.Id, out itemMappings))
                    {
                        ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.ItemTypeMapping, treeItemType.Id));
                    }

					treeItems = CreateTreeNodeItems(treeItemType, treeTypeMapping, parent);
				}
				return treeItems;
			}
            else
            {
                TreeTypeRef treeTypeRef = treeType.Root as TreeTypeRef;

                if (treeTypeRef != null)
                {
                    TreeType referencedTreeType;
                    if (!layout.TreeTypes.TryGetValue(treeTypeRef.Id, out referencedTreeType))
                    {
                        ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.TreeType, treeTypeRef.Id));
                    }

                    // A referenced tree type is resolved with its own mapping, found by tree type
                    // id, and with the reference's variables pushed.
                    variableManager.PushContext(treeTypeRef.Variables);
                    TreeTypeMapping localTreeTypeMapping = GetTreeTypeMappingByTreeType(referencedTreeType);
                    List<ITreeNodeItem> rv = ResolveTreeType(referencedTreeType, localTreeTypeMapping, parent);
                    variableManager.Pop();
                    return rv;
                }
            }

			// Null when the root is neither an item type nor a tree type reference.
			return null;
		}

        /// <summary>
        /// Creates TreeNodeItems from TreeItemType elements.
        /// </summary>
        /// <param name="treeItemType">The tree item type definition.</param>
        /// <param name="treeTypeMapping">The mapping of the tree type.</param>
        /// <param name="parent">The parent object.</param>
        /// <returns></returns>
        private List<ITreeNodeItem> CreateTreeNodeItems(TreeItemType treeItemType, TreeTypeMapping treeTypeMapping, ITreeNodeItem parent)
        {
            List<ITreeNodeItem> treeItems = new List<ITreeNodeItem>();
            variableManager.PushContext(treeItemType.Variables);

            // One tree node is made for each variable iteration. For example, a variable that
            // ranges over three values gives three sibling nodes.
            while(variableManager.Iterate())
            {
                ITreeNodeItem treeItem = ResolveTreeItemType(treeItemType, treeTypeMapping, parent);

                if (treeItem != null)
                {
                    treeItems.Add(treeItem);
                }
            }

            variableManager.Pop();

            return treeItems;
        }

		/// <summary>
		/// Creates the tree item data structure.
		/// </summary>
		/// <param name="treeItemType">The tree item type.</param>
		/// <param name="treeTypeMapping">The mapping of the tree type.</param>
		/// <param name="parent">The parent object.</param>
        /// <returns>The created Tree Node item.</returns>
        private ITreeNodeItem ResolveTreeItemType(TreeItemType treeItemType, TreeTypeMapping treeTypeMapping, ITreeNodeItem parent)
        {
            ITreeNodeItem node = CreateTreeNodeItem(treeItemType, parent);

            if (node != null)
            {
                // Handle sub tree items if neccessary.
                if (treeItemType.SubTreeItemTypes != null)
                {
                    node.TreeNodeItems = new List<ITreeNodeItem>();
                    foreach (TreeEntryBase treeEntry in treeItemType.SubTreeItemTypes)
                    {
                        TreeItemType subTreeItemType = treeEntry as TreeItemType;
                        if (subTreeItemType != null)
                        {
                            ItemTypeMapping itemTypeMapping;
                            // Sub item types without a mapping in this tree type mapping are
                            // skipped without an error.
                            if (treeTypeMapping.ItemTypeMappings.TryGetValue(subTreeItemType.Id, out itemTypeMapping))
                            {
                                foreach (ITreeNodeItem n in CreateTreeNodeItems(subTreeItemType, treeTypeMapping, node))
                                {
                                    // Children with no sub-nodes and no property nodes are left
                                    // out of the tree. Their connector registration is removed so
                                    // they get no updates.
                                    if (n.TreeNodeItems.Count > 0 || n.PropertyNodes.Count > 0)
                                    {
                                        node.TreeNodeItems.Add(n);
                                    }
                                    else
                                    {
                                        dmPropertyConnector.DeregisterTreeNode(n as AdapterTreeNodeItem);
                                    }
                                }
                            }
                        }
                        else
                        {
                            TreeTypeRef treeTypeRef = treeEntry as TreeTypeRef;
                            if (treeTypeRef != null)
                            {
                                TreeType referencedTreeType;
                                if (!layout.TreeTypes.TryGetValue(treeTypeRef.Id, out referencedTreeType))
                                {
                                    ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.TreeType, treeTypeRef.Id));
                                }

                                TreeTypeMapping localTreeTypeMapping = GetTreeTypeMappingByTreeType(referencedTreeType);

                                variableManager.PushContext(treeTypeRef.Variables);
                                while (variableManager.Iterate())
                                {
                                    foreach (ITreeNodeItem n in ResolveTreeType(referencedTreeType, localTreeTypeMapping, node))
                                    {
                                        if (n.TreeNodeItems.Count > 0 || n.PropertyNodes.Count > 0)
                                        {
                                            node.TreeNodeItems.Add(n);
                                        }
                                        else
                                        {
                                            dmPropertyConnector.DeregisterTreeNode(n as AdapterTreeNodeItem);
                                        }
                                    }
                                }
                                variableManager.Pop();
                            }
                        }
                    }
                }

                    // Handle "real" properties if neccessary...
                if (treeItemType.IsVirtual == false)
                {
                    // The indexer is used here without a check, because for non-virtual items
                    // ResolveTreeType or the TryGetValue above has already checked that the
                    // mapping exists.
                    ItemTypeMapping itemTypeMapping = treeTypeMapping.ItemTypeMappings[treeItemType.Id];
                    PropertyGridType propertyGridType = GetPropertyGridType(variableManager.SubstituteVariables(itemTypeMapping.PropertyGridType));

                    if (propertyGridType != null)
                    {
                        List<IPropertyItem> propertyItems = new List<IPropertyItem>();

                        CreatePropertyItems(propertyGridType, node, propertyItems);

                        foreach (IPropertyItem item in propertyItems)
                        {
                            IPropertyNode propertyNode = item as IPropertyNode;

                            // Every top-level item of a tree node must be a category. Plain values
                            // at this level make the layout invalid.
                            if (propertyNode == null)
                            {
                                ThrowResolveExcpetionWithDebugOut(new InvalidLayoutException("Uncategorized property '" + item.Name + "' found."));
                            }

                            node.PropertyNodes.Add(propertyNode);
                        }
                    }
                }
            }

			return node;
		}

        /// <summary>
        /// Creates a list of property items/collections of property items from a property grid type definition..
        /// </summary>
        /// <param name="propertyGridType">The definition of the property grid type.</param>
        /// <param name="parent">The parent object.</param>
        /// <param name="propertyItems">The list of property items.</param>
        private void CreatePropertyItems(PropertyGridType propertyGridType, IDataItem parent, List<IPropertyItem> propertyItems)
        {
            variableManager.PushContext(propertyGridType.Variables);
            while (variableManager.Iterate())
            {
                ResolvePropertyGridType(propertyGridType, parent, propertyItems);
            }
            variableManager.Pop();
        }

		/// <summary>
		/// Creates the property data structure.
		/// </summary>
		/// <param name="propertyGridType">The type of the property grid.</param>
		/// <param name="parent">The parent object.</param>
		/// <param name="propertyItems">The list of configurator are created for the current tree.</param>
        private void ResolvePropertyGridType(PropertyGridType propertyGridType, IDataItem parent, List<IPropertyItem> propertyItems)
		{
			// If specified, create the category for real and override the actual current target.
            if (string.IsNullOrEmpty(propertyGridType.Category) == false)
            {
                IPropertyNode categoryNode;

                Category category = GetCategory(propertyGridType.Category);
                // true means a new node was made. false means an existing parent or sibling node
                // with the same display name is reused, and it is already in the tree.
                if (CreateOrGetCategoryNode(category, parent, propertyItems, out categoryNode))
                {
                    if (categoryNode != null)
                    {
                        propertyItems.Add(categoryNode);
                        propertyItems = (List<IPropertyItem>)categoryNode.PropertyItems;
                        parent = categoryNode;
                    }
                }
                else
                {
                    propertyItems = (List<IPropertyItem>)categoryNode.PropertyItems;
                    parent = categoryNode;
                }
            }

				// Fill the category.
            foreach (PropertyGridEntryBase propertyGridEntry in propertyGridType.Entries)
            {
                SimpleProperty simpleProperty = propertyGridEntry as SimpleProperty;

                if (simpleProperty != null)
                {
                    // We found a real property, create it!
                    propertyItems.AddRange(CreateProperties(simpleProperty, parent));
                }
                else
                {
                    PropertyGridTypeRef propertyGridTypeRef = propertyGridEntry as PropertyGridTypeRef;

						// Is it a reference to another property grid type?
                    if (propertyGridTypeRef != null)
                    {
                        variableManager.PushContext(propertyGridTypeRef.Variables);
                        while (variableManager.Iterate())
                        {
                            PropertyGridType referencedPropertyGridType = GetPropertyGridType(propertyGridTypeRef.PropertyGridId);
                            if (referencedPropertyGridType != null)
                            {
                                CreatePropertyItems(referencedPropertyGridType, parent, propertyItems);
                            }
                        }
                        variableManager.Pop();
                    }
                    else
                    {
						// We found a reference to a data model.
                        DataModelMapping mapping = propertyGridEntry as DataModelMapping;
                        if (mapping != null)
                        {
                            CreatePropertyItems(mapping, parent, propertyItems);
                        }
                    }
                }
            }

                // If there are any empty categories, we'll make a clean sweep!
            PruneEmptyCategories(propertyItems);
        }

        private void PruneEmptyCategories(List<IPropertyItem> propertyItems)
        {
            for (int i = 0; i < propertyItems.Count; i++)
            {
                AdapterPropertyNode category = propertyItems[i] as AdapterPropertyNode;

                if (category != null && category.PropertyItems.Count == 0)
                {
                    dmPropertyConnector.DeregisterCategory(category);
                    // Stepping the index back after RemoveAt makes sure the item that moved into
                    // this slot is checked too. For example, two empty categories next to each
                    // other are both removed.
                    propertyItems.RemoveAt(i);
                    i--;
                }
            }
        }

        private bool CreateOrGetCategoryNode(
            Category category,
            IDataItem parent,
            IList<IPropertyItem> propertyItems,
            out IPropertyNode propertyNode)
        {
            // The candidate node is always created and registered first, then deregistered if it
            // merges into an existing node. Matching uses the translated display name.
            AdapterPropertyNode newCategory = CreatePropertyNode(category, parent);

            // MergeAlways tries the parent first and then the siblings. MergeWithParent tries only
            // the parent, and MergeWithSibling only the siblings.
            if (category.Merge == MergeType.MergeAlways ||
                category.Merge == MergeType.MergeWithParent)
            {
                IPropertyNode parentNode = parent as IPropertyNode;

                if (parentNode != null && parentNode.DisplayName == newCategory.DisplayName)
                {
                    dmPropertyConnector.DeregisterCategory(newCategory);
                    propertyNode = parentNode;
                    return false;
                }
            }

            if (category.Merge == MergeType.MergeAlways ||
                category.Merge == MergeType.MergeWithSibling)
            {
                foreach (IPropertyItem property in propertyItems)
                {
                    IPropertyNode otherCategory = property as IPropertyNode;

                    if (otherCategory != null && otherCategory.DisplayName == newCategory.DisplayName)
                    {
                        dmPropertyConnector.DeregisterCategory(newCategory);
                        propertyNode = otherCategory;
                        return false;
                    }
                }
            }

            propertyNode = newCategory;
            return true;
        }

		/// <summary>
		/// Creates a list of property from a defined simple property.
		/// </summary>
		/// <param name="property">The property definition.</param>
		/// <param name="parent">The parent pbject.</param>
        /// <returns>The construted properties list.</returns>
        private List<IPropertyItem> CreateProperties(SimpleProperty property, IDataItem parent)
		{
            List<IPropertyItem> properties = new List<IPropertyItem>();
            variableManager.PushContext(property.Variables);

            while (variableManager.Iterate())
            {
				// Create the value property.
                IPropertyValue propertyValue = CreatePropertyValue(property);
                if (propertyValue != null)
                {
                    propertyValue.Parent = parent;
                    properties.Add(propertyValue);
                }
            }
            variableManager.Pop();

			return properties;
		}

		/// <summary>
		/// Creates a list of property items from the actual data model element.
		/// </summary>
		/// <param name="mapping">The data model mapping.</param>
		/// <param name="parent">The parent object.</param>
		/// <param name="propertyItems">The list of already created items.</param>
        private void CreatePropertyItems(DataModelMapping mapping, IDataItem parent, ICollection<IPropertyItem> propertyItems)
		{
            IWorkingNode workingRoot = GetWorkingElement(mapping.DataModelSource, variableManager) as IWorkingNode;

            if (workingRoot != null)
			{
                // IncludeRoot wraps every child in one category named after the root node.
                // Otherwise the children go straight into the current target.
                if (mapping.IncludeRoot)
                {
                    IPropertyNode node = CreatePropertyNode(workingRoot);
                    node.Parent = parent;
                    propertyItems.Add(node);

                    parent = node;
                    propertyItems = node.PropertyItems;
                }

				// Iterate the data model element to create all properties.
                foreach (IWorkingElement child in workingRoot)
				{
						// Create the value property.
					propertyItems.Add(CreateProperties(child, parent));
				}
			}
		}

		/// <summary>
		/// Create a property item from a working element.
		/// </summary>
		/// <param name="workingElement">The working element to use.</param>
		/// <param name="parent">The parent object.</param>
        /// <returns>The created property item.</returns>
        private IPropertyItem CreateProperties(IWorkingElement workingElement, IDataItem parent)
		{
            IWorkingValue workingValue = workingElement as IWorkingValue;
            if (workingValue != null)
            {
				// Create the value property.
                IPropertyValue propertyValue = CreatePropertyValue(workingValue);
                propertyValue.Parent = parent;
                return propertyValue;
            }

            IWorkingNode workingNode = workingElement as IWorkingNode;
			if (workingNode != null)
			{
				IPropertyNode node = CreatePropertyNode(workingNode);
                node.Parent = parent;

				foreach (IWorkingElement child in workingNode)
				{
                    node.PropertyItems.Add(CreateProperties(child, node));
				}

                return node;
			}

            return null;
		}

        /// <summary>
        /// Gets the category associated with the categoryId from the layout
        /// </summary>
        /// <param name="categoryId">The category id of the category to find</param>
        /// <returns>The complete category from the layout</returns>
        private Category GetCategory(string categoryId)
		{
			categoryId = variableManager.SubstituteVariables(categoryId);
			if (!string.IsNullOrEmpty(categoryId))
			{
				// The indexer's behaviour for an unknown id is not handled here. Null means the id
				// resolved to an empty string.
				Category category = layout.Categories[categoryId];
				if (category != null)
				{
					return category;
				}
			}

			return null;
		}

        private PropertyGridType GetPropertyGridType(string propertyGridTypeId)
		{
				// Get the referenced property grid layout.
            propertyGridTypeId = variableManager.SubstituteVariables(propertyGridTypeId);
            if (!string.IsNullOrEmpty(propertyGridTypeId))
            {
                PropertyGridType propertyGridType;
                // An unknown grid id throws. An id that substitutes to an empty string returns
                // null, and callers then skip the grid.
                if (!layout.PropertyGridTypes.TryGetValue(propertyGridTypeId, out propertyGridType))
                {
                    ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.PropertyGridType, propertyGridTypeId));
                }

                return propertyGridType;
			}

            return null;
		}

        /// <summary>
        /// The first mapping that names this tree type is used. A tree type without any mapping is
        /// a layout error.
        /// </summary>
        private TreeTypeMapping GetTreeTypeMappingByTreeType(TreeType treeType)
        {
            // Is there a tree type mapping for this tree type?
            foreach (TreeTypeMapping mapping in layout.TreeTypeMappings.Values)
            {
                if (mapping.TreeType == treeType.Id)
                {
                    return mapping;
                }
            }

            ThrowResolveExcpetionWithDebugOut(new UndefinedLayoutReferenceException(LayoutElement.TreeTypeMapping, treeType.Id));
            // Never reached, because the throw above always fires. It is only there so the method
            // compiles.
            return null;
        }

        /// <summary>
        /// Workaround method to simplify debugging on build errors (data model or layout related...)
        /// </summary>
        /// <param name="exception">The exceptoin to throw.</param>
        private void ThrowResolveExcpetionWithDebugOut(Exception exception)
        {
            // Every layout resolution error passes through here.
            throw exception;
        }
            
        /// <summary>
        /// Create a tree node item as a representative of the elements in the property view.
        /// </summary>
		private ITreeNodeItem CreateTreeNodeItem(TreeItemType treeItemType, ITreeNodeItem parent)
        {
            // Virtual items get no label, icon, registration or preselection.
            if (treeItemType.IsVirtual)
            {
                return new VirtualTreeNodeItem();
            }

            // First fetch the keys in the variable cache, that is used to create this branch.
            List<IWorkingValue> dependencies = new List<IWorkingValue>(variableManager.GetDependencies());

			// Create the basic element.
			AdapterTreeNodeItem treeNode = new AdapterTreeNodeItem(
                ResolveComplexDataModelString(treeItemType.Label, dependencies), treeItemType.Label.Resource);
            treeNode.XmlDefinition = treeItemType;
            // The variable values used here are saved with the node, so later updates can evaluate
            // its strings in the same context.
            treeNode.VariableSnapshot = variableManager.CreateSnapshot();
            treeNode.Dependencies = new List<IWorkingValue>(dependencies);
			treeNode.DisplayName = (string)translation.Translate(treeNode, TranslatableProperty.Name, layout.TranslationDomain);

			treeNode.Parent = parent;
			if (treeItemType.Icon != null)
			{
                treeNode.IconKey = ResolveComplexDataModelString(treeItemType.Icon, dependencies);
                treeNode.IconResource = treeItemType.Icon.Resource;
			}
			treeNode.ImageIndex = LoadImageAndGetIndex(treeNode);

			if (treeItemType.Description != null)
			{
                treeNode.DescriptionKey = ResolveComplexDataModelString(treeItemType.Description, dependencies);
                treeNode.DescriptionResource = treeItemType.Description.Resource;
			}
			treeNode.Description = translation.Translate(treeNode, TranslatableProperty.Description, layout.TranslationDomain) as String;

			if (treeItemType.PreSelectId != null)
			{
				string id = variableManager.SubstituteVariables(treeItemType.PreSelectId);
				// The preselection id is compared after variable substitution, so one layout entry
				// can match a single iteration. The matching node becomes the selection, and
				// OnPreSelect expands it.
				if (preSelectId == id)
				{
					selectedNode = treeNode;
				}
			}

			switch (treeItemType.Expand)
			{
				case ExpandedMode.Never:
					treeNode.Expanded = false;
					break;

				case ExpandedMode.OnPreSelect:
					treeNode.Expanded = false;
					if (selectedNode == treeNode)
					{
						treeNode.Expanded = true;
					}
					break;

				// OnParentExpanded looks at the parent's state at build time. Parents are created
				// before their children, so this state is already set.
				case ExpandedMode.OnParentExpanded:
					if (parent != null)
					{
						if (parent.Expanded)
						{
							treeNode.Expanded = true;
						}
					}
					break;

				case ExpandedMode.Always:
					treeNode.Expanded = true;
					break;
			}

            int helpId;
            // A help id that does not resolve to an integer is ignored.
            if (treeItemType.HelpId != null && int.TryParse(ResolveComplexDataModelString(treeItemType.HelpId), out helpId))
            {
                treeNode.HelpId = helpId;
            }

            // Add context menu items.
            if (treeItemType.ContextMenu != null)
            {
                treeNode.ContextMenuItems = new List<string>(treeItemType.ContextMenu.Count);

                foreach (ContextMenuEntry menuEntry in treeItemType.ContextMenu)
                {
                    string label = ResolveComplexDataModelString(menuEntry.Label);
                    IWorkingElement sender = GetWorkingElement(menuEntry.Sender, variableManager);
                    treeNode.ContextMenuItems.Add(label);
                    treeNode.ContextMenuActions.Add(label, menuEntry.ActionSource);
                    treeNode.ContextMenuSenders.Add(label, sender);
                }
            }

            dmPropertyConnector.RegisterTreeNode(treeNode, dependencies);

            return treeNode;
        }

        /// <summary>
        /// Create a property node associated with a working node.
        /// </summary>
        /// <param name="workingNode">The node to use.</param>
        /// <returns>The constructed property node.</returns>
        private AdapterPropertyNode CreatePropertyNode(IWorkingNode workingNode)
        {
            // A refresh matches categories by type path and dependencies, so a category made from
            // a data model node gets both, its name as the id.
            AdapterPropertyNode node = new AdapterPropertyNode(workingNode.Name, null);
            node.XmlDefinition = new Category(workingNode.Name);
            node.Dependencies = new List<IWorkingValue>();
            return node;
        }

        /// <summary>
        /// Create a property node associated with a category.
        /// </summary>
        /// <param name="category">The category to use.</param>
        /// <returns>The constructed property node.</returns>
        private AdapterPropertyNode CreatePropertyNode(Category category, IDataItem parent)
        {
            // The category's variables stay pushed until after registration, so label, icon,
            // description and help id all resolve in the category's scope.
            variableManager.PushContext(category.Variables);

            ICollection<IWorkingValue> dependencies = new List<IWorkingValue>(variableManager.GetDependencies());

            AdapterPropertyNode node = new AdapterPropertyNode(ResolveComplexDataModelString(category.Label, dependencies), category.Label.Resource);
            node.XmlDefinition = category;
            node.VariableSnapshot = variableManager.CreateSnapshot();
            node.Dependencies = new List<IWorkingValue>(dependencies);
            node.Parent = parent;
			node.DisplayName = (string)translation.Translate(node, TranslatableProperty.Name, layout.TranslationDomain);

			if (category.Icon != null)
			{
                node.IconKey = ResolveComplexDataModelString(category.Icon, dependencies);
                node.IconResource = category.Icon.Resource;
			}
			node.ImageIndex = LoadImageAndGetIndex(node);

			if (category.Description != null)
			{
                node.DescriptionKey = ResolveComplexDataModelString(category.Description, dependencies);
                node.DescriptionResource = category.Description.Resource;
			}
			node.Description = (String)translation.Translate(node, TranslatableProperty.Description, layout.TranslationDomain);

			switch (category.Expand)
			{
				case ExpandedMode.Never:
					node.Expanded = false;
					break;

				// For categories, OnPreSelect always expands, because categories take no part in
				// preselection.
				case ExpandedMode.OnPreSelect:
					node.Expanded = true;
					break;

				case ExpandedMode.OnParentExpanded:
					if (parent != null)
					{
                        AdapterPropertyNode propertyNode = parent as AdapterPropertyNode;
                        if (propertyNode != null && propertyNode.Expanded)
                        {
							node.Expanded = true;
						}
					}
					break;

				case ExpandedMode.Always:
					node.Expanded = true;
					break;
			}

            int helpId;
            if (category.HelpId != null && int.TryParse(ResolveComplexDataModelString(category.HelpId), out helpId))
            {
                node.HelpId = helpId;
            }

			dmPropertyConnector.RegisterCategory(node, dependencies);

            variableManager.Pop();

            return node;
        }

        /// <summary>
        /// Create a property which extends the PropertyItem.
        /// </summary>
        /// <param name="workingValue">The actual data model element in the HCS Datamodel.</param>
        /// <returns>The constructed property value.</returns>
        private IPropertyValue CreatePropertyValue(IWorkingValue workingValue)
        {
			string name = (string)translation.Translate(workingValue, TranslatableProperty.Name);
            object displayValue = GetDisplayValue(workingValue, null);

            AdapterPropertyValue value = new AdapterPropertyValue(workingValue.Name, name, displayValue);
            value.WorkingValue = workingValue;
            value.Unit = workingValue.Unit;
            value.ReadOnly = workingValue.ReadOnly;
			value.Enabled = true;

            if (modifications.ContainsKey(workingValue.GetPath(null)))
            {
                value.Modified = modifications[workingValue.GetPath(null)];
            }

                // Automatically generate a simple property for this value property and assume that
                // this property defines the display of this value in the dialog. This way we don't have
                // to generate a seperate if statement for this case...
            SimpleProperty simpleProperty = new SimpleProperty(null, null);
            GenerateAndSetPropertyControl(simpleProperty, workingValue, value);

			if (workingValue.Range != null)
			{
				value.Range = GeneratePropertyValueRange(simpleProperty, workingValue);
			}

            // These values are registered without dependencies, so only changes to the value
            // itself update them.
            dmPropertyConnector.RegisterProperty(value, new List<IWorkingValue>(0));

            return value;
        }

		/// <summary>
		/// Creates a proper property value from a simple property as defined in the layout file.
		/// </summary>
		/// <param name="property">The property definition.</param>
        /// <returns>The constructed property value.</returns>
        private IPropertyValue CreatePropertyValue(SimpleProperty property)
		{
			AdapterPropertyValue value = null;
			IWorkingValue workingValue = GetWorkingElement(property.DataModelSource, variableManager) as IWorkingValue;
			// Values that are missing or disabled, and properties hidden by a display rule for the
			// current display context, produce no property at all.
			if (workingValue != null && workingValue.Enabled && !HideProperty(property))
			{
                bool requiresSnapshot = false;
                List<IWorkingValue> dependencies = new List<IWorkingValue>();

                string name = (string)translation.Translate(workingValue, TranslatableProperty.Name);
				object displayValue = GetDisplayValue(workingValue, property);

				value = new AdapterPropertyValue(workingValue.Name, name, displayValue);
                value.Definition = property;
				value.WorkingValue = workingValue;
				// A display rule lock adds to the data model's own read-only flag. It can make a
				// value read-only but never writable.
				value.ReadOnly = workingValue.ReadOnly || LockProperty(property);
				value.Enabled = true;
				value.Unit = workingValue.Unit;

				if (workingValue.Range != null)
				{
					value.Range = GeneratePropertyValueRange(property, workingValue);
				}

                if (property.DisplayValue != null)
                {
                    if (property.DisplayValue.ValueFormatter != null)
                    {
                        value.DisplayValueFormat = GenerateValueFormatter(property.DisplayValue.ValueFormatter);
                    }
                }

				value.Description = (string)translation.Translate(workingValue, TranslatableProperty.Description);
				
				// The control is set after the range, because the trackbar and up-down branches
				// only create a default range when none is set yet.
				GenerateAndSetPropertyControl(property, workingValue, value);
                SetUpMonitoring(property, value);

                if (property.InfoBarId != null)
                {
                    requiresSnapshot = true;
                    SetInfoBarItems(property, value, dependencies);
                }

                int helpId;
                if (property.HelpId != null && int.TryParse(ResolveComplexDataModelString(property.HelpId), out helpId))
                {
                    value.HelpId = helpId;
                }

                if (modifications.ContainsKey(workingValue.GetPath(null)))
                {
                    value.Modified = modifications[workingValue.GetPath(null)];
                }

                // A value is not registered as depending on itself. Its own changes already reach
                // it through the registration.
                dependencies.Remove(workingValue);

                if (requiresSnapshot)
                {
                    /* Variable context is popped after the tree item or category
                     * has been generated so we can generate a snapshot now... */
                    value.VariableSnapshot = variableManager.CreateSnapshot();
                }

				dmPropertyConnector.RegisterProperty(value, dependencies);
			}

            return value;
		}

        private void SetUpMonitoring(SimpleProperty property, AdapterPropertyValue propertyValue)
        {
            if (property.DisplayValue != null && property.DisplayValue.UpdateType == DisplayValueUpdateType.Monitoring)
            {
                // Monitored values are shown as old-and-valid and cannot be edited. A custom
                // action button stays enabled so it can still be clicked.
                propertyValue.Modified = ModificationType.OldAndValid;
                propertyValue.Enabled = false;

                // If the value is a custom button, we have to modify this behaviour so it can still be used...
                if (property.DisplayValue.Control != null &&
                    property.DisplayValue.Control.ControlType == ControlType.CustomActionButton)
                {
                    propertyValue.Enabled = true;
                }
            }
        }

        private void SetInfoBarItems(SimpleProperty property, AdapterPropertyValue propertyValue, ICollection<IWorkingValue> dependencies)
        {
            InfoBar infoBar;
            if (layout.InfoBars.TryGetValue(property.InfoBarId, out infoBar))
            {
                // Setting this during the build causes CreateDialog to show the info bar.
                enableInfoBar = true;
                propertyValue.InfoBarItems = new List<InfoBarItem>(infoBar.InfoBarEntries.Count);
                foreach (InfoBarEntry entry in infoBar.InfoBarEntries)
                {
                    string name = ResolveComplexDataModelString(entry.Label, dependencies);
                    string value = ResolveComplexDataModelString(entry.Value, dependencies);

                    propertyValue.InfoBarItems.Add(new InfoBarItem(name, value));
                }
            }
        }

        /// <summary>
        /// Gets the correct data model element value to be displayed in the gui.
        /// </summary>
        /// <param name="workingValue">The working element to process.</param>
        /// <param name="property">The simple property belonging to this working value or null if the working value
        /// doesn't belong to a simple property.</param>
        /// <returns>Value containing the correct data model display value.</returns>
        /// <remarks>
        /// <para>
        /// This method will check to see if the property has a custom formatter. If so, this
        /// custom formatter is used. If not, it will check to see if the value needs to be
        /// translated. If so, it will translate the value to be displayed and return
        /// a translated value. Finally, if nothing needs to be done to format or translate
        /// the value, this method will simply return the working value's value.
        /// </para>
        /// </remarks>
        internal object GetDisplayValue(IWorkingValue workingValue, SimpleProperty property)
        {
            // Check to see if we have a formatter.
            Control propertyControl = TryGetControl(property);
            if (propertyControl != null)
            {
                if (propertyControl.ControlType == ControlType.MultilineTextbox)
                {
                    // Multiline text boxes show a generic collection one element per line,
                    // formatted with the UI culture. RetranslateDisplayValue splits on the same
                    // line break when parsing.
                    if (IsGenericCollection(workingValue.Value))
                    {
                        StringBuilder sb = new StringBuilder();

						foreach (object value in (IEnumerable)workingValue.Value)
                        {
                            IConvertible obj = value as IConvertible;

							if (obj != null)
                            {
                                sb.AppendLine(obj.ToString(formatProvider));
                            }
							else
                            {
                                sb.AppendLine(value.ToString());
                            }
                        }

                        return sb.ToString();
                    }
                }
                else if (propertyControl.ControlType == ControlType.CustomStringTextbox)
                {
                    CustomStringTextbox customStringTextbox = (CustomStringTextbox)propertyControl;

                    object customFormatterObject;
                    MethodInfo formatterMethodInfo;

                    if (TryResolveFormatter(customStringTextbox.Formatter, out formatterMethodInfo, out customFormatterObject))
                    {
                        try
                        {
                            string customString = (string)formatterMethodInfo.Invoke(customFormatterObject, new object[] { workingValue });
                            // A custom formatter that returns null or empty, or throws, falls back
                            // to translation or to the raw value.
                            if(!string.IsNullOrEmpty(customString))
                            {
                                return customString;
                            }
                        }
                        catch (TargetInvocationException)
                        {
                            // Do nothing, fall back to default.
                        }
                    }
                }
            }

            // No custom formatter; has this property been translated?  Is so, return the translated value.
            object translatedValue;
            if (translation.Translate(workingValue, TranslatableProperty.Value, out translatedValue))
            {
                string displayString = (string)translatedValue;

                IDictionary<string, object> translationLookupMap = null;

                // If we store the translation in the tags property bag, we are able to retranslate it faster...
                object storedMap;
                // The display string is remembered together with the core value, so
                // RetranslateDisplayValue can map the edited string back. The first core value
                // stored for a display string is kept.
                if (workingValue.Tags.TryGetValue(DisplayCoreValueTranslationTagKey, out storedMap))
                {
                    translationLookupMap = storedMap as IDictionary<string, object>;
                }
                else
                {
                    translationLookupMap = new Dictionary<string, object>();
                    workingValue.Tags.Add(DisplayCoreValueTranslationTagKey, translationLookupMap);
                }

                if (!translationLookupMap.ContainsKey(displayString))
                {
                    translationLookupMap.Add(displayString, workingValue.Value);
                }

                // ...otherwise make sure that a boolean value never get a string back...
                ControlType controlType = ControlType.Checkbox;

                if (property != null && property.DisplayValue != null &&
                    property.DisplayValue.Control != null)
                {
                    controlType = property.DisplayValue.Control.ControlType;
                }

                object rv;
                if (workingValue.Value is bool && controlType == ControlType.Checkbox)
                {
                    rv = workingValue.Value;
                }
                else
                {
                    rv = displayString;
                }

                return rv;
            }
            return workingValue.Value;
        }

        private string[] GetDisplayValues(IWorkingValue workingValue)
        {
            IDictionary<string, object> translationLookupMap;

            object storedMap;
            if (workingValue.Tags.TryGetValue(DisplayCoreValueTranslationTagKey, out storedMap))
            {
                translationLookupMap = storedMap as IDictionary<string, object>;
            }
            else
            {
                translationLookupMap = new Dictionary<string, object>();
                workingValue.Tags.Add(DisplayCoreValueTranslationTagKey, translationLookupMap);
            }

            List<string> displayValues = new List<string>();
            // The translated value map gives the choices of list, radio and check controls.
            // Duplicate display strings appear once, and each string maps back to the first key
            // that produced it.
            Dictionary<object, object> valueMap = (Dictionary<object, object>)translation.Translate(workingValue, TranslatableProperty.ValueMap);
            foreach (object key in valueMap.Keys)
            {
                string value = valueMap[key].ToString();

                if (!displayValues.Contains(value))
                {
                    displayValues.Add(value);
                }

                if (!translationLookupMap.ContainsKey(value))
                {
                    translationLookupMap.Add(value, key);
                }
            }

            return displayValues.ToArray();
        }

		/// <summary>
		/// Creates a property value range which represents the interval of valid numeric values.
		/// </summary>
		/// <param name="property">The property definition.</param>
		/// <param name="workingValue">The working element.</param>
        /// <returns>The constructed range property.</returns>
        private static IPropertyValueRange GeneratePropertyValueRange(SimpleProperty property, IWorkingValue workingValue)
		{
			IRange range = workingValue.Range;

			// Item ranges are shown as list choices, so they get no numeric range.
			if (range.GetType().IsGenericType && range.GetType().GetGenericTypeDefinition() == typeof(ItemRange<>))
			{ // Ignore item ranges.
				return null;
			}

			if (range.GetType() == typeof(StringLengthRange))
			{
				StringLengthRange stringRange = range as StringLengthRange;
				// String length range example: MaxLength 40 gives a range from 0 to 40 with step
				// 0.
				return new PropertyValueRange<int>(0, stringRange.MaxLength, 0);
			}
			else
			{
				return GenerateGenericPropertyValueRange(workingValue, workingValue.Value.GetType());
			}
		}

		/// <summary>
		/// Calls PropertyValueRange's constructor generically, given one of its base types.
		/// </summary>
		/// <param name="workingValue">The IWorkingValue instance to base the new IPropertyValueRange instance off of.</param>
		/// <param name="baseType">Type of the property value type.</param>
		/// <returns>The newly constructed IPropertyValueRange instance.</returns>
		private static IPropertyValueRange GenerateGenericPropertyValueRange(IWorkingValue workingValue, Type baseType)
		{
			IRange range = workingValue.Range;

			Type pvr = typeof(PropertyValueRange<>);
			Type[] types = new[] { baseType, baseType, baseType };
			ConstructorInfo ctor = pvr.MakeGenericType(baseType).GetConstructor(types);

			PropertyInfo minValProp = range.GetType().GetProperty("MinValue");
			PropertyInfo maxValProp = range.GetType().GetProperty("MaxValue");

			object[] args = new object[]
				{
					// Use reflection to check the range type without requiring
					// the generic type.
					minValProp.GetValue(range, null),
					maxValProp.GetValue(range, null),
					null,
				};

			IPropertyValueRange retVal = (IPropertyValueRange)ctor.Invoke(args);

			// Example: with both ends excluded the boundary becomes ExcludeMin | ExcludeMax. With
			// both included it stays Unbounded.
			retVal.Boundary = RangeBoundaries.Unbounded;
			if ((bool)range.GetType().GetProperty("MinValueIncluded").GetValue(range, null) == false)
            {
				retVal.Boundary = RangeBoundaries.ExcludeMin;
			}

			if ((bool)range.GetType().GetProperty("MaxValueIncluded").GetValue(range, null) == false)
			{
				retVal.Boundary = retVal.Boundary | RangeBoundaries.ExcludeMax;
			}

			return retVal;
		}

		/// <summary>
		/// Creates a default range for certain numeric types where a range wasn't specified.
		/// </summary>
		/// <param name="value">The numeric value to base the default range off of.</param>
		/// <param name="stepSizeStr">The step size to use in the range.</param>
		/// <returns>The constructed property value range.</returns>
        private IPropertyValueRange CreateDefaultPropertyValueRange(object value, string stepSizeStr)
		{
			Type type = value.GetType();

			// The value's type must provide static MinValue and MaxValue fields and a
			// Parse(string, IFormatProvider) method, as the built-in numeric types do. Example: an
			// int value gives the range Int32.MinValue to Int32.MaxValue.
			MethodInfo mi = type.GetMethod("Parse", new[] { typeof(string), typeof(IFormatProvider) });
			FieldInfo minField = type.GetField("MinValue");
			FieldInfo maxField = type.GetField("MaxValue");
			ConstructorInfo pvrCtor = typeof(PropertyValueRange<>).MakeGenericType(type).GetConstructor(new[] { type, type, type });

			object[] args = new[]
				{
					minField.GetValue(value),
					maxField.GetValue(value),
					mi.Invoke(type, new object[] { stepSizeStr, new CultureInfo("en-US") }),
				};

			return (IPropertyValueRange)pvrCtor.Invoke(args);
		}

        /// <summary>
        /// Creates a property control for a property value.
        /// </summary>
        /// <param name="property">The property layout.</param>
        /// <param name="workingValue">The value to work on.</param>
        /// <param name="propertyValue">The property value.</param>
        private void GenerateAndSetPropertyControl(SimpleProperty property, IWorkingValue workingValue, AdapterPropertyValue propertyValue)
		{
            ControlType controlType;

            // Do we actually have a DisplayValue for this roperty?  If not, use a default control for this property.
            if (property.DisplayValue != null && property.DisplayValue.Control != null)
            {
                // We have a control property at the specified location in the layout file.  Use that.
                controlType = property.DisplayValue.Control.ControlType;
            }
            else
            {
                // We don't have a control property at the specified location in the layout file.  Use
                // a default control based on the type of the working value.
                controlType = GetDefaultControlType(workingValue);
            }

            IPropertyCtrl control;
			switch (controlType)
			{
				case ControlType.Textbox:
					control = new PropertyTextboxCtrl(false);
					break;

				case ControlType.ListBox:
                    control = new PropertyListboxCtrl(GetDisplayValues(workingValue));
					break;

				case ControlType.Checkbox:
                    control = new PropertyCheckboxCtrl(GetDisplayValues(workingValue), true);
					break;

				case ControlType.MultilineTextbox:
					control = new PropertyMultilineTextboxCtrl();

					// Editing a collection as text is allowed only if CollectionCanBeModified
					// agrees. A property that is already read-only stays read-only.
					if (!propertyValue.ReadOnly && IsGenericCollection(workingValue.Value))
					{
						propertyValue.ReadOnly = !CollectionCanBeModified((IEnumerable)workingValue.Value);
					}
					break;

				case ControlType.RadioButton:
					control = new PropertyRadioButtonCtrl(GetDisplayValues(workingValue));
					break;

				case ControlType.Trackbar:
					control = new PropertyTrackBarCtrl(false, string.Empty);
                    if (propertyValue.Range == null)
                    {
                        propertyValue.Range = CreateDefaultPropertyValueRange(workingValue.Value, ((RangeControl)property.DisplayValue.Control).StepSize);
                    }
                    break;

				case ControlType.UpDownControl:
					control = new PropertyUpDownCtrl();
                    if (propertyValue.Range == null)
                    {
						propertyValue.Range = CreateDefaultPropertyValueRange(workingValue.Value, ((RangeControl)property.DisplayValue.Control).StepSize);
					}
					break;

				case ControlType.CustomActionButton:
					CustomActionButtonControl customButton = (CustomActionButtonControl)property.DisplayValue.Control;
					control = new PropertyCustomCtrl(false, customButton.ButtonText, workingValue.Value);
					// A read-only value keeps its button usable only when EnableOnReadOnly is set.
					// A writable value is never made read-only here.
					propertyValue.ReadOnly = propertyValue.ReadOnly ? !customButton.EnableOnReadOnly : false;
					propertyValue.ButtonActionSource = customButton.ActionSource;
					break;

				default:
					control = null;
					break;
			}

            propertyValue.PropertyControl = control;
        }

        /// <summary>
        /// Check whether an IEnumerable can be modified.
        /// </summary>
        /// <param name="collection">The enumeration to check.</param>
        /// <returns>True if the component can be modified, false otherwise.</returns>
        private static bool CollectionCanBeModified(IEnumerable collection)
        {
            if (collection.GetType().IsGenericType == false)
            {
                return false;
            }

			Type innerType = collection.GetType().GetGenericArguments()[0];
			Type iCollection = typeof(ICollection<>).MakeGenericType(innerType);

        	if (!iCollection.IsInstanceOfType(collection))
            {
                return false;
            }

            // Collections can be modified if they're not read-only...
            if ((bool)iCollection.GetMethod("get_IsReadOnly", new Type[] { }).Invoke(collection, null))
            {
                return false;
            }

            var interfaces = new List<Type>(innerType.GetInterfaces());
            Type iEquatable = typeof(IEquatable<>).MakeGenericType(innerType);
            if (!interfaces.Contains(typeof(IConvertible)) || !interfaces.Contains(iEquatable))
            {
                return false;
            }

			return true;
        }

        /// <summary>
        /// Gets default control type for a given working value.
        /// </summary>
        /// <param name="workingValue">The value to work on.</param>
        /// <returns>The default property control.</returns>
        private static ControlType GetDefaultControlType(IWorkingValue workingValue)
        {
            ControlType controlType;
			// The checks run in order: bool, then non-flags enum, then item range, then other
			// enumerables except string, then text box. Flags enums fall through to the text box.
			// Enumerables get Default, which creates no control.
			if (workingValue.Value.GetType() == typeof(bool))
            {
                controlType = ControlType.Checkbox;
            }
			else if (workingValue.Value.GetType().IsEnum && !workingValue.Value.GetType().IsDefined(typeof(FlagsAttribute), false))
			{
				controlType = ControlType.ListBox;
			} 
			else if (workingValue.Range != null && workingValue.Range.GetType().IsGenericType &&
					workingValue.Range.GetType().GetGenericTypeDefinition() == typeof(ItemRange<>))
			{
				controlType = ControlType.ListBox;
            }
			else if (workingValue.Value is IEnumerable && !(workingValue.Value is String))
			{
				controlType = ControlType.Default;
			}
			else
			{
				controlType = ControlType.Textbox;
			}

            return controlType;
        }

        /// <summary>
        /// Creates a value formatter for the given custom value formatter definition.
        /// </summary>
        /// <param name="customValueFormatter"></param>
        /// <returns></returns>
		private DisplayValueFormatter GenerateValueFormatter(ICustomValueFormatter customValueFormatter)
		{
			DisplayValueFilter filter = new DisplayValueFilter();
            filter.FilterMap = new Dictionary<string, object>(customValueFormatter.FilterMap.Count);
            foreach (KeyValuePair<string, object> pair in customValueFormatter.FilterMap)
            {
                filter.FilterMap.Add(pair);
            }

            return new DisplayValueFormatter(filter) { FormatProvider = customValueFormatter.FormatProvider, Format = customValueFormatter.Format };
		}

        /// <summary>
        /// Determines wether the properties should be hidden from the display context.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>True, if the property shall be hidden, otherwise false.</returns>
        private bool HideProperty(SimpleProperty property)
		{
			// Check whether the property should be displayed.
			if (property.DisplayRules != null && !string.IsNullOrEmpty(source.DisplayContext))
			{
				foreach (DisplayRule displayRule in property.DisplayRules)
				{
					if (displayRule.DisplayContext == source.DisplayContext &&
						displayRule.DislpaySwitches == DisplaySwitches.Hide)
					{
						return true;
					}
				}
			}

			return false;
		}

        internal bool LockProperty(SimpleProperty property)
        {
            // Check whether the property should be locked.
            if (property.DisplayRules != null && !string.IsNullOrEmpty(source.DisplayContext))
            {
                foreach (DisplayRule displayRule in property.DisplayRules)
                {
                    if (displayRule.DisplayContext == source.DisplayContext &&
                        displayRule.DislpaySwitches == DisplaySwitches.ReadOnly)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region VariableParsing

        /// <summary>
        /// Resolves a complex data model string with the internal varable manager.
        /// </summary>
        /// <remarks>
        /// As a side effect, this method changes the variable manager's local scope
        /// because it has to process local variables.
        /// </remarks>
        private string ResolveComplexDataModelString(ComplexDataModelString str)
        {
            // The string's own variables are in scope only for this one substitution.
            variableManager.PushContext(str.Variables);
            string rv = variableManager.SubstituteVariables(str.BaseString);
            variableManager.Pop();
            return rv;
        }

        /// <summary>
        /// Resolves a complex data model string with the internal varable manager and adds all used variables to 
        /// the given list or values of working value dependants.
        /// </summary>
        /// <remarks>
        /// As a side effect, this method changes the variable manager's local scope
        /// because it has to process local variables.
        /// </remarks>
        private string ResolveComplexDataModelString(ComplexDataModelString str, ICollection<IWorkingValue> dependencies)
        {
            ICollection<IWorkingValue> localDependencies = variableManager.PushContext(str.Variables);
            string rv = variableManager.SubstituteVariables(str.BaseString);
            variableManager.Pop();

            // Variables of the string that are bound to working values are added to the caller's
            // dependencies without duplicates, so the owning node is refreshed when any of them
            // changes.
            foreach (IWorkingValue dependency in localDependencies)
            {
                if (!dependencies.Contains(dependency))
                {
                    dependencies.Add(dependency);
                }
            }

            return rv;
        }

        /// <summary>
        /// This uses a string and a list of Variables/Values to create a substituted string.
        /// </summary>
        /// <remarks>
        /// <para>
        /// As a side effect, this method changes the variable manager's local scope.
        /// </para>
        /// <para>
        /// If a set of variable definitions is given, it will first add the variable definitions
        /// to the variable managers local scope in the order given by the list. then it will
        /// substitute all variables of the input string and pop the pushed variable definitions.
        /// </para>
        /// <para>
        /// Otherwise, this method simply calls the variable managers <see cref="VariableManager.SubstituteVariables">SubstituteVariables</see>
        /// - so it becomes useful only if all necessary variable definitions are placed anywhere
        /// in the variable scope hierarchy.
        /// </para>
        /// </remarks>
		private string ResolveString(string str, IList<VariableDefinitionBase> vars)
		{
            // Without a variable list, only what is already in scope is used for substitution, and
            // nothing is pushed or popped.
            if (vars != null)
            {
                variableManager.PushContext(vars);
            }

			string rv = variableManager.SubstituteVariables(str);

            if (vars != null)
            {
                variableManager.Pop();
            }

			return rv;
		}
        #endregion

        #region Control methods

        /// <summary>
        /// Trys to get the direct assigned control from the given simple property.
        /// </summary>
        /// <param name="propertyDefinition">The property definition to try retrieval from.</param>
        /// <returns>The found instance or null if no instance could be resolved.</returns>
        private static Control TryGetControl(SimpleProperty propertyDefinition)
        {
            if (propertyDefinition != null && propertyDefinition.DisplayValue != null)
            {
                return propertyDefinition.DisplayValue.Control;
            }

            return null;
        }

        /// <summary>
        /// Tryies to resolve a custom value formatter and all needed data as described in the
        /// given custom action source.
        /// </summary>
        /// <param name="customActionSource">The custom action dources to try to resolve the formatter.</param>
        /// <param name="methodInfo">Out parameter that will represent the method to invoke.</param>
        /// <param name="invokationObj">Out parameter that will represent the invocation object.</param>
        /// <returns>True, if resolving succeeded or false otherwise.</returns>
        private bool TryResolveFormatter(CustomActionSource customActionSource, out MethodInfo methodInfo, out object invokationObj)
        {
            Type type = null;

            // Same resolution rules as TryResolveCustomAction, matched by formatter id.
            if (customActionSource.TypeName == null)
            {
                type = source.GetType();
                invokationObj = source;
            }
            else
            {
                type = torneTec.HostCoreServer.AssemblyLoader.GetType(customActionSource.TypeName);
                invokationObj = null;
            }

            if (type != null)
            {
                foreach (MethodInfo mi in type.GetMethods())
                {
                    foreach (object o in mi.GetCustomAttributes(typeof(AdapterCustomValueFormatterAttribute), false))
                    {
                        AdapterCustomValueFormatterAttribute formatterAttribute = o as AdapterCustomValueFormatterAttribute;

                        if (formatterAttribute != null &&
                            formatterAttribute.FormatterId == customActionSource.ActionId)
                        {
                            methodInfo = mi;
                            return true;
                        }
                    }
                }
            }

            methodInfo = null;
            invokationObj = null;
            return false;
        }

        private bool TryResolveParser(CustomActionSource customActionSource, out MethodInfo methodInfo, out object invokationObj)
        {
            Type type = null;

            // Same resolution rules as TryResolveCustomAction, matched by parser id.
            if (customActionSource.TypeName == null)
            {
                type = source.GetType();
                invokationObj = source;
            }
            else
            {
                type = torneTec.HostCoreServer.AssemblyLoader.GetType(customActionSource.TypeName);
                invokationObj = null;
            }

            if (type != null)
            {
                foreach (MethodInfo mi in type.GetMethods())
                {
                    foreach (object o in mi.GetCustomAttributes(typeof(AdapterCustomValueParserAttribute), false))
                    {
                        AdapterCustomValueParserAttribute parserAttribute = o as AdapterCustomValueParserAttribute;

                        if (parserAttribute != null &&
                            parserAttribute.ParserId == customActionSource.ActionId)
                        {
                            methodInfo = mi;
                            return true;
                        }
                    }
                }
            }

            methodInfo = null;
            invokationObj = null;
            return false;
        }
        #endregion
    }
}
