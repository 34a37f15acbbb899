// Stand-in for the host's message handler (torneTec.Common.MessageHandler): messages keep what is
// set on them, and the message dialogs are replaced by printing to the console.
using System;
using System.Collections.Generic;
using System.Text;

namespace torneTec.Common.MessageHandler
{
    public enum Severity
    {
        Info,
        Warning,
        Error,
        Fatal
    }

    public enum DialogFormat
    {
        OnlyDetails,
        OnlyBrowserDetails
    }

    public interface IMessage
    {
        Severity Severity { get; }
        string GetMessageText();
    }

    /// <summary>
    /// A host message: module, numbers, code, severity, dialog format and parameters.
    /// </summary>
    public class BaseMessage : IMessage
    {
        private readonly List<object> parameters = new List<object>();

        public BaseMessage(Severity severity)
        {
            Severity = severity;
        }

        public Severity Severity { get; private set; }
        public string ModuleName { get; set; }
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageCode { get; set; }
        public DialogFormat DialogFormat { get; set; }

        public IList<object> Parameters
        {
            get { return parameters; }
        }

        public void AddParameter(object parameter)
        {
            parameters.Add(parameter);
        }

        /// <summary>
        /// Names the message, for example "Display Adapter 211.41 #7 Error: 3, 4".
        /// </summary>
        public string GetMessageText()
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("{0} {1}.{2} #{3} {4}", ModuleName, MainModuleNumber, SubModuleNumber, MessageCode, Severity);
            if (parameters.Count > 0)
            {
                List<string> texts = new List<string>();
                foreach (object parameter in parameters)
                {
                    texts.Add(Convert.ToString(parameter));
                }
                text.Append(": ").Append(string.Join(", ", texts.ToArray()));
            }
            return text.ToString();
        }

        public override string ToString()
        {
            return GetMessageText();
        }
    }

    public interface IMessageHandler
    {
        IMessage SubmitMessage(BaseMessage message, object arg1, object arg2);
        void DisplayMessageBrowserDialog(IList<IMessage> messages, string title);
        void DisplayMessages(IMessage message, object arg, string title);
    }

    public static class MessageHandlerFactory
    {
        public static IMessageHandler CreateMessageHandler(int mainModuleNumber, int subModuleNumber, string moduleName)
        {
            return new ConsoleMessageHandler();
        }
    }

    /// <summary>
    /// Prints every message it is handed, the stand-in for the host's message dialogs.
    /// </summary>
    public class ConsoleMessageHandler : IMessageHandler
    {
        public IMessage SubmitMessage(BaseMessage message, object arg1, object arg2)
        {
            Console.WriteLine("[message] " + message.GetMessageText());
            return message;
        }

        public void DisplayMessageBrowserDialog(IList<IMessage> messages, string title)
        {
            Console.WriteLine("[message browser] " + title);
            foreach (IMessage message in messages)
            {
                Console.WriteLine("  " + message.GetMessageText());
            }
        }

        public void DisplayMessages(IMessage message, object arg, string title)
        {
            Console.WriteLine("[message dialog] " + title + ": " + message.GetMessageText());
        }
    }
}
