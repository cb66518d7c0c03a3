/*
 * Model of one m_element item. Type takes one of the Type_ constants, Min and Max bound how many
 * choices may be selected, and SubElements holds the item's children. A negative Id marks an item
 * that has not been saved yet.
 */
using System.Collections.Generic;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 項目 (m_element)。Id が負の値は未登録の項目
    /// </summary>
    public class ElementEntity
    {
        /// <summary>自由記述</summary>
        public const int Type_FreeText = 0;
        /// <summary>数値1桁</summary>
        public const int Type_OneNumeric = 1;
        /// <summary>選択肢</summary>
        public const int Type_Selection = 2;
        /// <summary>分割テキスト</summary>
        public const int Type_DivideText = 3;
        /// <summary>バーコード</summary>
        public const int Type_Barcode = 4;
        /// <summary>QRコード</summary>
        public const int Type_QRCode = 5;

        public int Id { get; set; }
        public int BusinessId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        /// <summary>選択可能な最小数</summary>
        public int Min { get; set; }
        /// <summary>選択可能な最大数</summary>
        public int Max { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Starts as an empty list so sub elements can be added without a null check. Assigning
        /// null through the setter is still possible.
        /// </summary>
        public List<SubElementEntity> SubElements { get; set; } = new List<SubElementEntity>();
        public int ProofingType { get; set; }
        public int ElementRegion { get; set; }
        /// <summary>OCR変換設定が存在するか</summary>
        public bool ExistOCR { get; set; }
    }
}
