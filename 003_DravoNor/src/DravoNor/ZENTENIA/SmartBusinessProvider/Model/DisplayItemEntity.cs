/*
 * Holds one display item. A DisplayOrder of DisplayOrder_NoDisplay (0) hides it, and shown items
 * are numbered upward from DisplayOrder_StartOrder (1).
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 表示項目 (m_display_item)
    /// </summary>
    public class DisplayItemEntity
    {
        /// <summary>表示しない</summary>
        public const int DisplayOrder_NoDisplay = 0;
        /// <summary>並び順の開始値</summary>
        public const int DisplayOrder_StartOrder = 1;

        public int Id { get; set; }
        public string DisplayName { get; set; }
        public int DisplayOrder { get; set; }
        public int SelectOrder { get; set; }
        public bool Selected { get; set; }
    }
}
