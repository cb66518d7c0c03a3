/*
 * Entity for one m_display_item_type row, pairing a type number with its display name.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 表示項目の種類 (m_display_item_type)
    /// </summary>
    public partial class m_display_item_type
    {
        public int display_item_type { get; set; }
        public string display_item_name { get; set; }
    }
}
