/*
 * Entity for one m_environment row, pairing a string key with a string value.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 環境設定 (m_environment)
    /// </summary>
    public partial class m_environment
    {
        public string key { get; set; }
        public string value { get; set; }
    }
}
