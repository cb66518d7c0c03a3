/*
 * Entity Framework row type for t_business_record. confirm_date and update_date are nullable
 * DateTime values, so a row can exist before it is confirmed or updated. RecordEntity mirrors
 * these columns.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// レコード (t_business_record)
    /// </summary>
    public partial class t_business_record
    {
        public int business_record_id { get; set; }
        public int business_id { get; set; }
        public string business_record_uid { get; set; }
        public string business_record_name { get; set; }
        public int business_record_status { get; set; }
        public DateTime? confirm_date { get; set; }
        public string business_record_pdf { get; set; }
        public DateTime? update_date { get; set; }
    }
}
