/*
 * Message types the data model display adapter raises: a warning for an ignored embedded layout, a
 * fatal dialog creation failure, and errors for vector parsing, vector size and configuration
 * problems. Each constructor passes its severity to BaseMessage, sets the adapter's module
 * identity, picks a code from 3 to 8, and appends its parameters in a fixed order.
 * VectorInputFormatter raises the vector parse and size messages when typed text cannot become an
 * array.
 */
namespace torneTec.HostCoreServer.DataModelDisplay.Messages{
    using torneTec.Common.MessageHandler;
    
    /// <summary>
    /// Every message uses the adapter's module name and numbers and differs only by message code,
    /// severity and parameters.
    /// </summary>
    public class EmbeddedLayoutIgnored : BaseMessage
    {
        public EmbeddedLayoutIgnored(string fileName)
            : base(Severity.Warning)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            // Codes 3 to 8 are each used once in this file, so within the adapter's module a code
            // identifies the message kind.
            this.MessageCode = 3;
            this.DialogFormat = DialogFormat.OnlyBrowserDetails;

            AddParameter(fileName);
        }
    }

    public class DialogCreationError : BaseMessage
    {
        public DialogCreationError()
            : base(Severity.Fatal)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            this.MessageCode = 4;
            this.DialogFormat = DialogFormat.OnlyBrowserDetails;
        }
    }

    public class ParseVectorStringError : BaseMessage
    {
        public ParseVectorStringError(string elementType)
            : base(Severity.Error)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            this.MessageCode = 5;
            this.DialogFormat = DialogFormat.OnlyBrowserDetails;

            // Receives the element Type.Name, for example "Double" for a double array.
            AddParameter(elementType);
        }
    }

    public class UnknownParseStringError : BaseMessage
    {
        public UnknownParseStringError()
            : base(Severity.Error)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            this.MessageCode = 6;
            this.DialogFormat = DialogFormat.OnlyBrowserDetails;
        }
    }

    public class InputVectorSizeMismatch : BaseMessage
    {
        public InputVectorSizeMismatch(int inputVectorSize, int expectedVectorSize)
            : base(Severity.Error)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            this.MessageCode = 7;
            this.DialogFormat = DialogFormat.OnlyBrowserDetails;

            // Order matters: the entered count comes first, then the expected one, so text "1; 2;
            // 3" for a two-element array adds 3, then 2.
            AddParameter(inputVectorSize);
            AddParameter(expectedVectorSize);
        }
    }

    public class InvalidConfigurationError : BaseMessage
    {
        public InvalidConfigurationError(string message)
            : base(Severity.Error)
        {
            this.ModuleName = DataModelDisplayAdapter.ModuleName;
            this.MainModuleNumber = DataModelDisplayAdapter.MainModuleNumber;
            this.SubModuleNumber = DataModelDisplayAdapter.SubModuleNumber;
            this.MessageCode = 8;
            // Only this message uses OnlyDetails; the others in this file use OnlyBrowserDetails.
            this.DialogFormat = DialogFormat.OnlyDetails;

            AddParameter(message);
        }
    }
}
