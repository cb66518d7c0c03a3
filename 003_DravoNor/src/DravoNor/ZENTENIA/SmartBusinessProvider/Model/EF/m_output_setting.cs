/*
 * Entity Framework row type for the m_output_setting table. Its property names must match the
 * conceptual model embedded for zenteniaEntities. OutputSettingEntity has matching fields for use
 * in the UI.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 出力設定 (m_output_setting)
    /// </summary>
    public partial class m_output_setting
    {
        public int output_id { get; set; }
        public int business_id { get; set; }
        public int output_confirming { get; set; }
        public int output_record_delete { get; set; }
        public int output_setting_id { get; set; }
        public string setting_name { get; set; }
        public string setting_value { get; set; }
        public string ext { get; set; }
    }
}
