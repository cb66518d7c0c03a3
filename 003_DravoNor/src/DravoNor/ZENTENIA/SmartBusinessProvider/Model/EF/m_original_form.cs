/*
 * Entity for one m_original_form row belonging to a form, with form_type, resolution and
 * page_count stored as integers.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 原紙 (m_original_form)
    /// </summary>
    public partial class m_original_form
    {
        public int form_original_id { get; set; }
        public int form_id { get; set; }
        public int form_type { get; set; }
        public int resolution { get; set; }
        public int page_count { get; set; }
    }
}
