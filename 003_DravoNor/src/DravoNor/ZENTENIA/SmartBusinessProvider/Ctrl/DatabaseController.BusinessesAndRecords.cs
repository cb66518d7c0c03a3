/*
 * Handles the database side of businesses and their records through Entity Framework: updating a
 * business's name and status, deleting a business, deleting all its records, and importing
 * records. Each public method passes a lambda to DBAccess and works on the context p.Ctx it
 * supplies. The delete and import paths open an explicit transaction and commit only at the end,
 * so an exception leaves that transaction uncommitted when it is disposed. The import first pairs
 * incoming elements and sub elements with the stored ones by position and name and rewrites their
 * ids to the stored ids. It then optionally clears existing records, inserts the records and
 * writes create and last-update action logs for them.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// データベース操作
    /// </summary>
    internal partial class DatabaseController: DatabaseControl
    {
        #region 操作ログ

        /// <summary>
        /// 新規作成、最終更新、CSV出力の表示項目が存在しない場合はINSERTした上で、
        /// 表示項目の種類が、新規作成と最終更新の操作ログを、記録数分INSERTする
        /// </summary>
        /// <param name="ctx">EF</param>
        /// <param name="businessId">BID</param>
        /// <param name="userId">アカウント</param>
        /// <param name="records">操作レコード</param>
        private void AddRecordActionLog(zenteniaEntities ctx, int businessId, string userId, List<RecordEntity> records)
        {
            // addT holds the display item type row looked up for whichever display item is being
            // created; its display_item_name becomes that item's display_name.
            m_display_item_type addT = null;
            //表示項目かレコードの操作履歴を登録する、新規作成と最終更新
            //表示順の計算用に、まずは一番大きな表示順の表示名を取得
            IQueryable<m_display_item> displayItemQueue = ctx.m_display_item.Where(i => i.business_id == businessId);
            // New display items are appended after the business's highest select_order; with no
            // items, numbering starts at DisplayItemEntity.DisplayOrder_StartOrder. Example: if
            // the highest is 7 and only the create and CSV items are missing, create gets 8 and
            // CSV gets 9, because updOrder advances only when an item is actually created.
            var bgnOdr = displayItemQueue.OrderByDescending(i => i.select_order).FirstOrDefault();
            int updOrder = DisplayItemEntity.DisplayOrder_StartOrder;
            if (bgnOdr != null)
            {
                updOrder = bgnOdr.select_order + 1;
            }
            //新規作成の表示項目を取得
            m_display_item crtItem = displayItemQueue.Where(i => i.display_item_type == DisplayItemTypeEntity.ActionType_CreateRecord).FirstOrDefault();
            // Each lookup re-runs the deferred displayItemQueue against the database. A missing
            // item is created hidden (DisplayOrder_NoDisplay) with the next select_order and saved
            // at once, before any log row refers to its display_item_id.
            if (crtItem == null)
            {
                crtItem = new m_display_item();
                crtItem.business_id = businessId;
                crtItem.display_item_type = DisplayItemTypeEntity.ActionType_CreateRecord;
                crtItem.select_order = updOrder++;
                crtItem.display_order = DisplayItemEntity.DisplayOrder_NoDisplay;
                addT = ctx.m_display_item_type.Where(a => a.display_item_type == crtItem.display_item_type).FirstOrDefault();
                crtItem.display_name = addT.display_item_name;
                //表示項目の追加
                ctx.m_display_item.Add(crtItem);
                ctx.SaveChanges();
                //Addした時は登録されているので、検索対象から外すためにデタッチする。
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)ctx).ObjectContext.Detach(crtItem);
            }
            //最終更新の表示項目を取得
            m_display_item updItem = displayItemQueue.Where(i => i.display_item_type == DisplayItemTypeEntity.ActionType_LastUpdateRecord).FirstOrDefault();
            // Same steps as the create item, taking the next select_order after it.
            if (updItem == null)
            {
                updItem = new m_display_item();
                updItem.business_id = businessId;
                updItem.display_item_type = DisplayItemTypeEntity.ActionType_LastUpdateRecord;
                updItem.select_order = updOrder++;
                updItem.display_order = DisplayItemEntity.DisplayOrder_NoDisplay;
                addT = ctx.m_display_item_type.Where(a => a.display_item_type == updItem.display_item_type).FirstOrDefault();
                updItem.display_name = addT.display_item_name;
                //表示項目の追加
                ctx.m_display_item.Add(updItem);
                ctx.SaveChanges();
                //Addした時は登録されているので、検索対象から外すためにデタッチする。
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)ctx).ObjectContext.Detach(updItem);
            }

            //CSV出力の表示項目の取得
            m_display_item csvItem = displayItemQueue.Where(i => i.display_item_type == DisplayItemTypeEntity.ActionType_OutputCsv).FirstOrDefault();
            // The CSV output item is only made to exist here; the log rows below refer to the
            // create and last-update items alone.
            if (csvItem == null)
            {
                csvItem = new m_display_item();
                csvItem.business_id = businessId;
                csvItem.display_item_type = DisplayItemTypeEntity.ActionType_OutputCsv;
                csvItem.select_order = updOrder++;
                csvItem.display_order = DisplayItemEntity.DisplayOrder_NoDisplay;
                addT = ctx.m_display_item_type.Where(a => a.display_item_type == csvItem.display_item_type).FirstOrDefault();
                csvItem.display_name = addT.display_item_name;
                //表示項目の追加
                ctx.m_display_item.Add(csvItem);
                ctx.SaveChanges();
                //Addした時は登録されているので、検索対象から外すためにデタッチする。
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)ctx).ObjectContext.Detach(csvItem);
            }

            // One timestamp, formatted as text, is shared by every log row written in this call.
            string time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            List<t_business_action_log> crtActions = new List<t_business_action_log>();
            List<t_business_action_log> updActions = new List<t_business_action_log>();
            // Each record gets two log rows, one for the create item and one for the last-update
            // item, both attributed to userId. An empty records list adds no rows, though the
            // saves below still run.
            foreach (var rec in records)
            {
                t_business_action_log crtAction = new t_business_action_log();
                crtAction.business_id = businessId;
                crtAction.business_record_id = rec.Id;
                crtAction.display_item_id = crtItem.display_item_id;
                crtAction.action_date = time;
                crtAction.update_user_id = userId;
                crtActions.Add(crtAction);
                crtAction = null;
                t_business_action_log updAction = new t_business_action_log();
                updAction.business_id = businessId;
                updAction.business_record_id = rec.Id;
                updAction.display_item_id = updItem.display_item_id;
                updAction.action_date = time;
                updAction.update_user_id = userId;
                updActions.Add(updAction);
                updAction = null;
            }
            // Create logs are saved and detached before the last-update logs are added, so for N
            // records the table gets N create rows and then N last-update rows in two separate
            // SaveChanges calls, and the context stops tracking each batch once it is saved.
            ctx.t_business_action_log.AddRange(crtActions);
            ctx.SaveChanges();
            foreach (var a in crtActions)
            {
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)ctx).ObjectContext.Detach(a);
            }
            ctx.t_business_action_log.AddRange(updActions);
            ctx.SaveChanges();
            foreach (var a in updActions)
            {
                ((System.Data.Entity.Infrastructure.IObjectContextAdapter)ctx).ObjectContext.Detach(a);
            }
        }
        #endregion

        #region　業務データ 更新

        /// <summary>
        /// 業務データを更新する
        /// </summary>
        /// <param name="business">業務データ</param>
        internal void UpdateBusiness(BusinessEntity business)
        {
            DBAccess((SqlParam<zenteniaEntities> p) =>
            {
                // The business row must already exist; only its name and status are overwritten
                // from the entity before saving.
                m_business updB = p.Ctx.m_business.Where(b => b.business_id == business.Id).FirstOrDefault();
                updB.business_name = business.Name;
                updB.business_status = business.Status;
                p.Ctx.SaveChanges();
            });
        }

        #endregion

        #region 業務データ 削除
        internal void DeleteBusiness(int businessId)
        {
            DBAccess((SqlParam<zenteniaEntities> p) =>
            {
                // If SaveChanges throws, the transaction is disposed without Commit and rolled
                // back.
                using (var tran=p.Ctx.Database.BeginTransaction())
                {
                    var businessList = p.Ctx.m_business.Where(b => b.business_id == businessId).ToList();
                    // A business id with no matching rows skips the save but still commits the
                    // empty transaction.
                    if(businessList !=null && businessList.Count > 0)
                    {
                        p.Ctx.m_business.RemoveRange(businessList);
                        p.Ctx.SaveChanges();
                    }
                    tran.Commit();
                }
                    
            });
        }
        #endregion

        #region レコード削除

        /// <summary>
        /// 業務のレコードを削除し、削除したレコードIDを昇順で返す
        /// </summary>
        /// <param name="businessId">削除対象の業務ID</param>
        /// <returns>削除したID一覧</returns>
        internal List<int> DeleteRecord(int businessId)
        {
            // The private overload does the work; this wrapper supplies the transaction and passes
            // its result back through DBAccess.
            List<int> result = DBAccess((SqlParam<zenteniaEntities> p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    List<int> ret = DeleteRecord(p.Ctx, businessId);
                    tran.Commit();
                    return ret;
                }
            });
            return result;
        }
        /// <summary>
        /// 業務レコードを削除する
        /// </summary>
        /// <param name="ctx">EF</param>
        /// <param name="businessId">業務ID</param>
        private List<int> DeleteRecord(zenteniaEntities ctx, int businessId)
        {
            // Rows are loaded first so their ids are still available to return after removal.
            List<t_business_record> records = ctx.t_business_record.Where(r => r.business_id == businessId).ToList();
            if (records != null && records.Count > 0)
            {
                ctx.t_business_record.RemoveRange(records);
                ctx.SaveChanges();
            }
            // Ids come from the loaded entities, sorted ascending: removing rows 12, 5 and 9
            // returns 5, 9, 12; with no rows the result is empty and nothing is saved.
            return records.OrderBy((br) => br.business_record_id).Select((br) => br.business_record_id).ToList();
        }
        #endregion

        #region 業務の新規登録

        /// <summary>
        /// 業務に要素とレコードを登録する。
        /// </summary>
        /// <param name="businessId">業務ID</param>
        /// <param name="userId">アカウント</param>
        /// <param name="elements">可変データ</param>
        /// <param name="records">レコード</param>
        /// <param name="replace">登録済みレコードを同じトランザクションで削除してから登録する</param>
        internal void AddRecord(int businessId, string userId, List<ElementEntity> elements, List<RecordEntity> records, bool replace = false)
        {
            DBAccess((SqlParam<zenteniaEntities> p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    #region 登録済み要素のデータのみのリスト生成

                    // dataList collects every data entry across all records; an entry leaves it
                    // once its ids have been rewritten, so it is never matched against a later
                    // element.
                    List<ElementDataEntity> dataList = new List<ElementDataEntity>();
                    records.ForEach((r) => dataList.AddRange(r.Datas));

                    #endregion
                    //DBから順序で並び変えた要素一覧を取得
                    List<m_element> eleLst = p.Ctx.m_element.Where(e => e.business_id == businessId).OrderBy(e => e.element_order).ToList();

                    // Incoming elements sorted by Order are paired by position with stored
                    // elements sorted by element_order, so the first incoming element must carry
                    // the first stored element's name, and so on. A name mismatch throws
                    // FormatException, and more incoming elements than stored ones makes the list
                    // index throw ArgumentOutOfRangeException. Stored elements beyond the incoming
                    // count are not checked.
                    foreach (var ee in elements.OrderBy((e) => e.Order).Select((val, i) => new { val, i }))
                    {
                        //要素の存在確認
                        m_element eleDb = eleLst[ee.i];
                        if (eleDb == null || !eleDb.element_name.Equals(ee.val.Name))
                        {
                            throw new FormatException();
                        }

                        //DBから順序で並び変えた副要素一覧を取得
                        var subeleLst = p.Ctx.m_sub_element.Where(se => se.element_id == eleDb.element_id).OrderBy(se => se.sub_element_order).ToList();
                        //副要素の存在確認
                        foreach (var se in ee.val.SubElements.OrderBy((e) => e.Order).Select((val, i) => new { val, i }))
                        {
                            // Sub elements are matched the same way, by position within this
                            // element and by name, with the same exceptions.
                            var subelementDb = subeleLst[se.i];
                            if (subelementDb == null || !subelementDb.sub_element_name.Equals(se.val.Name))
                            {
                                throw new FormatException();
                            }
                            //各エレメントクラスのelementIDとsubelementIDを更新する
                            dataList.Where((d) => { return d.ElementId == ee.val.Id && d.SubElementId == se.val.Id; }).ToList().ForEach((d) =>
                            {
                                // Only entries whose element id and sub element id both equal the
                                // incoming ids are rewritten. The filtered entries are copied with
                                // ToList, so removing them from dataList inside ForEach does not
                                // disturb the sequence being walked. Example: incoming element 1
                                // with sub element 2, paired with stored ids 40 and 101, turns an
                                // entry (1, 2) into (40, 101).
                                d.ElementId = subelementDb.element_id;
                                d.SubElementId = subelementDb.sub_element_id;
                                //更新済みのデータは後の要素の入力IDと照合しない
                                dataList.Remove(d);
                            });
                            //こちらも更新
                            se.val.ElementId = subelementDb.element_id;
                            // The incoming sub element's own ids are replaced with the stored ids
                            // as well.
                            se.val.Id = subelementDb.sub_element_id;
                        }
                        // The element id is replaced only after its sub element loop, because the
                        // data filter inside that loop compares against the incoming element id.
                        ee.val.Id = eleDb.element_id;
                    }
                    //入れ替えの場合は照合が済んでから削除する (失敗すれば削除も戻る)
                    if (replace)
                    {
                        // The list of deleted ids returned here is not used.
                        DeleteRecord(p.Ctx, businessId);
                    }
                    //レコード挿入
                    AddRecord(p.Ctx, businessId, records);
                    //操作履歴の挿入
                    AddRecordActionLog(p.Ctx, businessId, userId, records);
                    // Records and action logs commit together; an exception before this line
                    // leaves the transaction uncommitted when it is disposed.
                    tran.Commit();
                };
            });
        }
        #endregion
    }
}
