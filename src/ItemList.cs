using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Item used to display several properties that have the same superordinate name from the DataModel.
    /// </summary>
    public class ItemList : Item, IItemList
    {
        /// <summary>
        /// All three counts default to 0, and nothing here checks them.
        /// </summary>
        private int startIndex;
        private int stepSize;
        private int number;
        /// <summary>
        /// Templates starts empty, which differs from ResourceItem.Templates in other classes,
        /// where it starts null.
        /// </summary>
        private IDictionary<string, string> templates = new Dictionary<string, string>();

        /// <summary>
        /// Constructs an ItemList with empty properties.
        /// </summary>
        public ItemList()
            : base()
        {
        }

        #region Properties

        /// <summary>
        /// Dictionary of all name templates.
        /// </summary>
        public IDictionary<string, string> Templates
        {
            get { return templates; }
            set { templates = value; }
        }

        /// <summary>
        /// Number of repetitions.
        /// </summary>
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        /// <summary>
        /// Start index to be used when retrieving properties.
        /// </summary>
        public int StartIndex
        {
            get { return startIndex; }
            set { startIndex = value; }
        }

        /// <summary>
        /// StepSize used when retrieving properties.
        /// </summary>
        public int StepSize
        {
            get { return stepSize; }
            set { stepSize = value; }
        }
        #endregion Properties
    }
}
