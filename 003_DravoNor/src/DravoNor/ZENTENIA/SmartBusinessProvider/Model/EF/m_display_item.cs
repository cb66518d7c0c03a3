/*
 * Entity for one m_display_item row of a business; element_id and form_id are nullable, so a row
 * may refer to an element, a form or neither.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 表示項目 (m_display_item)
    /// </summary>
    public partial class m_display_item
    {
        public int display_item_id { get; set; }
        public int business_id { get; set; }
        public int display_item_type { get; set; }
        public int? element_id { get; set; }
        public int? form_id { get; set; }
        public int select_order { get; set; }
        public int display_order { get; set; }
        public string display_name { get; set; }
    }
}
