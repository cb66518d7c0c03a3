/*
 * Model of an m_sub_element child item. Start_Order gives 1 as the first Order value.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 子項目 (m_sub_element)
    /// </summary>
    public class SubElementEntity
    {
        /// <summary>並び順の開始値</summary>
        public const int Start_Order = 1;

        public int Id { get; set; }
        public int ElementId { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }
}
