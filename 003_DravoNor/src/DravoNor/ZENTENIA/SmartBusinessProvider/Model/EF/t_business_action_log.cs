/*
 * Entity Framework row type for t_business_action_log. action_date is a string rather than a
 * DateTime, so formatting and parsing it is left entirely to callers.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 操作ログ (t_business_action_log)
    /// </summary>
    public partial class t_business_action_log
    {
        public int action_log_id { get; set; }
        public int business_id { get; set; }
        public int business_record_id { get; set; }
        public int display_item_id { get; set; }
        public string action_date { get; set; }
        public string update_user_id { get; set; }
    }
}
