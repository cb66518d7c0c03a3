/*
 * Entity Framework row type for m_sub_element, one child item of an element. The element_id column
 * ties each row to its parent m_element row.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 子項目 (m_sub_element)
    /// </summary>
    public partial class m_sub_element
    {
        public int sub_element_id { get; set; }
        public int element_id { get; set; }
        public string sub_element_name { get; set; }
        public int sub_element_order { get; set; }
    }
}
