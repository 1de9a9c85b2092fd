using System;

namespace Garberex.Data.User
{
	/// <summary>
	/// 端末に保存するユーザー情報 (PersistentData で保存)
	/// </summary>
	[Serializable]
	public class UserData
	{
		public const string SAVE_FILENAME = "userData.dat";

		public int id;					// ユーザーID
		public string token;			// ユーザ認証用トークン
		public bool isReadedRegulation;	// 利用規約を読んだ
		public bool isSetBirthday;		// 誕生日を設定した

		/// <summary>
		/// 登録済み (IDとトークンを持っている)
		/// </summary>
		public bool isAuthed
		{
			get { return id != 0 && !string.IsNullOrEmpty(token); }
		}
	}
}
