/*
 * Holds an outgoing message's recipient, type and payload, and ToJson turns one into a dictionary
 * under the keys messageType, data and toAccountUuid, with Data placed in it as the same
 * dictionary object.
 */
using System.Collections.Generic;

namespace IXBERO.Cloud
{
	/**
	 * Data holder for a message that is to be sent to another player.
	 */
	public class Message
	{
		public IDictionary<string, object> Data { get; private set; }
		public string MessageType { get; private set; }
		public string ToAccountUuid { get; private set; }

		public Message(string toAccountUuid, string messageType, IDictionary<string, object> data)
		{
			ToAccountUuid = toAccountUuid;
			MessageType = messageType;
			Data = data;
		}

		public static IDictionary<string, object> ToJson(Message message)
		{
			return new Dictionary<string, object>()
			{
				{"messageType", message.MessageType },
				{"data", message.Data },
				{"toAccountUuid", message.ToAccountUuid }
			};
		}
	}
}
