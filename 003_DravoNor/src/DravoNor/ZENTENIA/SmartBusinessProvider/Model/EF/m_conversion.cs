/*
 * Entity for one m_conversion row, pairing a conversion setting ID with an element ID.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// OCR変換設定 (m_conversion)
    /// </summary>
    public partial class m_conversion
    {
        public int conversion_id { get; set; }
        public int element_id { get; set; }
    }
}
