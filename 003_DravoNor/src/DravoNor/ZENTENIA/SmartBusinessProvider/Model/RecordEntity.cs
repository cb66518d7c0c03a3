/*
 * Model of a t_business_record row plus the element values it holds in Datas. ConfirmedCount has
 * no matching column in t_business_record.
 */
using System;
using System.Collections.Generic;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// レコード (t_business_record)
    /// </summary>
    public class RecordEntity
    {
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public string RecordUid { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public DateTime? ConfirmDate { get; set; }
        public string RecordPdf { get; set; }
        public DateTime? UpdateDate { get; set; }
        /// <summary>確認済み件数</summary>
        public int ConfirmedCount { get; set; }
        /// <summary>
        /// Starts as an empty list, so callers can add values without a null check.
        /// </summary>
        public List<ElementDataEntity> Datas { get; set; } = new List<ElementDataEntity>();
    }
}
