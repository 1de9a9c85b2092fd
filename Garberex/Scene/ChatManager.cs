/*
 * Wraps one chat client. Connecting leaves any previous room first, and Update drains every
 * received message into the guild scene's lines whenever that scene exists.
 */
using Chat;

namespace Garberex.Scene
{
	/// <summary>
	/// ギルドチャット
	/// ルームに接続し、届いたメッセージを GuildScene に 1 行ずつ表示します。
	/// </summary>
	public class ChatManager
	{
		private ChatClient client;

		public void Connect(string roomName, string userName)
		{
			Disconnect();
			client = new ChatClient(userName);
			client.Join(roomName);
		}

		public void Disconnect()
		{
			if (client != null)
			{
				client.Leave();
				client = null;
			}
		}

		public void SendMessage(string message)
		{
			if (client != null)
			{
				client.Publish(message);
			}
		}

		/// <summary>
		/// 毎フレーム呼んで受信したメッセージを表示する
		/// </summary>
		public void Update()
		{
			if (client == null) return;

			ChatMessage message;
			while (client.TryReceive(out message))
			{
				// Messages that arrive while no GuildScene exists are dropped, not kept.
				if (GuildScene.Instance)
				{
					GuildScene.Instance.AddNewLine(message.Sender, message.Text);
				}
			}
		}
	}
}
