/*
 * Builds a read-only message record from a decoded JSON object. FromJson returns null unless the
 * input is a dictionary with a messageUuid key. It then reads messageType, data, fromAccountUuid,
 * fromInstallUuid and version by direct cast, so each must be present with that type, and version
 * must be a double.
 */
using System;
using System.Collections.Generic;

namespace IXBERO.Cloud
{
	/**
	 * Data holder for the message information received from the Cloud service
	 */
	public class ReceivedMessage : IReceivedMessage
	{
		public string MessageUuid { get; private set; }
		public string FromAccountUuid { get; private set; }
		public string FromInstallUuid { get; private set; }
		public IDictionary<string, object> Data { get; private set; }
		public string MessageType { get; private set; }
		public DateTime CreatedAt { get; private set; }
		public int Version { get; private set; }

		public ReceivedMessage()
		{

		}

		public static ReceivedMessage FromJson(object json)
		{
			if (json is Dictionary<string, object>)
			{
				var data = (Dictionary<string, object>)json;
				if (data.ContainsKey("messageUuid"))
				{
					return new ReceivedMessage
					{
						MessageUuid = (string)data["messageUuid"],
						MessageType = (string)data["messageType"],
						Data = (IDictionary<string, object>)data["data"],
						FromAccountUuid = (string)data["fromAccountUuid"],
						FromInstallUuid = (string)data["fromInstallUuid"],
						Version = Convert.ToInt32((double)data["version"]),
					};
				}
			}
			return null;
		}
	}
}
