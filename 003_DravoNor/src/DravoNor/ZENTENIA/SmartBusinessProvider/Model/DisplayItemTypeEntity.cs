namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 表示項目の種類 (m_display_item_type)
    /// </summary>
    public class DisplayItemTypeEntity
    {
        /// <summary>項目</summary>
        public const int ActionType_Element = 1;
        /// <summary>新規作成</summary>
        public const int ActionType_CreateRecord = 2;
        /// <summary>最終更新</summary>
        public const int ActionType_LastUpdateRecord = 3;
        /// <summary>CSV出力</summary>
        public const int ActionType_OutputCsv = 4;
        /// <summary>差込印刷</summary>
        public const int ActionType_InsertPrint = 5;
        /// <summary>スキャン</summary>
        public const int ActionType_Scan = 6;
        /// <summary>確認</summary>
        public const int ActionType_Confirm = 7;
    }
}
