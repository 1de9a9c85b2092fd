namespace Garberex.Connection.Model.Common
{
    /// <summary>
    /// レスポンス共通フォーマット
    ///   Status API レスポンスステータス
    ///   Result API 処理結果
    ///   Messages クライアントに表示するメッセージ
    ///   Data データ本体
    /// </summary>
    public class ResponseCommon<T>
    {
        /// <summary>
        /// Status of the API call, which is separate from the processing result below.
        /// </summary>
        public int      status;
        public int      result;
        public string   message;
        /// <summary>
        /// Filled only when the server wants an error alert shown.
        /// </summary>
        public Alert    alert;
        public T        data;

        /// <summary>
        /// エラーアラート
        /// </summary>
        public class Alert
        {
            public string code;
            public string message;
        }
    }
}
