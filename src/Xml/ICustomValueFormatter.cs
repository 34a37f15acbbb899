namespace torneTec.HostCoreServer.DataModelDisplay.Xml{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A display format of a layout value: the format string, its provider and the texts that
    /// stand for special values.
    /// </summary>
    internal interface ICustomValueFormatter
    {
        string Format { get; }

        IFormatProvider FormatProvider { get; }

        IDictionary<string, object> FilterMap { get; }
    }
}
