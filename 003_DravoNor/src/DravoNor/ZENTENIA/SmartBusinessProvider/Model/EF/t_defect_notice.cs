/*
 * Entity Framework row type for t_defect_notice, linking a business to an element.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 不備通知 (t_defect_notice)
    /// </summary>
    public partial class t_defect_notice
    {
        public int defect_notice_id { get; set; }
        public int business_id { get; set; }
        public int element_id { get; set; }
    }
}
