/*
 * Entity Framework row type for t_print_setting, keyed by print_setting_id and linked to a form.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 印刷設定 (t_print_setting)
    /// </summary>
    public partial class t_print_setting
    {
        public int print_setting_id { get; set; }
        public int form_id { get; set; }
    }
}
