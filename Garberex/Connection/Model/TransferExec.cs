/*
 * Two fields identifying the account after a transfer.
 */
namespace Garberex.Connection.Model
{
    public class TransferExec
    {
        public int user_id;               // ユーザーID
        public string user_token;         // ユーザ認証用トークン
    }
}
