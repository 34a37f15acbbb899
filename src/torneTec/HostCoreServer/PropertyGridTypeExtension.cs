/*
 * Plain data holder for an IPropertyGridTypeExtension. It records which property grid type is
 * extended, both as a string id and as a resolved reference, together with name templates and the
 * Number, StartIndex and StepSize counters that ItemList also carries. No member validates or
 * derives anything; each property just reads or writes its field.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer
{
    internal class PropertyGridTypeExtension : torneTec.HostCoreServer.DataModelDisplay.IPropertyGridTypeExtension
    {
        private string xmlExtendedType;
        /// <summary>
        /// Kept independently of xmlExtendedType, so setting one does not update the other.
        /// </summary>
        private torneTec.HostCoreServer.DataModelDisplay.IPropertyGridType extendedType;
        private IDictionary<string, string> templates = new Dictionary<string, string>();
        private int number;
        private int startIndex;
        /// <summary>
        /// All three counters default to 0 and accept any int, including negative values.
        /// </summary>
        private int stepSize;

        #region IPropertyGridTypeExtension Members

        public string XmlExtendedType
        {
            get
            {
                return xmlExtendedType;
            }
            set
            {
                xmlExtendedType = value;
            }
        }

        public torneTec.HostCoreServer.DataModelDisplay.IPropertyGridType ExtendedType
        {
            get
            {
                return extendedType;
            }
            set
            {
                extendedType = value;
            }
        }

        public IDictionary<string, string> Templates
        {
            get
            {
                return templates;
            }
            set
            {
                templates = value;
            }
        }

        public int Number
        {
            get
            {
                return number;
            }
            set
            {
                number = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }

        public int StepSize
        {
            get
            {
                return stepSize;
            }
            set
            {
                stepSize = value;
            }
        }

        #endregion
    }
}
