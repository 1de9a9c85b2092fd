// Stand-in for the chat server (an in-process chat service: each room hands every message to all its joined members; no network).
using System.Collections.Generic;

namespace Chat
{
	public class ChatMessage
	{
		public string Sender;
		public string Text;
	}

	/// <summary>One member's connection to the chat service.</summary>
	public class ChatClient
	{
		static readonly Dictionary<string, List<ChatClient>> rooms = new Dictionary<string, List<ChatClient>>();

		readonly Queue<ChatMessage> inbox = new Queue<ChatMessage>();

		private string UserName { get; set; }
		private string Room { get; set; }

		public ChatClient(string userName)
		{
			UserName = userName;
		}

		public void Join(string room)
		{
			Leave();
			List<ChatClient> members;
			if (!rooms.TryGetValue(room, out members))
			{
				rooms[room] = members = new List<ChatClient>();
			}
			members.Add(this);
			Room = room;
		}

		public void Leave()
		{
			if (Room == null) return;
			List<ChatClient> members = rooms[Room];
			members.Remove(this);
			if (members.Count == 0) rooms.Remove(Room);
			Room = null;
			inbox.Clear();
		}

		/// <summary>Sends a message to every member of the joined room, the sender included.</summary>
		public void Publish(string text)
		{
			if (Room == null) return;
			var message = new ChatMessage { Sender = UserName, Text = text };
			foreach (var member in rooms[Room])
			{
				member.inbox.Enqueue(message);
			}
		}

		/// <summary>Takes the oldest message delivered to this member; false when none is waiting.</summary>
		public bool TryReceive(out ChatMessage message)
		{
			message = inbox.Count > 0 ? inbox.Dequeue() : null;
			return message != null;
		}
	}
}
