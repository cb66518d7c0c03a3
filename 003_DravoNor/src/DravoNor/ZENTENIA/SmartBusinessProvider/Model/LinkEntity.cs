namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 項目リンク (m_link)
    /// </summary>
    public class LinkEntity
    {
        /// <summary>種別なし</summary>
        public const int Type_None = 0;
    }
}
