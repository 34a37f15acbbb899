using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.HostCoreServer.DataModelDisplay;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.DataModelDisplay
{
  /// <summary>
  /// Represents a category node of an adapter tree item in the COS data model that does not originate from VariableManager.
  /// </summary>
  public class AdapterPropertyNode : PropertyNode, IAdapterCategory
  {
    #region Variables + Constructor 
    
    /// <summary>
    /// Must be assigned before GetTypePath is called, which dereferences it without a check.
    /// </summary>
    private Xml.Category xmlDefinition = null;

    private string labelKey = null;
    private string labelResource = null;

    private string descriptionKey = null;
    private string descriptionResource = null;

    private string iconKey = null;
    private string iconResource = null;

    private VariableManager variableSnapshot;
    private ICollection<IWorkingValue> dependencies = null;
    #endregion

    /// <summary>
    /// Standard constructor.
    /// </summary>
    /// <param name="label"></param>
    /// <param name="labelResource"></param>
    public AdapterPropertyNode(string label, string labelResource)
      : base(label)
    {
      // Only the key field is set; Name comes from the base constructor with the same label, and
      // labelResource is ignored here and has to be set through LabelResource.
      this.labelKey = label;
    }

    /// <summary>
    /// Returns the matching AdapterPropertyNode if it's already contained in the parent of <paramref name="reference"/>.
    /// A matching AdapterPropertyNode has the same id and the same dependencies as the given reference.
    /// </summary>
    /// <param name="reference"></param>
    /// <returns></returns>
    internal AdapterPropertyNode GetMatchingSubCategory(AdapterPropertyNode reference)
    {
      // Candidates must match both the type path and the dependency set; the display name only
      // picks among them.
      String idTypePath = reference.GetTypePath();
      List<AdapterPropertyNode> potentialMatches = new List<AdapterPropertyNode>();
      // Only direct children are searched, and items that are not AdapterPropertyNode are skipped.
      foreach (IPropertyItem propItem in PropertyItems)
      {
        AdapterPropertyNode adapterPropNode = propItem as AdapterPropertyNode;
        if (adapterPropNode != null && adapterPropNode.GetTypePath() == idTypePath && AdapterTreeNodeItem.DependenciesMatch(adapterPropNode.Dependencies, reference.Dependencies))
        {
          //match found, return it (if names match)
          if (adapterPropNode.DisplayName == reference.DisplayName)
          {
            return adapterPropNode;
          }
          else
            potentialMatches.Add(adapterPropNode);
        }
      }
      //theoretically impossible there are potential problems consistency-check is done where PropertyTree gets built!
      if (potentialMatches.Count > 0) //no match, return first node with matching path (will be renamed) or NULL
        return potentialMatches[0];

      // Null means no child has the same type path and dependencies.
      return null;
    }

    /// <summary>
    /// Returns the AdapterPropertyValue representing the passed workingValume.
    /// </summary>
    /// <param name="workingValue"></param>
    /// <returns></returns>
    internal AdapterPropertyValue GetProperty(IWorkingValue workingValue)
    {
      foreach (IPropertyItem propItem in PropertyItems)
      {
        AdapterPropertyValue propval = propItem as AdapterPropertyValue;
        // Matching is by reference identity of the working value, not by value equality.
        if (propval != null && propval.WorkingValue == workingValue)
        {
          return propval;
        }
      }
      return null;
    }

    #region IAdapterCategory Member

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string LabelKey
    {
      get { return this.labelKey; }
      set 
      { 
        this.labelKey = value;
        //always set the same name here!
        //necessary for default translation, working without a resource
        Name = value; 
      }
    }





    /// <summary>
    /// Gets or sets the labelResource.
    /// </summary>
    public string LabelResource
    {
      get { return labelResource; }
      set { labelResource = value; }
    }

    /// <summary>
    /// Gets or sets the IconKey.
    /// </summary>
    public string IconKey
    {
      get { return iconKey; }
      set { iconKey = value; }
    }

    /// <summary>
    /// Gets or sets the IconResource.
    /// </summary>
    public string IconResource
    {
      get { return iconResource; }
      set { iconResource = value; }
    }

    /// <summary>
    /// Gets or sets the DescriptionKey.
    /// </summary>
    public string DescriptionKey
    {
      get { return descriptionKey; }
      set { descriptionKey = value; }
    }

    /// <summary>
    /// Gets or sets the DescriptionResource.
    /// </summary>
    public string DescriptionResource
    {
      get { return descriptionResource; }
      set { descriptionResource = value; }
    }

    #endregion

    #region internal helper methods

    /// <summary>
		/// Returns the type path, created from all XmlDefinitions' IDs of the top-down path.
		/// </summary>
		/// <returns></returns>
		internal string GetTypePath()
    {
      string path = String.Empty;
      AdapterPropertyNode parentNode = Parent as AdapterPropertyNode;
      if (parentNode != null)
      {
        // Example: a root with Id "a" and a child with Id "b" give "a/b"; recursion stops at the
        // first parent that is not an AdapterPropertyNode.
        path = parentNode.GetTypePath() + "/";
      }
      // Throws if XmlDefinition was never assigned.
      path += xmlDefinition.Id;
      return path;
    }

    #endregion

    #region internal properties

    /// <summary>
    /// The layout XML definition.
    /// </summary>
    internal torneTec.HostCoreServer.DataModelDisplay.Xml.Category XmlDefinition
    {
      get { return xmlDefinition; }
      set { xmlDefinition = value; }
    }

    /// <summary>
    /// The VariableManger snapshot that was used to create this PropertyValue.
    /// </summary>
    internal VariableManager VariableSnapshot
    {
      get { return variableSnapshot; }
      set { variableSnapshot = value; }
    }

    /// <summary>
    /// Gets or sets the dependencies.
    /// </summary>
    /// <value>The dependencies.</value>
    internal ICollection<IWorkingValue> Dependencies
    {
      get { return dependencies; }
      set { dependencies = value; }
    }

    #endregion
    #region IAdapterCategory Member

    string IAdapterCategory.LayoutId
    {
      // Unlike GetTypePath, this tolerates a missing definition and reports null.
      get { if (xmlDefinition == null) 
        return null; 
        return xmlDefinition.Id;}
    }

    string IAdapterCategory.Label
    {
      // The interface exposes the keys under the names Label, Description and IconName.
      get { return labelKey; }
    }

    string IAdapterCategory.LabelResource
    {
      get { return labelResource; }
    }

    string IAdapterCategory.Description
    {
      get { return descriptionKey; }
    }

    string IAdapterCategory.DescriptionResource
    {
      get { return descriptionResource; }
    }

    string IAdapterCategory.IconName
    {
      get { return iconKey; }
    }

    string IAdapterCategory.IconResource
    {
      get { return iconResource; }
    }

    #endregion
  }
}
