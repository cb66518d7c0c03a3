/*
 * Entity Framework row type for t_unknown_form, keyed by unknown_form_id and linked to a form.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 未知帳票 (t_unknown_form)
    /// </summary>
    public partial class t_unknown_form
    {
        public int unknown_form_id { get; set; }
        public int form_id { get; set; }
    }
}
