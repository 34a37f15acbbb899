using System;
using System.Collections.Generic;
using torneTec.ConfigurationDesk.PropertyConfiguration;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.HostCoreServer.DataModelActions;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Connects the model filled by the DataModelDisplayAdapter with the DataModelActions model,
    /// either of a DataModel object of the current project if in runtime or a DataModel object created
    /// from an existing configuration file.
    /// </summary>
    internal class DataModelToPropertyConnector : MarshalByRefObject
    {
        /// <summary>
        /// Each of these four lists is created once and exposed without a setter. The lists are
        /// refilled in place by the SelectData and CreateTree calls.
        /// </summary>
        IList<AdapterPropertyValue> displayingProperties = new List<AdapterPropertyValue>();
        IList<AdapterPropertyNode> displayCategories = new List<AdapterPropertyNode>();
        IList<AdapterTreeNodeItem> displayTreeItems = new List<AdapterTreeNodeItem>();
        IList<AdapterPropertyValue> displayLabels = new List<AdapterPropertyValue>();
        /// <summary>
        /// workingValue is fixed at construction; cachedWorkingValue stays null until set.
        /// </summary>
        IWorkingValue workingValue;
        CachedWorkingValue cachedWorkingValue;
        ModificationType modificationType;
        /// <summary>
        /// Starts true, so a forced update applies until it is turned off.
        /// </summary>
        bool forceUpdate = true;
        /// <summary>
        /// Starts null; raising it needs a null check.
        /// </summary>
        EventHandler<ActionEventArgs> eventHandler = null;

        public DataModelToPropertyConnector(IWorkingValue workingValue)
        {
            this.workingValue = workingValue;
        }

        /// <summary>
        /// Used in an inspect value environment.
        /// Holds the cached, backed-up working value.
        /// </summary>
        public IWorkingValue WorkingValue
        {
            get
            {
                return workingValue;
            }
        }

        /// <summary>
        /// Used in an configure environment.
        /// Holds the cached, backed-up working value.
        /// </summary>
        public CachedWorkingValue CachedWorkingValue
        {
            get
            {
                return cachedWorkingValue;
            }
            set
            {
                cachedWorkingValue = value;
            }
        }

        /// <summary>
        /// List of AdapterPropertyValues of the last SelectData call.
        /// </summary>
        public IList<AdapterPropertyValue> DisplayingProperties
        {
            get { return displayingProperties; }
        }

        /// <summary>
        /// List of AdapterPropertyNodes of the last SelectData call.
        /// </summary>
        public IList<AdapterPropertyNode> DisplayCategories
        {
            get { return displayCategories; }
        }

        /// <summary>
        /// List of AdapterTreeNodeItems of the last CreateTree call.
        /// </summary>
        public IList<AdapterTreeNodeItem> DisplayTreeItems
        {
            get { return displayTreeItems; }
        }

        /// <summary>
        /// List of AdapterPropertyValues of the last CreateTree call.
        /// </summary>
        public IList<AdapterPropertyValue> DisplayLabels
        {
            get { return displayLabels; }
        }

        /// <summary>
        /// Modiciation type of the last property call.
        /// This is needed to decide what evey time an ICellEditor is to called.
        /// </summary>
        public ModificationType ModificationType
        {
            get
            {
                return modificationType;
            }
            set
            {
                modificationType = value;
            }
        }

        /// <summary>
        /// Specifies if a ForceUpdate update should be done for every setting of the PropertyGridAdapter.
        /// </summary>
        public bool ForceUpdate
        {
            get
            {
                return forceUpdate;
            }
            set
            {
                forceUpdate = value;
            }
        }

        public EventHandler<ActionEventArgs> EventHandler
        {
            get
            {
                return eventHandler;
            }
            set
            {
                eventHandler = value;
            }
        }
    }
}
