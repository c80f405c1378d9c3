/*
 * Wraps three inbox endpoints: refreshing the cached message list, marking a message read, and
 * sending a message to another user, with an optional push notification. Each public call builds a
 * Request for the current user, wraps it in an AsyncFenbeLioOperation, registers a completion
 * handler and sends it. The operation is returned right away. Each handler completes the operation
 * first and then calls the optional caller callback. Start must run before these calls because it
 * supplies the UserService they use.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Extensions;

namespace MelriLor.FenbeLio.Services
{
	public class MessagingService : OnlineService
	{
		/// <summary>
		/// The same list instance is returned each time. A successful refresh replaces its contents
		/// in place.
		/// </summary>
		public List<Message> Messages { get { return m_messages; } }

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);
			// m_userService stays null until Start runs, and every request method dereferences it.
			m_userService = serviceManager.GetService<UserService>();
		}

		public AsyncFenbeLioOperation<bool /* success */> RefreshMessages(Action<bool /*success*/> messageDataReceived = null)
		{
			var req = new Request("/inbox/get", m_userService.CurrentUser);
			var op = new AsyncFenbeLioOperation<bool>(req);
			// The lambda captures the operation and the caller's callback so the shared handler
			// can report on this particular request.
			req.SetCompleteCallback((Request r) => OnMessagesRefreshed(r, op, messageDataReceived));
			m_requestManager.SendRequest(req);
			return op;
		}

		public AsyncFenbeLioOperation<bool /* success */> MarkMessageRead(Message message, Action<bool, int> messageMarkedRead = null)
		{
			// Only messages with a positive UserMessageID can be marked on the server. For any
			// other message no request is made and null is returned.
			if (!message.IsUserMessage)
				return null;
			
			var req = new Request("/inbox/set_message_read", m_userService.CurrentUser);
			var op = new AsyncFenbeLioOperation<bool>(req);
			req.SetArgument("id", message.UserMessageID);
			// The message id is captured here so the callback can report which message the result
			// refers to.
			req.SetCompleteCallback((Request r) => OnMessageMarkedRead(r, message.UserMessageID, op, messageMarkedRead));
			m_requestManager.SendRequest(req);
			return op;
		}

		public AsyncFenbeLioOperation<bool /* success */> SendUserMessage(long destinationUserId, IDictionary<string, object> content, int messageType, int expiryDays, Action<bool /* success */, long /*destinationUserId*/> messageSentCallback = null)
		{
			// Passing null push fields means the push_notification argument is never set.
			return SendUserMessageWithPush(destinationUserId, content, messageType, expiryDays, null, null, null, messageSentCallback);
		}

		public AsyncFenbeLioOperation<bool /* success */> SendUserMessageWithPush(long destinationUserId, IDictionary<string, object> content, int messageType, int expiryDays, string pushTitle = null, string pushMessage = null, string pushDeeplink = null, Action<bool /* success */, long /*destinationUserId*/> messageSentCallback = null)
		{
			var req = new Request("/inbox/user_send_user_message", m_userService.CurrentUser);
			var op = new AsyncFenbeLioOperation<bool>(req);
			req.SetCompleteCallback((Request r) => OnMessageSent(r, destinationUserId, op, messageSentCallback));
			req.SetArgument("content", content);
			req.SetArgument("type", messageType);
			req.SetArgument("user_id", destinationUserId);
			req.SetArgument("expiry_days", expiryDays);
			// A push payload is attached only when both title and message are non-empty. For
			// example, a title of "Hi" with an empty message sends no push argument, even if a
			// deeplink is given.
			if (!string.IsNullOrEmpty(pushTitle) && !string.IsNullOrEmpty(pushMessage))
			{
				var pushPayload = new Dictionary<string, object>()
				{
					{ "title", pushTitle },
					{ "message", pushMessage }
				};
				if (!string.IsNullOrEmpty(pushDeeplink))
				{
					pushPayload["deeplink"] = pushDeeplink;
				}
				req.SetArgument("push_notification", pushPayload);
			}
			m_requestManager.SendRequest(req);
			return op;
		}

		private void OnMessagesRefreshed(Request req, AsyncFenbeLioOperation<bool> op, Action<bool> messageDataReceived)
		{
			if (req.IsSuccessful)
			{
				// The list is cleared only on success and before parsing, so a failed refresh
				// keeps the old messages. A successful response with no messages array leaves the
				// list empty.
				m_messages.Clear();
				IList<object> arrayData;
				if (Helpers.TryGetTypedValue(req.ResponseData, "messages", out arrayData))
				{
					for (int i = 0; i < arrayData.Count; ++i)
					{
						var messageData = arrayData[i] as IDictionary<string, object>;
						var message = Message.CreateFromDataTree(this, messageData);
						// Entries that lack a guid or type come back as null and are dropped.
						if (message != null)
							m_messages.Add(message);
					}
				}
			}
			// The operation completes before the optional callback runs. The same order holds in
			// the other handlers.
			op.Complete(req.IsSuccessful);

			if (messageDataReceived != null)
				messageDataReceived(req.IsSuccessful);
		}

		private void OnMessageMarkedRead(Request request, int messageId, AsyncFenbeLioOperation<bool> op, Action<bool, int> messageMarkedRead)
		{
			op.Complete(request.IsSuccessful);
			if (messageMarkedRead != null)
				messageMarkedRead(request.IsSuccessful, messageId);
		}

		private void OnMessageSent(Request req, long userId, AsyncFenbeLioOperation<bool> op, Action<bool, long> messageSentCallback)
		{
			op.Complete(req.IsSuccessful);
			if (messageSentCallback != null)
				messageSentCallback(req.IsSuccessful, userId);
		}

		private UserService m_userService;
		private List<Message> m_messages = new List<Message>();
	}
}
