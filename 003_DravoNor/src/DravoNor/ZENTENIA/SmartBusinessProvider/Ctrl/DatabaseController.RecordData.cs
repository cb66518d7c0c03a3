/*
 * Fills the `Datas` of already-loaded records with their element data, using one query for the
 * whole business instead of one per record. Rows are fetched in `element_data_id` order, grouped
 * by record ID in memory, and mapped to `ElementDataEntity` objects.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    internal partial class DatabaseController : DatabaseControl
    {
        /// <summary>
        /// レコードの項目データを読み込む (CSV出力で各レコードの Datas を使う)
        /// </summary>
        /// <param name="businessId">業務ID</param>
        /// <param name="records">GetRecordList で取得したレコード</param>
        internal void LoadRecordDatas(int businessId, List<RecordEntity> records)
        {
            DBAccess((p) =>
            {
                // `ToList` fetches the rows before `ToLookup`, so the grouping happens in memory
                // on the ordered results. Each record's data therefore stays in `element_data_id`
                // order.
                var datas = p.Ctx.t_element_data.Where(d => d.business_id == businessId)
                                                .OrderBy(d => d.element_data_id)
                                                .ToList()
                                                .ToLookup(d => d.business_record_id);
                foreach (RecordEntity r in records)
                {
                    // A lookup returns an empty sequence for a missing key, so a record with no
                    // rows gets an empty list rather than null.
                    r.Datas = datas[r.Id].Select(d => new ElementDataEntity
                    {
                        Id = d.element_data_id,
                        ElementId = d.element_id,
                        SubElementId = d.sub_element_id,
                        Data = d.element_data,
                        SelectStatus = d.select_status,
                        ConfirmStatus = d.confirm_correct_status,
                        DefectStatus = d.defect_status
                    }).ToList();
                }
            });
        }
    }
}
