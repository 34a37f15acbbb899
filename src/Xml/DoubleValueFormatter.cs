namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;
    
    /// <summary>
    /// Formats doubles with a fixed number of decimals and maps one text to NaN.
    /// </summary>
    internal class DoubleValueFormatter : ICustomValueFormatter
    {
        private readonly string format;

        private readonly IDictionary<string, object> filterMap = new Dictionary<string, object>();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleValueFormatter"/> class.
        /// </summary>
        /// <param name="digits">The digits.</param>
        /// <param name="strNaN">The string that represents double.NaN value.</param>
        public DoubleValueFormatter(int digits, string strNaN)
        {
            // A digits value of -1 leaves Format null, so no fixed decimal format is applied; for
            // example, 3 gives "F3".
            if (digits != -1)
            {
                this.format = "F" + digits.ToString();
            }

            // A null text adds no NaN mapping; adding the same text twice would throw, but the
            // constructor adds it once only.
            if (strNaN != null)
            {
                this.filterMap.Add(strNaN, double.NaN);
            }
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format
        {
            get
            {
                return this.format;
            }
        }
        
        /// <summary>
        /// Gets the format provider.
        /// </summary>
        /// <value>The format provider.</value>
        public IFormatProvider FormatProvider
        {
            get
            {
                // Always null, so formatting uses the formatting defaults rather than a culture
                // set here.
                return null;
            }
        }

        /// <summary>
        /// A mapping of 'formatted value' &lt;-> 'double value'
        /// </summary>
        public IDictionary<string, object> FilterMap
        {
            get
            {
                return this.filterMap;
            }
        }
    }
}
