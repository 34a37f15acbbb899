// Stand-in for the host's message wrapper (torneTec.Common.MessageHandler.MessageWrapper): submitted
// messages are printed to the console instead of being shown in the host's message dialogs.
using System;

namespace torneTec.Common.MessageHandler.MessageWrapper
{
    public interface IContext : IDisposable
    {
        IMessage ContextMessage { get; }
    }

    public class MessageWrapper : IDisposable
    {
        private readonly IMessageHandler handler;

        public MessageWrapper(int mainModuleNumber, int subModuleNumber, string moduleName)
        {
            handler = MessageHandlerFactory.CreateMessageHandler(mainModuleNumber, subModuleNumber, moduleName);
        }

        public IMessage Submit(BaseMessage message)
        {
            return handler.SubmitMessage(message, null, null);
        }

        public IContext CreateContext(BaseMessage message)
        {
            return new MessageContext(Submit(message));
        }

        public void Dispose()
        {
        }

        private class MessageContext : IContext
        {
            private readonly IMessage message;

            public MessageContext(IMessage message)
            {
                this.message = message;
            }

            public IMessage ContextMessage
            {
                get { return message; }
            }

            public void Dispose()
            {
            }
        }
    }
}
