using System;
using System.Collections.Generic;
using torneTec.Common.PropertyConfiguration.Adapter;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer.Translation;

namespace torneTec.HostCoreServer.DataModelDisplay
{
  /// <summary>
  /// Represents an adapter tree item in the COS data model that does not originate from VariableManager.
  /// </summary>
  public class AdapterTreeNodeItem : TreeNodeItem, IAdapterTreeNode
  {
    #region Variables + Constructor 
    
    private TreeItemType xmlDefinition = null;

    private string labelKey = null;
    private string labelResource = null;

    private string descriptionKey = null;
    private string descriptionResource = null;

    private string iconKey = null;
    private string iconResource = null;

    private Dictionary<string, CustomActionSource> contextMenuActions = null;
    private Dictionary<string, IWorkingElement> contextMenuSenders = null;

    private VariableManager variableSnapshot;
    private ICollection<IWorkingValue> dependencies = null;
    #endregion

    /// <summary>
    /// Standard constructor.
    /// </summary>
    /// <param name="label"></param>
    /// <param name="labelResource"></param>
    public AdapterTreeNodeItem(string label, string labelResource)
      : base(label)
    {
      this.labelKey = label;
    }

    internal AdapterTreeNodeItem GetMatchingSubTreeItem(AdapterTreeNodeItem reference)
    {
      String idTypePath = reference.GetTypePath();
      List<AdapterTreeNodeItem> potentialMatches = new List<AdapterTreeNodeItem>();
      // The foreach cast assumes every child is an AdapterTreeNodeItem; any other child type
      // throws InvalidCastException.
      foreach (AdapterTreeNodeItem childTreeItem in TreeNodeItems)
      {
        if (childTreeItem.GetTypePath() == idTypePath && DependenciesMatch(childTreeItem.Dependencies, reference.Dependencies))
        {
          //match found, return it (if names match)
          if (childTreeItem.DisplayName == reference.DisplayName)
          {
            return childTreeItem;
          }
          else
            potentialMatches.Add(childTreeItem);
        }
      }
      //theoretically impossible there are potential problems consistency-check is done where PropertyTree gets built!
      if (potentialMatches.Count > 0) //no match, return first node with matching path (will be renamed) or NULL
        return potentialMatches[0];

      return null;
    }

    internal AdapterPropertyNode GetMatchingCategory(AdapterPropertyNode reference)
    {
      String idTypePath = reference.GetTypePath();
      List<AdapterPropertyNode> potentialMatches = new List<AdapterPropertyNode>();


      // Every property node is cast to AdapterPropertyNode, so mixed node types throw here.
      foreach (AdapterPropertyNode childNode in PropertyNodes)
      {
        if (childNode.GetTypePath() == idTypePath && DependenciesMatch(childNode.Dependencies, reference.Dependencies))
        {
          //match found, return it (if names match)
          if (childNode.DisplayName == reference.DisplayName)
          {
            return childNode;
          }
          else
            potentialMatches.Add(childNode);
        }
      }

      //theoretically impossible there are potential problems consistency-check is done where PropertyTree gets built!
      if (potentialMatches.Count > 0) //no match, return first node with matching path (will be renamed) or NULL
        return potentialMatches[0];

      return null;
    }

    /// <summary>
    /// Returns YES if <paramref name="reference"/> and compare contain the same dependencies.
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="compare"></param>
    /// <returns></returns>
    internal static bool DependenciesMatch(ICollection<IWorkingValue> reference, ICollection<IWorkingValue> compare)
    {
      // Both collections must be non-null, or this throws; an unassigned Dependencies on either
      // node fails the match.
      if (reference.Count != compare.Count)
        return false;

      // Equal count plus containment ignores order, but duplicates can fool it: {x, x} and {x, y}
      // match in this direction.
      foreach (IWorkingValue workVal in reference)
      {
        if (!compare.Contains(workVal))
          return false;
      }

      return true;
    }

    #region public properties
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    public string LabelKey
    {
      get { return this.labelKey; }
      set 
      { 
        // Name is kept identical to the key because the translators use it as the key and as the
        // untranslated fallback.
        this.labelKey = value;
				//always set the same name here!
				//necessary for default translation, working without a resource
				Name = value; 
      }
    }

    /// <summary>
    /// Gets or sets the LabelResource.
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

    #region internal properties

    /// <summary>
    /// Gets the context menu actions.
    /// </summary>
    internal Dictionary<string,CustomActionSource> ContextMenuActions
    {
      get 
      { 
        // Created lazily, so the getter never returns null unless null is assigned explicitly
        // through the setter.
        if (contextMenuActions == null)
        {
          contextMenuActions = new Dictionary<string, CustomActionSource>();
        }

        return contextMenuActions; 
      }
      set { contextMenuActions = value; }
    }

    /// <summary>
    /// Gets the context menu senders.
    /// </summary>
    internal Dictionary<string, IWorkingElement> ContextMenuSenders
    {
      get
      {
        if (contextMenuSenders == null)
        {
          contextMenuSenders = new Dictionary<string, IWorkingElement>();
        }

        return contextMenuSenders;
      }
      set { contextMenuSenders = value; }
    }


    /// <summary>
    /// Returns matching TreeItem within the ICollection.
    /// </summary>
    /// <param name="reference"></param>
    /// <param name="treeNodeItems"></param>
    /// <returns></returns>
    internal static AdapterTreeNodeItem GetMatch(AdapterTreeNodeItem reference, ICollection<ITreeNodeItem> treeNodeItems)
    {
      String idTypePath = reference.GetTypePath();
      List<AdapterTreeNodeItem> potentialMatches = new List<AdapterTreeNodeItem>();
      // Throws InvalidCastException if the collection holds an ITreeNodeItem that is not an
      // AdapterTreeNodeItem.
      foreach (AdapterTreeNodeItem childTreeItem in treeNodeItems)
      {
        if (childTreeItem.GetTypePath() == idTypePath && DependenciesMatch(childTreeItem.Dependencies, reference.Dependencies))
        {
          //match found, return it (if names match)
          if (childTreeItem.DisplayName == reference.DisplayName)
          {
            return childTreeItem;
          }
          else
            potentialMatches.Add(childTreeItem);
        }
      }
      //theoretically impossible there are potential problems consistency-check is done where PropertyTree gets built!
      if (potentialMatches.Count > 0) //no match, return first node with matching path (will be renamed) or NULL
        return potentialMatches[0];

      return null;
    }

    internal string GetTypePath()
    {
      string path = string.Empty;
      AdapterTreeNodeItem parentItem = Parent as AdapterTreeNodeItem;
      if (parentItem != null)
      {
        // Example: parent Id "p" and own Id "q" give "p/q"; only AdapterTreeNodeItem parents add a
        // segment.
        path = parentItem.GetTypePath() + "/";
      }
      // Throws if XmlDefinition is still null.
      path += xmlDefinition.Id;
      return path;
    }

    #endregion

    #region internal properties

    /// <summary>
    /// Gets the matching XML definition.
    /// </summary>
    internal TreeItemType XmlDefinition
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

    #region IAdapterTreeNode Member

    string IAdapterTreeNode.LayoutId
    {
      get
      {
        // A missing definition yields null here instead of throwing.
        if (xmlDefinition == null)
          return null;
        return xmlDefinition.Id;
      }
    }

    string IAdapterTreeNode.Label
    {
      get { return labelKey; }
    }

    string IAdapterTreeNode.LabelResource
    {
      get { return labelResource; }
    }

    string IAdapterTreeNode.Description
    {
      get { return descriptionKey; }
    }

    string IAdapterTreeNode.DescriptionResource
    {
      get { return descriptionResource; }
    }

    string IAdapterTreeNode.IconName
    {
      get { return iconKey; }
    }

    string IAdapterTreeNode.IconResource
    {
      get { return iconResource; }
    }

    #endregion

  }
}
