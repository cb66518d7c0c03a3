namespace DravoNor.ZENTENIA.SmartBusinessProvider.Util
{
    /// <summary>
    /// 業務メンテナンスの定数
    /// </summary>
    internal static class SmartBusinessMainteConst
    {
        /// <summary>
        /// 帳票確認テーブル (business_record_confirm) を dblink で読む接続先。
        /// sql/schema.sql が作成する外部サーバー名 (接続先は CREATE SERVER のオプションで変える)
        /// </summary>
        public const string DB_CONNECTION_CONFIRM = "zentenia_confirm";
    }
}
