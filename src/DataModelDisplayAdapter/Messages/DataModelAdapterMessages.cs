using torneTec.Common.MessageHandler;

namespace torneTec.HostCoreServer.DataModelDisplay.DataModelDisplayAdapter.Messages
{
    #region Main Menu Messages 01-xx

    /// <summary>
    /// Message <b>[211.41.216.01]</b> Severity=Error. Occurs when layout file is not found.
    /// </summary>
    public class LayoutNotFoundMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.01]</b> Severity=Error.
        /// Occurs when layout file is not found.
        /// </summary>
        /// <param name="fileName">Layout file name</param>
        public LayoutNotFoundMessage(string fileName)
            : base(Severity.Error)
        {
            // All messages here share module 211.41. Only MessageCode tells them apart, so each
            // code must stay unique and match its summary.
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 1;
            this.DialogFormat = DialogFormat.ErrorDialog;
            // The file name is the only parameter.
            this.AddParameter(fileName);
        }
    }


    /// <summary>
    /// Message <b>[211.41.216.02]</b> Severity=Error. Occurs when the layout file is not valid. 
    /// </summary>
    public class InvalidLayoutMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.02]</b> Severity=Error.
        /// Occurs when the layout file is not valid. 
        /// </summary>
        /// <param name="errorMsg">Error message</param>
        public InvalidLayoutMessage(string errorMsg)
            : base(Severity.Error)
        {
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 2;
            this.DialogFormat = DialogFormat.ErrorDialog;
            // The error text is passed through as the one parameter.
            this.AddParameter(errorMsg);
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.03]</b> Severity=Info. Occurs when an object element could not be retrieved from the data model. 
    /// </summary>
    public class DMElementNotFoundMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.03]</b> Severity=Info.
        /// Occurs when an property could not be retrieved from the data model. 
        /// </summary>
        /// <param name="source">Name of the object element in the DataModel</param>
        /// <param name="context">Context to be handled by a specific IDataModelAdapter</param>
        public DMElementNotFoundMessage(string source, string context)
            : base(Severity.Info)
        {
            // Severity is Info, yet it is shown as an error dialog.
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 3;
            this.DialogFormat = DialogFormat.ErrorDialog;
            // Parameter order is source, then context.
            this.AddParameter(source);
            this.AddParameter(context);
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.04]</b> Severity=Warning. Occurs when an object could not be updated. 
    /// </summary>
    public class NoDisplayUpdateMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.04]</b> Severity=Warning.
        /// Occurs when an object could not be updated.
        /// </summary>
        /// <param name="name">Name of the object</param>
        public NoDisplayUpdateMessage(string name)
            : base(Severity.Warning)
        {
            // Severity is Warning, yet it is shown as an error dialog.
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 4;
            this.DialogFormat = DialogFormat.ErrorDialog;
            this.AddParameter(name);
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.05]</b> Severity=Error. Occurs when a DataModel based configuration is not valid. 
    /// </summary>
    public class InvalidConfigMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.05]</b> Severity=Error.
        /// Occurs when a DataModel based configuration is not valid.
        /// </summary>
        public InvalidConfigMessage()
            : base(Severity.Error)
        {
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 5;
            // No parameters; it uses the detail button format instead of the error dialog.
            this.DialogFormat = DialogFormat.DetailButton;
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.06]</b> Severity=Info. Occurs when a ConfigurationObjectModel is applying the changes to the configuration. 
    /// </summary>
    public class ApplyingConfigMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.06]</b> Severity=Info.
        /// Occurs when a ConfigurationObjectModel is applying the changes to the configuration.
        /// </summary>
        /// <param name="configObjectName">Name of the configuration object.</param>
        public ApplyingConfigMessage(string configObjectName)
            : base(Severity.Info)
        {
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 6;
            // Goes to the output pane and message viewer, not a modal dialog.
            this.DialogFormat = DialogFormat.OutputMessagePaneAndMessageViewer;
            this.AddParameter(configObjectName);
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.07]</b> Severity=Info. Occurs when a ConfigurationObjectModel has applied 
    /// the changes when the Apply method is called. 
    /// </summary>
    public class ConfigAppliedMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.07]</b> Severity=Info.
        /// Occurs when a ConfigurationObjectModel has applied the changes when the 
        /// Apply method is called.
        /// </summary>
        /// <param name="configObjectName">Configuration object name</param>
        public ConfigAppliedMessage(string configObjectName)
            : base(Severity.Info)
        {
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 7;
            // Same routing as ApplyingConfigMessage, with code 7 against code 6.
            this.DialogFormat = DialogFormat.OutputMessagePaneAndMessageViewer;
            this.AddParameter(configObjectName);
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.08]</b> Severity=Error. Occurs when an unexpected error occurs.
    /// </summary>
    public class UnexpectedErrorMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.08]</b> Severity=Error.
        /// Occurs when an unexpected error occurs.
        /// </summary>
        public UnexpectedErrorMessage()
            : base(Severity.Error)
        {
            // No parameters, so it carries no detail about the error.
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 8;
            this.DialogFormat = DialogFormat.OutputMessagePaneAndMessageViewer;
        }
    }

    /// <summary>
    /// Message <b>[211.41.216.09]</b> Severity=Warning. Occurs when an unknown module is interrogated. 
    /// </summary>
    public class UnknownModuleMessage : BaseMessage
    {
        /// <summary>
        /// Gets an instance of Message <b>[211.41.216.09]</b> Severity=Warning.
        /// Occurs when an unknown module is interrogated.
        /// </summary>
        public UnknownModuleMessage()
            : base(Severity.Warning)
        {
            // No parameters, so the unknown module is not named.
            this.ModuleName = "DataModelDisplayAdapter"; // do not localize
            this.MainModuleNumber = 211;
            this.SubModuleNumber = 41;
            this.MessageCode = 9;
            this.DialogFormat = DialogFormat.OutputMessagePaneAndMessageViewer;
        }
    }

    #endregion
}
