/*
 * Model of an m_original_form base image. Type equals FormType_InsertPrint (1) for insert-print
 * forms, and ImageOid refers to the PostgreSQL large object holding the image.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 原紙 (m_original_form)
    /// </summary>
    public class OriginalFormEntity
    {
        /// <summary>差込印刷用の原紙</summary>
        public const int FormType_InsertPrint = 1;

        public int Id { get; set; }
        public int FormId { get; set; }
        public int Type { get; set; }
        public int Resolution { get; set; }
        public int PageCount { get; set; }
        /// <summary>原紙画像のラージオブジェクトOID</summary>
        public int ImageOid { get; set; }
    }
}
