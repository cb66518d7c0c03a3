/*
 * Entity Framework row type for t_element_data, one stored value per record, element and sub
 * element. ElementDataEntity carries the same data string and the three status ints for the UI.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 項目データ (t_element_data)
    /// </summary>
    public partial class t_element_data
    {
        public int element_data_id { get; set; }
        public int business_id { get; set; }
        public int business_record_id { get; set; }
        public int element_id { get; set; }
        public int sub_element_id { get; set; }
        public string element_data { get; set; }
        public int select_status { get; set; }
        public int confirm_correct_status { get; set; }
        public int defect_status { get; set; }
    }
}
