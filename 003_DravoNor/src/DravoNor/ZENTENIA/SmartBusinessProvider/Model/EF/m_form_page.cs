/*
 * Entity for one m_form_page row, a page number belonging to the original identified by
 * form_original_id.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 原紙ページ (m_form_page)
    /// </summary>
    public partial class m_form_page
    {
        public int form_page_id { get; set; }
        public int form_original_id { get; set; }
        public int page_number { get; set; }
    }
}
