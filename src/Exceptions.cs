using System;

namespace torneTec.HostCoreServer.DataModelDisplay
{
    /// <summary>
    /// This exception will be thrown if layout documents include
    /// a reference to some other component that doesn't exist.
    /// </summary>
    public class UndefinedLayoutReferenceException : Exception
    {
        /// <summary>
        /// Kept so callers can report which kind of element and which ID failed without parsing the
        /// message.
        /// </summary>
        private readonly LayoutElement layoutType;
        private readonly string referenceId;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="layoutType"></param>
        /// <param name="referenceId"></param>
        public UndefinedLayoutReferenceException(LayoutElement layoutType, string referenceId)
            : base("No '" + layoutType.ToString() + "' with ID '" + referenceId + "' defined.")
        {
            this.layoutType = layoutType;
            this.referenceId = referenceId;
        }

        /// <summary>
        /// Type of the referenced element
        /// </summary>
        public LayoutElement LayoutType
        {
            get { return this.layoutType; }
        }

        /// <summary>
        /// Id of the referenced element
        /// </summary>
        public string ReferenceId
        {
            get { return this.referenceId; }
        }
    }

    /// <summary>
    /// This exception will be thrown if layout documents include
    /// a variable reference to some other component that doesn't exist.
    /// </summary>
    public class UndefinedLayoutVariableException : Exception
    {
        private readonly string variableId;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="variableId"></param>
        public UndefinedLayoutVariableException(string variableId)
            : base("Cannot resolve variable: '" + variableId + "'")
        {
            this.variableId = variableId;
        }

        /// <summary>
        /// Id of the referenced element
        /// </summary>
        public string VariableId
        {
            get { return this.variableId; }
        }
    }

    /// <summary>
    /// This exception will be thrown if layout documents are not valid
    /// (against the corresponding schema)
    /// </summary>
    public class InvalidLayoutException : Exception
    {
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="message"></param>
        public InvalidLayoutException(string message)
            : base(message)
        {
        }

    }
}
