// Stand-in for the host's translation framework (torneTec.HostCoreServer.Translation): finds the
// [TranslatorPlugin] classes of the loaded assemblies and looks their keys up in .resx files in the
// program's base directory; data model elements and strings get the plain texts described below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using torneTec.HostCoreServer.DataModel;

namespace torneTec.HostCoreServer.Translation
{
    public enum TranslatableProperty
    {
        Name,
        Description,
        Icon,
        Value,
        Media,
        DisplayName,
        DisplayValue,
        ValueMap
    }

    public interface ITranslationContext
    {
        object Translate(object entity, TranslatableProperty property);
        object Translate(object entity, TranslatableProperty property, string domain);
        bool Translate(object entity, TranslatableProperty property, out object translatedValue);
    }

    /// <summary>Marks a translator plug-in with the type of entity it translates.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TranslatorPluginAttribute : Attribute
    {
        public TranslatorPluginAttribute(Type entityType)
        {
            EntityType = entityType;
        }

        public Type EntityType { get; private set; }
        public bool DefaultPlugin { get; set; }
    }

    public class PropertyNotSupportedException : Exception
    {
        public PropertyNotSupportedException(string propertyName, string entityName)
            : base(string.Format("Property '{0}' is not supported for '{1}'.", propertyName, entityName))
        {
        }
    }

    /// <summary>
    /// A translator for one type of entity: it names the resource files and keys of an entity, and
    /// the value to use when no resource holds a translation.
    /// </summary>
    public abstract class TranslatorPlugin
    {
        public virtual bool IsPropertySupported(TranslatableProperty property)
        {
            return false;
        }

        protected virtual IList<string> ResolveResourceFilenames(object entity, string domain)
        {
            return new List<string>();
        }

        protected virtual Dictionary<object, string> GetEntityKeys(object entity, TranslatableProperty property)
        {
            return new Dictionary<object, string>();
        }

        protected virtual object GetDefaultReturnValue(object entity, TranslatableProperty property, object value, string domain, ITranslationContext tc)
        {
            return value;
        }

        /// <summary>
        /// The first hit of the entity's keys in its resource files, in order, else the default.
        /// </summary>
        internal object Translate(object entity, TranslatableProperty property, string domain, TranslationContext tc, out bool found)
        {
            foreach (string file in ResolveResourceFilenames(entity, domain))
            {
                foreach (string key in GetEntityKeys(entity, property).Values)
                {
                    object value;
                    if (tc.TryLookup(file, key, out value))
                    {
                        found = true;
                        return value;
                    }
                }
            }
            found = false;
            return GetDefaultReturnValue(entity, property, null, domain, tc);
        }
    }

    public static class TranslatorFactory
    {
        public static ITranslationContext CreateTranslationContext(string cultureName)
        {
            return new TranslationContext(cultureName);
        }
    }

    internal class TranslationContext : ITranslationContext
    {
        private readonly string cultureName;
        private readonly List<KeyValuePair<TranslatorPluginAttribute, TranslatorPlugin>> plugins = new List<KeyValuePair<TranslatorPluginAttribute, TranslatorPlugin>>();
        private readonly Dictionary<string, Dictionary<string, object>> resources = new Dictionary<string, Dictionary<string, object>>();

        public TranslationContext(string cultureName)
        {
            this.cultureName = cultureName;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null || type.IsAbstract || !typeof(TranslatorPlugin).IsAssignableFrom(type))
                    {
                        continue;
                    }
                    foreach (TranslatorPluginAttribute attribute in type.GetCustomAttributes(typeof(TranslatorPluginAttribute), false))
                    {
                        plugins.Add(new KeyValuePair<TranslatorPluginAttribute, TranslatorPlugin>(attribute, (TranslatorPlugin)Activator.CreateInstance(type)));
                    }
                }
            }
        }

        public object Translate(object entity, TranslatableProperty property)
        {
            return Translate(entity, property, (string)null);
        }

        public object Translate(object entity, TranslatableProperty property, string domain)
        {
            bool found;
            return Translate(entity, property, domain, out found);
        }

        public bool Translate(object entity, TranslatableProperty property, out object translatedValue)
        {
            bool found;
            translatedValue = Translate(entity, property, null, out found);
            return found;
        }

        private object Translate(object entity, TranslatableProperty property, string domain, out bool found)
        {
            found = false;
            if (entity == null)
            {
                return null;
            }
            // Media is the image stored under the entity's icon keys.
            TranslatableProperty keyProperty = property == TranslatableProperty.Media ? TranslatableProperty.Icon : property;
            TranslatorPlugin plugin = FindPlugin(entity.GetType(), keyProperty);
            if (plugin != null)
            {
                return plugin.Translate(entity, keyProperty, domain, this, out found);
            }
            string text = entity as string;
            if (text != null)
            {
                object value = null;
                found = domain != null && TryLookup(domain, text, out value);
                return found ? value : text;
            }
            return TranslateDataModelElement(entity, property, out found);
        }

        /// <summary>
        /// A plug-in for the entity's type that supports the property, else the default plug-in
        /// for the type.
        /// </summary>
        private TranslatorPlugin FindPlugin(Type entityType, TranslatableProperty property)
        {
            TranslatorPlugin fallback = null;
            foreach (KeyValuePair<TranslatorPluginAttribute, TranslatorPlugin> pair in plugins)
            {
                if (pair.Key.EntityType.IsAssignableFrom(entityType))
                {
                    if (pair.Value.IsPropertySupported(property))
                    {
                        return pair.Value;
                    }
                    if (pair.Key.DefaultPlugin || fallback == null)
                    {
                        fallback = pair.Value;
                    }
                }
            }
            return fallback;
        }

        private static object TranslateDataModelElement(object entity, TranslatableProperty property, out bool found)
        {
            found = false;
            string name;
            object value;
            IRange range;
            IWorkingValue workingValue = entity as IWorkingValue;
            ConsistentValue consistentValue = entity as ConsistentValue;
            if (workingValue != null)
            {
                name = workingValue.Name;
                value = workingValue.Value;
                range = workingValue.Range;
            }
            else if (consistentValue != null)
            {
                name = consistentValue.Name;
                value = consistentValue.Value;
                range = consistentValue.Range;
            }
            else
            {
                IWorkingElement workingElement = entity as IWorkingElement;
                ConsistentElement consistentElement = entity as ConsistentElement;
                name = workingElement != null ? workingElement.Name : consistentElement != null ? consistentElement.Name : null;
                value = null;
                range = null;
                if (name == null)
                {
                    return null;
                }
            }

            Dictionary<object, object> valueMap = GetValueMap(value, range);
            switch (property)
            {
                case TranslatableProperty.Name:
                case TranslatableProperty.DisplayName:
                    return name;
                case TranslatableProperty.Description:
                    return string.Empty;
                case TranslatableProperty.ValueMap:
                    return valueMap;
                case TranslatableProperty.Value:
                case TranslatableProperty.DisplayValue:
                    object text = null;
                    found = value != null && valueMap.TryGetValue(value, out text);
                    if (found)
                    {
                        return text;
                    }
                    return property == TranslatableProperty.DisplayValue ? WorkingValue.Text(value) : value;
            }
            return null;
        }

        /// <summary>The choices of an enum (not flags), a bool or an item range, each to its text.</summary>
        private static Dictionary<object, object> GetValueMap(object value, IRange range)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            if (value is bool)
            {
                map.Add(false, false.ToString());
                map.Add(true, true.ToString());
            }
            else if (value != null && value.GetType().IsEnum && !value.GetType().IsDefined(typeof(FlagsAttribute), false))
            {
                foreach (object item in Enum.GetValues(value.GetType()))
                {
                    map.Add(item, item.ToString());
                }
            }
            else if (range != null && range.GetType().IsGenericType && range.GetType().GetGenericTypeDefinition() == typeof(ItemRange<>))
            {
                foreach (object item in (IEnumerable)range.GetType().GetProperty("Items").GetValue(range, null))
                {
                    map[item] = Convert.ToString(item);
                }
            }
            return map;
        }

        /// <summary>
        /// Looks a key up in "file.culture.resx", then "file.resx", in the base directory.
        /// </summary>
        internal bool TryLookup(string file, string key, out object value)
        {
            value = null;
            if (string.IsNullOrEmpty(file) || key == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(cultureName) && Load(file + "." + cultureName + ".resx").TryGetValue(key, out value))
            {
                return true;
            }
            return Load(file + ".resx").TryGetValue(key, out value);
        }

        private Dictionary<string, object> Load(string fileName)
        {
            Dictionary<string, object> entries;
            if (!resources.TryGetValue(fileName, out entries))
            {
                entries = new Dictionary<string, object>();
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(path))
                {
                    using (ResXResourceReader reader = new ResXResourceReader(path))
                    {
                        reader.BasePath = AppDomain.CurrentDomain.BaseDirectory;
                        foreach (DictionaryEntry entry in reader)
                        {
                            entries[(string)entry.Key] = entry.Value;
                        }
                    }
                }
                resources[fileName] = entries;
            }
            return entries;
        }
    }
}
