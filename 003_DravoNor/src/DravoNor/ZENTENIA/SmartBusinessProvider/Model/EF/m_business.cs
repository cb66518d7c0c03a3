/*
 * Entity for one m_business row; the properties keep the table's column names, and business_status
 * holds an integer status.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 業務 (m_business)
    /// </summary>
    public partial class m_business
    {
        public int business_id { get; set; }
        public string business_name { get; set; }
        public int business_status { get; set; }
    }
}
