using System;
using System.Collections.Generic;
using torneTec.HostCoreServer.DataModelDisplay.Xml;
using torneTec.HostCoreServer.Translation;
using torneTec.HostCoreServer.DataModelDisplay;

namespace torneTec.HostCoreServer.Translation
{
  /// <summary> 
  /// Implementation of <see cref="TranslatorPlugin"/>.
  /// Used to translate "Adapter Property Nodes".
  /// <br/><see cref="TranslatableProperty.Name"/>: <see cref="AdapterPropertyNode.XmlDefinition"/>.Label
  /// <br/><see cref="TranslatableProperty.Description"/>: <see cref="AdapterPropertyNode.XmlDefinition"/>.Description
  /// <br/><see cref="TranslatableProperty.Icon"/>: <see cref="AdapterPropertyNode.XmlDefinition"/>.Icon
  /// <note>Derived <see cref="AdapterPropertyNode"/> from <see cref="TranslatorPlugin"/> will be treaded as <paramref name="entity"/> of the respective plugin (via <see cref="IDMDataModelItem"/> as <c>entity</c> description).</note>
  /// </summary>
  [TranslatorPlugin(typeof(IAdapterCategory), DefaultPlugin = true)]
  public class PropertyGridCategory : TranslatorPlugin
  {
    /// <summary>
    /// Reports the supported TranslatableProperty
    /// ('Name', 'Description' and 'Icon').
    /// </summary>
    /// <param name="property">The to be checked <see cref="TranslatableProperty"/>.</param>
    /// <returns>True if the translatable property is supported,
    /// otherwise false.</returns>
    public override bool IsPropertySupported(TranslatableProperty property)
    {
      if (property.Equals(TranslatableProperty.Name) ||
          property.Equals(TranslatableProperty.Description) ||
          property.Equals(TranslatableProperty.Icon))
      {
        return true;
      }
      return false;
    }
    
    /// <summary>
    /// Resolve resource file name where the respective translations are available from the <paramref name="entity"/> to be translated.
		/// <note>For adapters this information is contained in the label, description and icon resource properties of the XML definition <see cref="AdapterPropertyNode.XmlDefinition"/>,
		/// which are not null-type or empty.</note>
		/// <note>If a Property should be able to access Resources from an Add-in, the Get methods GetResourceFilenames, GetIconFilename are to be overridden
		/// and values from the extended entities are to be used. <see cref="IDMDataModelItem"/> </note>
		/// <note>the mergeProject identifier (<paramref name="domain"/>) is mandatory, so the resource for the master file is always part of the output,
		/// even if no labels for the master file are available.</note>
    /// </summary>
    /// <param name="entity"><see cref="AdapterPropertyNode"/> for which the setting should be processed.</param>
    /// <param name="domain">Given domain, where to search for translations (mergeProject identifier).
    /// Remark: Will be taken into account, too.</param>
    /// <returns>List of resource file names containing the respective definitions.</returns>
    protected override IList<string> ResolveResourceFilenames(object entity, string domain)
    {
      // The cast result is used without a null check, so an entity of another type fails here with
      // a NullReferenceException rather than the NotSupportedException the other overrides throw.
      AdapterPropertyNode categoryNode = entity as AdapterPropertyNode;
      // Keys act as an ordered set: repeated assignment of the same file name keeps one entry, so
      // the domain plus up to three distinct resources fit the initial capacity of 4.
      Dictionary<string, bool> resources = new Dictionary<string, bool>(4);

      // The domain is added first so it comes first in the returned list whenever it is non-empty;
      // an empty or null domain is simply left out.
      if (!string.IsNullOrEmpty(domain))
      {
        resources[domain] = true;
      }

      // Label is dereferenced without a null check, unlike Description and Icon, so every XML
      // definition handled here must carry a Label.
      string resource = categoryNode.XmlDefinition.Label.Resource;
      if (!string.IsNullOrEmpty(resource))
      {
        resources[resource] = true;
      }
      // Description and Icon are optional in the XML definition; a missing element or an empty
      // resource name adds nothing.
      if (categoryNode.XmlDefinition.Description != null)
      {
        resource = categoryNode.XmlDefinition.Description.Resource;
        if (!string.IsNullOrEmpty(resource))
        {
          resources[resource] = true;
        }
      }
      if (categoryNode.XmlDefinition.Icon != null)
      {
        resource = categoryNode.XmlDefinition.Icon.Resource;
        if (!string.IsNullOrEmpty(resource))
        {
          resources[resource] = true;
        }
      }

      // Example: domain "A", label resource "A", icon resource "B" gives ["A", "B"], since the
      // duplicate "A" collapses into one key.
      return new List<string>(resources.Keys);
    }

    /// <summary>
    /// Create the localization keys for the <paramref name="entity"/>.
    /// <note>In the base implementation of adapter, the localization key is determined from the entity name, description and icon.
    /// <para>The expected resource reference syntax in the XML definition file is "ResourceStringKey":"ResourceFileName".</para>
    /// </note>
    /// <note>Translation takes into account the translatable property you choosed.
    /// <para>If you pass 'Name', 'Name' will be used as key for the translation.</para>
    /// <para>If you pass 'Description', DescriptionKey will be used as key for the translation.</para>
    /// <para>If you pass 'Icon', IconKey will be used as key for the translation.</para>
    /// <para>So both, resource file name and the key for the translation are dependent from the respective parameters.</para>
    /// <para>Moreover they can be derived from different entities.</para>
    /// <para>So ResolveResourceFilenames should consider the same parameters and return the suitable resource file names.</para>
    /// <para></para><strong>
    /// This is false if you call derived translator plugins via AdapterTreeNode.ExecDialogInterface(, , , , domain).</strong></note>
    /// </summary>
    /// <param name="entity"><see cref="AdapterPropertyNode"/> for which the setting should be processed.</param>
    /// <param name="property">Specifies which <see cref="TranslatableProperty"/> is searched for translation.
    /// Remark: Will be taken into account, too.</param>
    /// <returns>A dictionary containing entries for the entity. The keys of the dictionary are the entity id keys.
    /// The translation string is returned within the according value string parameter.</returns>
    protected override Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
    {
      // Unlike ResolveResourceFilenames, this override rejects foreign entities explicitly.
      AdapterPropertyNode categoryNode = entity as AdapterPropertyNode;
      if (categoryNode == null)
      {
        throw new NotSupportedException(string.Format("Entity '{0}' is not supported by this TranslatorPlugin", entity));
      }

      Dictionary<object, string> retVal = new Dictionary<object, string>();

      string key = string.Empty;
      switch (property)
      {
        case TranslatableProperty.Name:
          // The Name key is the node's Name, which the LabelKey setter keeps equal to the label
          // key, so the label doubles as its own resource key.
          key = categoryNode.Name;
          retVal.Add(categoryNode.Name, key);
          break;
        case TranslatableProperty.Description:
          // An empty or null key yields an empty dictionary, so the translator finds no key and
          // falls back to GetDefaultReturnValue.
          if (!string.IsNullOrEmpty(categoryNode.DescriptionKey))
          {
            key = categoryNode.DescriptionKey;
            retVal.Add(categoryNode.DescriptionKey, key);
          }
          break;
        case TranslatableProperty.Icon:
          if (!string.IsNullOrEmpty(categoryNode.IconKey))
          {
            key = categoryNode.IconKey;
            retVal.Add(categoryNode.IconKey, key);
          }
          break;
        // Unsupported properties return an empty dictionary here, whereas the tree item translator
        // throws PropertyNotSupportedException for them.
        default:
          // plugin is called also for non-supported TranslatableProperties, so do not throw an exception
          break;
      }

      return retVal;
    }

    /// <summary>
    /// Return a default value for port length values that will be set if no resource file is found
    /// or the translation for the plugin entity is not available within the loaded resource files.
    /// <note>
    /// <para>In base implementation of adapter: entity name is returned for the property 'Name',
    /// for other translatableProperties NULL is returned.</para>
    /// <para> This information is stored afterwards into the Entity (AdapterPropertyNode).</para>
    /// <para> Advantage: Derived Adapters do not have to implement the same set of static texts again and again.</para>
    /// <para> Disadvantage: An empty translation file could be provided, without error occurring. The output would be identical to the input.</para>
    /// </note>
    /// </summary>
    /// <param name="entity"><see cref="AdapterPropertyNode"/> for which the value should be taken.</param>
    /// <param name="property">Specifies which <see cref="TranslatableProperty"/> is searched for translation.</param>
    /// <param name="value">The input value.</param>
    /// <param name="domain">Given domain, where to search for translations (mergeProject identifier).</param>
    /// <param name="tc"></param>
    /// <returns>The default value for the given property.</returns>
    protected override object GetDefaultReturnValue(object entity, TranslatableProperty property, object value, string domain, ITranslationContext tc)
    {
      AdapterPropertyNode categoryNode = entity as AdapterPropertyNode;
      if (categoryNode == null)
      {
        throw new NotSupportedException(string.Format("Entity '{0}' is not supported by this TranslatorPlugin", entity));
      }

      switch (property)
      {
        // Returning the Name lets a label show untranslated when no resource file or entry is
        // found.
        case TranslatableProperty.Name:
          return categoryNode.Name;
        case TranslatableProperty.Description:
          // Description falls back to an empty string rather than null, while Icon falls back to
          // null.
          return string.Empty;
        case TranslatableProperty.Icon:
          return null;
      }
      // Reached only for properties outside Name, Description and Icon, which IsPropertySupported
      // reports as unsupported.
      return base.GetDefaultReturnValue(entity, property, value, domain, tc);
    }
  }
}
