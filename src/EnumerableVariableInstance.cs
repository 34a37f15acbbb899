/*
 * A variable instance that steps through a list of string representations and holds the current
 * one as its value. Representation must be set first; CanIterate and Iterate then advance an index
 * from -1, and Reset returns to the start with no value.
 */
using System.Collections.Generic;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    class EnumerableVariableInstance : VariableInstance
    {
        private int index;
        private IList<string> representations;
        private bool iterating;

        public EnumerableVariableInstance(VariableDefinitionBase variable)
            : base(variable, null)
        {
            // -1 means nothing has been taken yet, so the first Iterate moves to index 0.
            this.index = -1;
        }

        public int Index
        {
            get { return this.index; }
        }

        public IList<string> Representation
        {
            get { return this.representations; }
            set { this.representations = value; }
        }

        public void SetInitialValue()
        {
            if (this.representations.Count > 0)
            {
                // Sets the value to the first representation without moving the index or starting
                // iteration; an empty list leaves the value as it is.
                this.value = this.representations[0];
            }
        }

        public bool Iterating
        {
            get { return this.iterating; }
        }

        public bool CanIterate()
        {
            // True while another element remains; for example, with three representations it is
            // true at index -1, 0 and 1 but not at 2.
            if (this.representations.Count > 0 && this.index < (this.representations.Count - 1))
            {
                return true;
            }
            return false;
        }

        public void Iterate()
        {
            this.iterating = true;

            this.index++;

            // There is no bounds check here, so CanIterate must be checked first.
            this.value = this.representations[this.index];
        }

        public void Reset()
        {
            this.index = -1;
            this.iterating = false;
            this.value = null;
        }
    }
}
