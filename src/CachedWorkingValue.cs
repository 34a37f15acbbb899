/*
 * Snapshots the descriptive properties of an IWorkingValue so they can be read later without
 * querying the source again, while keeping a reference to that source. Because the class derives
 * from MarshalByRefObject, instances used across application domain boundaries are reached through
 * a proxy rather than copied.
 */
using System;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// Storage class with the backed-up working element properties.
    /// </summary>
    internal class CachedWorkingValue : MarshalByRefObject
    {
        IWorkingValue workingValue;
        string name;
        object value;
        IRange range;
        string unit;
        bool readOnly;
        bool enabled;

        /// <summary>
        /// Each property is read from the source exactly once here, so later changes to the source
        /// are not reflected in these fields.
        /// </summary>
        public CachedWorkingValue(IWorkingValue workingValue)
        {
            this.workingValue = workingValue;
            name = workingValue.Name;
            value = workingValue.Value;
            range = workingValue.Range;
            unit = workingValue.Unit;
            readOnly = workingValue.ReadOnly;
            enabled = workingValue.Enabled;
        }

        public override string ToString()
        {
            return name;
        }

        public IWorkingValue WorkingValue
        {
            get { return workingValue; }
        }

        public string Name
        {
            get { return name; }
        }

        public object Value
        {
            get { return value; }
            // Overwrites only the cached field, and the ReadOnly setter below does the same; the
            // wrapped IWorkingValue is not touched by either setter.
            set { this.value = value; }
        }

        public IRange Range
        {
            get { return range; }
        }

        public string Unit
        {
            get { return unit; }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
        }
    }
}
