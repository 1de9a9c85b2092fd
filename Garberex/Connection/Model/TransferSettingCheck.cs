/*
 * A single email field; no format checking happens here.
 */
namespace Garberex.Connection.Model
{
    public class TransferSettingCheck
    {
        public string email;          //!< メールアドレス
    }
}
