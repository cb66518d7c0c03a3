/*
 * UI-side model of one t_element_data value: the data string plus three status ints. SelectStatus
 * takes SelectStatus_Off (0) or SelectStatus_On (1).
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 項目データ (t_element_data)
    /// </summary>
    public class ElementDataEntity
    {
        /// <summary>選択なし</summary>
        public const int SelectStatus_Off = 0;
        /// <summary>選択あり</summary>
        public const int SelectStatus_On = 1;

        public int Id { get; set; }
        public int ElementId { get; set; }
        public int SubElementId { get; set; }
        public string Data { get; set; }
        public int SelectStatus { get; set; }
        public int ConfirmStatus { get; set; }
        public int DefectStatus { get; set; }
    }
}
