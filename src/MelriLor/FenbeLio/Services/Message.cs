/*
 * Builds an inbox message from a dictionary tree and lets it be marked read through the
 * MessagingService that parsed it. CreateFromDataTree needs guid and type, supplies fallbacks for
 * the expiry, read flag and message id, and reads data and payload only if present. It also stores
 * the service reference, which MarkMessageRead forwards to after setting the local read flag.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using P31;

namespace MelriLor.FenbeLio.Services
{
	public class Message
	{
		public string GUID { get; private set; }
		public int UserMessageID { get; private set; }
		/// <summary>
		/// msg_id falls back to -1 when missing. Such messages, and any with an id of 0, count as
		/// non-user messages.
		/// </summary>
		public bool IsUserMessage { get { return UserMessageID > 0; } }

		public int Type { get; private set; }

		public long ExpiryTime { get; private set; }

		public PayloadDescription PayloadDescription { get; private set; }

		public IDictionary<string, object> Data { get; private set; }

		public bool IsRead { get; private set; }

		public static Message CreateFromDataTree(MessagingService messagingService, IDictionary<string, object> dataTree)
		{
			string guid;
			long type;
			// Without guid or type no message is built. MessagingService skips the null result
			// when it refreshes.
			if(!Helpers.TryGetTypedValue(dataTree, "guid", out guid) || !Helpers.TryGetTypedValue(dataTree, "type", out type))
			{
				return null;
			}

			long expiryTime;
			bool isRead;
			int userMessageID;
			IDictionary<string, object> data;
			PayloadDescription payloadDescription = null;

			// The fallbacks passed are 0L for expires, false for read and -1 for msg_id. Data gets
			// no fallback.
			Helpers.TryGetTypedValue(dataTree, "expires", 0L, out expiryTime);
			Helpers.TryGetTypedValue(dataTree, "read", false, out isRead);
			Helpers.TryGetTypedValue(dataTree, "msg_id", -1, out userMessageID);
			Helpers.TryGetTypedValue(dataTree, "data", out data);

			IDictionary<string, object> payloadDataTree;
			if (Helpers.TryGetTypedValue(dataTree, "payload", out payloadDataTree))
			{
				// PayloadDescription stays null when there is no payload entry.
				payloadDescription = PayloadDescription.CreateFromDataTree(payloadDataTree);
			}

			return new Message()
			{
				m_messagingService = messagingService,
				GUID = guid,
				Type = (int)type,
				ExpiryTime = expiryTime,
				PayloadDescription = payloadDescription,
				Data = data,
				IsRead = isRead,
				UserMessageID = userMessageID
			};
		}	

		private MessagingService m_messagingService; // Internal reference so that the Message can inform the messaging service that it has been marked as read
		public void MarkMessageRead(Action<bool, int> messageMarkedRead = null)
		{
			// IsRead becomes true before the service is called. It stays true even for non-user
			// messages, where the service sends nothing, returns null and never calls
			// messageMarkedRead.
			IsRead = true;
			m_messagingService.MarkMessageRead(this, messageMarkedRead);
		}

		public override string ToString()
		{
			return string.Format("[Message: GUID={0}, UserMessageID={1}, IsUserMessage={2}, Type={3}, ExpiryTime={4}, PayloadDescription={5}, IsRead={6}]", GUID, UserMessageID, IsUserMessage, Type, ExpiryTime, PayloadDescription, IsRead);
		}
	}
}
