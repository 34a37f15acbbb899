/*
 * Translates between display strings and the values they stand for, using a dictionary keyed by
 * string that must be set through FilterMap before any call. String lookups use the key directly,
 * while value lookups scan the pairs with Equals.
 */
using System.Collections.Generic;
using torneTec.Common.PropertyConfiguration;
using torneTec.Common.PropertyConfiguration.Adapter;


namespace torneTec.HostCoreServer.DataModelDisplay
{
    class DisplayValueFilter : IPropertyValueFilter
    {
        IDictionary<string, object> filterMap;

        internal IDictionary<string,object> FilterMap 
        {
            get { return filterMap; }
            set { filterMap = value; }
        }


        #region IPropertyValueFilter Members

        public bool CanFilter(string stringValue)
        {
            return filterMap.ContainsKey(stringValue);
        }

        public bool CanFilter(object value)
        {
            foreach (KeyValuePair<string, object> pair in filterMap)
            {
                if (pair.Value.Equals(value))
                {
                    return true;
                }
            }

            return false;
        }

        public object Filter(string stringValue)
        {
            object filteredValue;
            filterMap.TryGetValue(stringValue, out filteredValue);
            
            // null indicates that the value could not be filtered
            return filteredValue;
        }

        /// <summary>
        /// Reverse lookup is linear. If several strings map to equal values, the first in
        /// enumeration order is returned; with no match the result is null.
        /// </summary>
        public string Filter(object value)
        {
            foreach (KeyValuePair<string, object> pair in filterMap)
            {
                if (pair.Value.Equals(value))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        #endregion
    }

    
}
