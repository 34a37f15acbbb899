/*
 * Pairs a variable definition with its current string value. EnumerableVariableInstance writes the
 * protected field directly as it steps through its representations.
 */
using System.Diagnostics;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    [DebuggerDisplay("'{Variable.Id}' = '{Value}'")]
    class VariableInstance
    {
        private readonly VariableDefinitionBase variable;

        protected string value;

        public VariableInstance(VariableDefinitionBase variable, string value)
        {
            this.variable = variable;
            this.value = value;
        }

        public VariableDefinitionBase Variable
        {
            get { return this.variable; }
        }

        public virtual string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
