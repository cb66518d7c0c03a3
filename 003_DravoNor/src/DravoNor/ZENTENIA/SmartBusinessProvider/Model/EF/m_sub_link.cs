/*
 * Entity Framework row type for m_sub_link. link_id and sub_element_id tie a rectangle to a link
 * and a sub element. SubLinkEntity supplies the default position (0, 0) and size (100 by 100).
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 子項目リンク (m_sub_link)
    /// </summary>
    public partial class m_sub_link
    {
        public int link_id { get; set; }
        public int sub_element_id { get; set; }
        public int sub_link_order { get; set; }
        public string sub_link_name { get; set; }
        public int position_x { get; set; }
        public int position_y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
