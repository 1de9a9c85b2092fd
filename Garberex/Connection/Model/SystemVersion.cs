/*
 * Version check data as four plain fields, with no logic deriving one from another.
 */
namespace Garberex.Connection.Model
{
    public class SystemVersion
    {
        public bool   is_valid;                   //!< 更新の必要性
        public bool   is_apply;                   //!< サーバがリリースされているかどうか
        public string store_url;                  //!< 更新が必要な場合にアクセスするストア
        public string apply_host;                 //!< サーバが対応している（アプリとして使用できる）ホスト名
    }
}
