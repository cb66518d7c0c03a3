/*
 * Entity for one m_link row that ties an element to a form page, with a name, an integer link type
 * and a rectangle given by integer position and size.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 項目リンク (m_link)
    /// </summary>
    public partial class m_link
    {
        public int link_id { get; set; }
        public int element_id { get; set; }
        public int form_page_id { get; set; }
        public string link_name { get; set; }
        public int link_type { get; set; }
        public int position_x { get; set; }
        public int position_y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }
}
