namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// プリンタ情報 (プリンタ選択画面の一覧の 1 行)
    /// </summary>
    public class PrinterInfo
    {
        /// <summary>
        /// プリンタ名
        /// </summary>
        public string Name { get; set; }
    }
}
