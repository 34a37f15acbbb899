/*
 * Holds the resource descriptors used by layout elements and resolves their strings and icons from
 * .resources files in the layout directory. ResourceItem only stores a resource file name, an item
 * name and a template dictionary. AdapterResourceManager looks up a string in the culture-specific
 * file first and the neutral file second, caching each loaded file's entries per resource name.
 * Icons follow the same culture-then-neutral order but are read from disk on every call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Base class used for all future properties.
    /// </summary>
    public class ResourceItem : IResourceItem
    {
        private string resourceFile;
        private string name;
        /// <summary>
        /// Starts as null and stays null until assigned; no empty dictionary is created here.
        /// </summary>
        private IDictionary<string, string> templates;

        /// <summary>
        ///  Constructs a property object with empty name.
        /// </summary>
        public ResourceItem()
        {
        }

        /// <summary>
        ///  Constructs a property object with the given name.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        public ResourceItem(string name)
        {
            this.name = name;
        }

        #region Properties

        /// <summary>
        ///  Name of the resource file.
        /// </summary>
        public string ResourceFile
        {
            get { return resourceFile; }
            set { resourceFile = value; }
        }

        /// <summary>
        /// Name of this resource item. Is not necessarily unique in the resource file.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Dictionary of all name templates.
        /// </summary>
        public IDictionary<string, string> Templates
        {
            get { return templates; }
            set { templates = value; }
        }

        #endregion Properties
    }

    /// <summary>
    /// Used by the Adapter to handle the resource files.
    /// </summary>
    internal class AdapterResourceManager
    {
        private CultureInfo cultureInfo;
        private string cultureName;
        private Dictionary<string, string> fileMap = new Dictionary<string, string>();
        /// <summary>
        /// Both caches map a resource name to its loaded entries, or to null when the file did not
        /// exist, so a missing file is checked only once per manager.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> localizedResources = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, Dictionary<string, string>> neutralResources = new Dictionary<string, Dictionary<string, string>>();

        public AdapterResourceManager(CultureInfo ci)
        {
            cultureInfo = ci;
            cultureName = ci.Name;
        }

        public string GetFromResource(string resource, string key)
        {
            if (String.IsNullOrEmpty(resource))
                return null;

            // Get the requested resource
            if (!this.localizedResources.ContainsKey(resource))
            {
                // Example: resource "Labels" with culture "de-DE" loads "Labels.de-DE.resources"
                // from the layout directory, and the result is stored even when it is null.
                this.localizedResources.Add(resource, LoadResource(resource + "." + cultureName));
            }

            if (this.localizedResources[resource] != null && this.localizedResources[resource].ContainsKey(key))
            {
                return this.localizedResources[resource][key];
            }

            // Reached when the localized file is missing or lacks the key; the neutral file is
            // loaded lazily, so it is never opened while the localized file answers every request.
            if (!this.neutralResources.ContainsKey(resource))
            {
                this.neutralResources.Add(resource, LoadResource(resource));
            }

            if (this.neutralResources[resource] != null && this.neutralResources[resource].ContainsKey(key))
            {
                return this.neutralResources[resource][key];
            }

            // Null means neither file supplied the key, so callers cannot tell a missing file from
            // a missing key.
            return null;
        }

        private Dictionary<string, string> LoadResource(string resource)
        {
            string resourceFilePath = torneTec.HostCoreServer.DataModelDisplayAdapter.GetLayoutDirectory() + resource + ".resources";
            if (File.Exists(resourceFilePath))
            {
                Dictionary<string, string> tmpResourceStrings = new Dictionary<string, string>();
                using (ResourceSet set = new ResourceSet(resourceFilePath))
                {
                    System.Collections.IDictionaryEnumerator dicEnum = set.GetEnumerator();
                    while (dicEnum.MoveNext())
                    {
                        string temp1 = dicEnum.Key as string;
                        string temp2 = dicEnum.Value as string;
                        // The test checks the raw value, so a non-string resource passes it and is
                        // stored with a null string.
                        if (dicEnum.Value != null && dicEnum.Key != null)
                        {
                            tmpResourceStrings.Add(temp1, temp2);
                        }
                    }
                }
                return tmpResourceStrings;
            }

            return null;
        }
        public Image GetIconFromResource(string resource, string key)
        {
            Image image = null;
            // Icon files use a hyphen before the culture name, for example
            // "Labels-de-DE.resources", unlike the dot used by GetFromResource.
            string tmpResourceFile = torneTec.HostCoreServer.DataModelDisplayAdapter.GetLayoutDirectory() + resource + "-" + cultureName + ".resources";
            image = ReadIconFromResource(tmpResourceFile, key);
            if (image != null)
            {
                return image;
            }

            tmpResourceFile = torneTec.HostCoreServer.DataModelDisplayAdapter.GetLayoutDirectory() + resource + ".resources";
            image = ReadIconFromResource(tmpResourceFile, key);
            if (image != null)
            {
                return image;
            }

            return null;
        }

        private static Image ReadIconFromResource(string resource, string key)
        {
            Image image;
            if (File.Exists(resource))
            {
                using (ResourceSet set = new ResourceSet(resource))
                {
                    // GetObject yields null for an unknown key, while a found object that is not
                    // an Image makes the cast throw InvalidCastException.
                    image = (Image)set.GetObject(key);
                }
            }
            else
            {
                return null;
            }

            return image;
        }
    }
}
