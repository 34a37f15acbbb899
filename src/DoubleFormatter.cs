using System;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Basic formatter for a double value. It handles rounding for the display value
    /// and handling NaN to string.
    /// </summary>
    public class DoubleFormatter : IValueFormatter
    {
        private string stringNaN;
        /// <summary>
        /// -1 means no rounding and no fixed format; any value &gt;= 0 rounds to that many
        /// decimals.
        /// </summary>
        private int digits = -1;

        /// <summary>
        /// The NaN text follows the given provider. The setter below can override it, but not with
        /// null or empty.
        /// </summary>
        public DoubleFormatter(IFormatProvider formatProvider)
        {
            stringNaN = double.NaN.ToString(formatProvider);
        }

        /// <summary>
        /// Sets the number of displayed digits.
        /// The negative value stands for an unlimited number of digits.
        /// </summary> 
        public int Digits 
        {
            get { return digits; }
            set { digits = value; }
        }

        /// <summary>
        /// String switched with NaN.
        /// </summary>
        public string StringNaN
        {
            get
            {
                return stringNaN;
            }
            set
            {
                // A null or empty value is ignored, so the formatter always keeps some text for
                // NaN.
                if (!String.IsNullOrEmpty(value))
                {
                    stringNaN = value;
                }
            }
        }

        #region IValueFormatter Member

        /// <summary>
        /// Creates the DisplayValueFormatter needed to format the Value in the PropertyGrid.
        /// </summary>
        /// <returns>The created DisplayValueFormatter.</returns>
        public object CreateDisplayValueFormatter()
        {
            ConfigurationDesk.PropertyConfiguration.Adapter.DisplayValueFormatter format;

            // The filter maps the NaN text in the grid to double.NaN.
            format =
                new ConfigurationDesk.PropertyConfiguration.Adapter.DisplayValueFormatter(
                    new ConfigurationDesk.PropertyConfiguration.Adapter.PropertyValueFilter(
                        stringNaN,
                        double.NaN));
            int tmpDigits = Digits;
            if (tmpDigits >= 0)
            {
                // For example, Digits = 2 gives format "F2", so 3.14159 is shown as "3.14".
                format.Format = "F" + digits;
            }
            return format;
        }

        /// <summary>
        /// Formats the value for the PropertyGrid.
        /// </summary>
        /// <param name="value">The value to be formatted.</param>
        /// <returns>The formatted display value.</returns>
        public object FormatDisplayValue(object value)
        {
            double result = Convert.ToDouble(value);
            int tmpDigits = Digits;
            if (tmpDigits < 0)
                return result;
            // Math.Round uses banker's rounding, so 2.5 with 0 digits gives 2. Digits above 15
            // throw ArgumentOutOfRangeException.
            return System.Math.Round(result, tmpDigits);
        }

        /// <summary>
        /// Formats the value to be set the ConfigImpl with.
        /// </summary>
        /// <param name="value">The value to be formatted.</param>
        /// <returns>The formatted Core value.</returns>
        public object FormatCoreValue(object value)
        {
            // Same rounding as the display value, so the stored value matches what is shown.
            double result = Convert.ToDouble(value);
            int tmpDigits = Digits;
            if (tmpDigits < 0)
                return result;
            return System.Math.Round(result, tmpDigits);
        }

        #endregion
    }
}
