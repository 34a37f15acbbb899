using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.HostCoreServer.DataModelDisplay.Xml;

namespace torneTec.HostCoreServer.DataModelDisplay
{
  /// <summary>
  /// Represents a leaf in the COS tree which is no category valume (see <see cref="AdapterPropertyNode"/>).
  /// May, but does not have to represent a working value. Used by Fieldbus and CANdbFile Adapters.
  /// </summary>
	public class AdapterPropertyValue : PropertyValue
	{
    #region Variables + Constructor

    private torneTec.HostCoreServer.DataModelDisplay.Xml.SimpleProperty xmlDefinition = null;
    private torneTec.HostCoreServer.IWorkingValue workingValue;
    private torneTec.HostCoreServer.DataModelDisplay.Xml.CustomActionSource actionSource = null;
    private IList<InfoBarItem> infoBarItems = null;

    private VariableManager variableSnapshot;

    /// <summary>
    /// Standard constructor.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="displayName"></param>
    /// <param name="value"></param>
    public AdapterPropertyValue(String name, String displayName, Object value)
      : base(name, value)
    {
      // The display name is set separately from the name, so the shown text can differ from the
      // identifying name.
      base.DisplayName = displayName;
    }

    #endregion

    #region properties used for display & synchro

    /// <summary>
    /// Gets the matching XML definition.
    /// </summary>
    internal torneTec.HostCoreServer.DataModelDisplay.Xml.SimpleProperty Definition
    {
      get { return xmlDefinition; }
      set { xmlDefinition = value; }
    }

    /// <summary>
    /// Gets a working value, if represented one.
    /// </summary>
    public torneTec.HostCoreServer.IWorkingValue WorkingValue
    {
      // Null when the leaf represents no working value; AdapterPropertyNode.GetProperty compares
      // it by reference.
      get { return workingValue; }
      set { workingValue = value; }
    }

    /// <summary>
    /// Gets the custom action source.
    /// </summary>
    internal torneTec.HostCoreServer.DataModelDisplay.Xml.CustomActionSource ButtonActionSource
    {
      get { return actionSource; }
      set { actionSource = value; }
    }

    /// <summary>
    /// Gets the map containing InfoBar display information.
    /// </summary>
    internal IList<InfoBarItem> InfoBarItems
    {
      // Null until assigned; there is no lazy creation as there is for the context menu
      // dictionaries.
      get { return infoBarItems; }
      set { infoBarItems = value; }
    }

    /// <summary>
    /// Gets or sets the variable snapshot.
    /// </summary>
    /// <value>The variable snapshot.</value>
    internal VariableManager VariableSnapshot
    {
      get { return variableSnapshot; }
      set { variableSnapshot = value; }
    }

    #endregion
  }

  /// <summary>
  /// Represents a name/value pair where values are supposed to be part of a collection.
  /// </summary>
  internal class InfoBarItem
  {
    /// <summary>
    /// Both fields are readonly, so an item cannot change after construction.
    /// </summary>
    private readonly string name;
    private readonly string value;

    /// <summary>
    /// Null name or value is accepted and stored as given.
    /// </summary>
    internal InfoBarItem(string name, string value)
    {
      this.name = name;
      this.value = value;
    }

    internal string Name
    {
      get { return name; }
    }

    internal string Value
    {
      get { return value; }
    }
  }
}
