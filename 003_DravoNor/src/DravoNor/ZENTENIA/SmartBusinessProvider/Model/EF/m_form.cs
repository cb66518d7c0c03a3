/*
 * Entity for one m_form row, a form belonging to business_id with a name, a short name and
 * scan_division stored as an integer.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 帳票 (m_form)
    /// </summary>
    public partial class m_form
    {
        public int form_id { get; set; }
        public int business_id { get; set; }
        public string form_name { get; set; }
        public string form_short_name { get; set; }
        public int scan_division { get; set; }
    }
}
