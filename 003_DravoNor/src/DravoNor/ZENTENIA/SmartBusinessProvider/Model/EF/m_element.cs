/*
 * Entity for one m_element row of a business, holding its name plus type, minimum and maximum
 * counts, order, proofing type and region as plain integers, with no checks here.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 項目 (m_element)
    /// </summary>
    public partial class m_element
    {
        public int element_id { get; set; }
        public int business_id { get; set; }
        public string element_name { get; set; }
        public int element_type { get; set; }
        public int min_count { get; set; }
        public int max_count { get; set; }
        public int element_order { get; set; }
        public int proofing_type { get; set; }
        public int element_region { get; set; }
    }
}
