/*
 * Holds a shared first-in first-out queue of user messages and hands them out one at a time in
 * arrival order.
 */
using System;
using System.Collections;
using VideoSource;

namespace SelteVan
{
	public class UserMessageStack
	{
		private static Queue messageQueue = new Queue(10);
		public static bool messageUserNotify = true;

		public static void AddMessage(ConString camConParams, string text, UserMessageType messageType)
		{
			// Removes the oldest messages before adding, so the queue holds at most 51.
			while(messageQueue.Count>50)
			{
				messageQueue.Dequeue();
			}
			messageQueue.Enqueue(new UserMessage(camConParams, text, messageType));
		}

		public static UserMessage GetNextMessage()
		{
			if(messageQueue.Count <= 0)
				return null;
			return (UserMessage)messageQueue.Dequeue();
		}
	}
}
