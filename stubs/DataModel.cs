// Stand-in for the host's data model ranges (torneTec.HostCoreServer.DataModel): a list of allowed
// items and a maximum string length.
using System;
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModel
{
    public class ItemRange<T> : IRange
    {
        private readonly List<T> items;

        public ItemRange(IEnumerable<T> items)
        {
            this.items = new List<T>(items);
        }

        public IList<T> Items
        {
            get { return items; }
        }

        public bool Contains(object value)
        {
            return value is T && items.Contains((T)value);
        }

        public override string ToString()
        {
            List<string> texts = new List<string>();
            foreach (T item in items)
            {
                texts.Add(Convert.ToString(item));
            }
            return "{" + string.Join(", ", texts.ToArray()) + "}";
        }
    }

    public class StringLengthRange : IRange
    {
        public StringLengthRange(int maxLength)
        {
            MaxLength = maxLength;
        }

        public int MaxLength { get; private set; }

        public bool Contains(object value)
        {
            return Convert.ToString(value).Length <= MaxLength;
        }

        public override string ToString()
        {
            return "length <= " + MaxLength;
        }
    }
}
