/*
 * Message operations that each return a CloudRequest whose error is a nullable MessageErrors:
 * reading an inbox by message type, sending, updating with new data and reading one message again.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud
{
    public interface IMessageController
    {
        CloudRequest<List<IReceivedMessage>, MessageErrors?> Inbox(string messageType);
        CloudRequest<MessageErrors?> SendMessage(Message message);
        CloudRequest<MessageErrors?> UpdateMessage(IReceivedMessage message, IDictionary<string, object> updatedData);
        CloudRequest<IReceivedMessage, MessageErrors?> GetMessage(IReceivedMessage message);
    }
}
