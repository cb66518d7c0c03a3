/*
 * Entity for one m_insert_link row, pairing its own ID with a link_id.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 配置リンク (m_insert_link)
    /// </summary>
    public partial class m_insert_link
    {
        public int insert_link_id { get; set; }
        public int link_id { get; set; }
    }
}
