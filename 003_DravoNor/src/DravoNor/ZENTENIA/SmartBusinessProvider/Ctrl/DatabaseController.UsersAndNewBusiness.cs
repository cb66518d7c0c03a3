/*
 * Reads and writes the data behind a business: the original form and its image reference, print
 * settings, display items, choices, output settings and users, and saves a whole new business in
 * one transaction. Each public or internal method hands a lambda to DBAccess, which supplies a
 * context `p.Ctx`; the private Add* helpers instead take a context that the caller already holds.
 * AddBusiness must save in a fixed order, because each step writes the IDs the database generates
 * back into the caller's entity objects and later steps read those IDs. Lookups that find nothing
 * return null, false or an empty list rather than failing.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System.Data.Common;
using Npgsql;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    partial class DatabaseController : DatabaseControl
    {
        //原紙
        public OriginalFormEntity GetOriginalForm(int formId)
        {
            // Returns null when no form row has this form_id; otherwise the image value is read on
            // the same context before the entity is built.
            return DBAccess(p => {
                OriginalFormEntity result = null;
                m_original_form f = p.Ctx.m_original_form.Where(o => formId.Equals(o.form_id)).FirstOrDefault();
                if (f != null)
                {
                    // The image column is read with plain SQL on the context's connection rather
                    // than through the entity set.
                    int imgId = GetOriginalImage(p.Ctx, f.form_original_id);
                    result = new OriginalFormEntity
                    {
                        Id = f.form_original_id,
                        FormId = f.form_id,
                        Type = f.form_type,
                        Resolution = f.resolution,
                        PageCount = f.page_count,
                        ImageOid = imgId
                    };
                }
                return result;
            }, null);
        }

        //原紙画像
        private int GetOriginalImage(zenteniaEntities ctx, int form_original_id)
        {
            // Stays 0 when no row matches, so a missing image shows up as ImageOid 0.
            int result = 0;
            using (DbCommand command = ctx.Database.Connection.CreateCommand())
            {
                //SQL文
                command.CommandText = "SELECT original_image FROM m_original_form WHERE form_original_id = :form_original_id";
                // The parameter name matches the `:form_original_id` placeholder in the SQL text,
                // without the colon.
                command.Parameters.Add(new NpgsqlParameter("form_original_id", form_original_id));

                using (DbDataReader reader = command.ExecuteReader())
                {
                    // If several rows came back, the last one read would win; form_original_id is
                    // used as a single-row key here.
                    while (reader.Read())
                    {
                        result = Convert.ToInt32(reader["original_image"]);
                    }
                }
            }

            return result;
        }

        #region 印刷設定打ち込み

        public bool IsInsertPrintSetting(int formId)
        {
            return DBAccess(p =>
            {
                //印刷設定テーブルの存在チェック
                t_print_setting printSetting = (from t in p.Ctx.t_print_setting where t.form_id == formId select t).FirstOrDefault();
                // True means no print setting exists for the form yet, so one still has to be
                // inserted.
                return printSetting == null;
            }, null);
        }
        #endregion

        #region 表示項目
        internal List<DisplayItemEntity> GetDisplayItem(int businessId)
        {
            // Only the query runs inside DBAccess; the mapping below works on the returned rows in
            // memory, ordered by display_order.
            return DBAccess(p => {
                List<m_display_item> result = 
                    p.Ctx.m_display_item.Where(d => d.business_id == businessId).OrderBy(d => d.display_order).ToList();
                return result;
            }, null).Select(d => {
                return new DisplayItemEntity
                {
                    Id = d.display_item_id,
                    DisplayName = d.display_name,
                    DisplayOrder = d.display_order,
                    SelectOrder = d.select_order,
                    Selected = false
                };
            }).ToList();
        }

        /// <summary>
        /// Compares ID sets in both directions while ignoring order and duplicates. Example:
        /// database {1,2,3} and list {1,2,4} gives true, because 3 is missing from the list;
        /// database {1,2} and list {2,1,1} gives false.
        /// </summary>
        internal bool DiffDisplayItems(int businessId, List<DisplayItemEntity> list)
        {
            return DBAccess(p => {
                List<int> dbIds = p.Ctx.m_display_item.Where(d => d.business_id == businessId).Select(d => d.display_item_id).ToList();
                List<int> listIds = list.Select(i => i.Id).ToList();

                bool missingInList = dbIds.Where(id => !listIds.Contains(id)).Count() > 0;
                bool missingInDb = list.Where(item => !dbIds.Contains(item.Id)).Select(item => item.Id).Count() > 0;

                return missingInList || missingInDb;
            }, null);
        }

        #endregion

        #region 選択肢
        internal List<SubElementEntity> GetSubElement(int elementId)
        {
            return DBAccess(p =>
            {
                List<SubElementEntity> result =
                    p.Ctx.m_sub_element.Where(e => e.element_id == elementId).OrderBy(e => e.sub_element_order).ToList().Select(e =>
                    {
                        return new SubElementEntity
                        {
                            Id = e.sub_element_id,
                            Name = e.sub_element_name,
                            ElementId = e.element_id,
                            Order = e.sub_element_order
                        };
                    }).ToList();
                return result;
            }, null);
        }

        //登録データに選択肢のデータが存在するかチェックする
        internal bool isElementData(List<int> subElementIds)
        {
            return DBAccess(p =>
            {
                // The Contains call is translated into a single query over all the given IDs; an
                // empty list matches nothing, so the method returns false.
                List<int> ids = p.Ctx.t_element_data.Where(ed => subElementIds.Contains(ed.sub_element_id)).Select(ed => ed.element_data_id).ToList();
                return ids != null && ids.Count > 0;
            }, null);
        }
        #endregion

        #region　出力
        /// <summary>
        /// With the default outputId of 0, only settings whose output_id is 0 are returned, not all
        /// settings of the business.
        /// </summary>
        internal List<OutputSettingEntity> GetOutputSetting(int businessId, int outputId = 0)
        {
            return DBAccess(p =>
            {
                List<OutputSettingEntity> result =
                    p.Ctx.m_output_setting.Where(o => o.output_id == outputId && o.business_id == businessId).ToList().Select(o =>
                    {
                        return new OutputSettingEntity
                        {
                            Id = o.output_setting_id,
                            BusinessId = o.business_id,
                            SettingName = o.setting_name,
                            SettingValue = o.setting_value,
                            Ext = o.ext
                        };
                    }).ToList();
                return result;
            }, null);
        }
        #endregion

        #region ユーザー
        //ユーザー追加
        internal void AddUser(UserEntity user, string password)
        {
            DBAccess(p =>
            {
                m_user u = new m_user();
                u.user_id = user.Id;
                u.user_name = user.Name;
                u.role = user.Role;
                u.create_date = user.CreateTime;
                // Only the encrypted form of the password is stored; the plain text never reaches
                // the entity.
                u.password = SecureUtil.EncryptString(password);

                p.Ctx.m_user.Add(u);
                p.Ctx.SaveChanges();
            }, null);
        }

        //ユーザー更新
        internal void UpdateUser(UserEntity user, string password)
        {
            DBAccess(p =>
            {
                // A user ID that does not exist is ignored without an error.
                m_user u = p.Ctx.m_user.Where(mu => mu.user_id.Equals(user.Id)).FirstOrDefault();
                if (u != null)
                {
                    u.user_name = user.Name;
                    // Only the name and password change, and the password is encrypted and
                    // overwritten on every call, so callers must pass the current password even
                    // when only the name changes.
                    u.password = SecureUtil.EncryptString(password);
                    p.Ctx.SaveChanges();
                }
            }, null);
        }

        //ユーザー削除処理
        internal void DeleteUser(List<UserEntity> users)
        {
            DBAccess(p =>
            {
                // The transaction is committed even when no user matched, in which case nothing is
                // deleted.
                using (DbContextTransaction transaction = p.Ctx.Database.BeginTransaction())
                {
                    IEnumerable<string> ids = users.Select(u => u.Id);
                    List<m_user> us = p.Ctx.m_user.Where(u => ids.Contains(u.user_id)).ToList();
                    if(us != null && us.Count > 0)
                    {
                        p.Ctx.m_user.RemoveRange(us);
                        p.Ctx.SaveChanges();
                    }
                    transaction.Commit();
                }
            }, null);
        }
        #endregion

        //保存
        internal void AddBusiness(BusinessEntity business, string userId, List<ElementEntity> elements, List<RecordEntity> records, List<BusinessUserEntity> businessUsers)
        {
            DBAccess(p =>
            {
                // Leaving this block without reaching Commit disposes the transaction without
                // committing it, so a failure in any step below discards the business, elements,
                // records and the rest together.
                using (DbContextTransaction transaction = p.Ctx.Database.BeginTransaction())
                {
                    //業務保存
                    m_business m = new m_business();
                    m.business_name = business.Name;
                    m.business_status = business.Status;

                    p.Ctx.m_business.Add(m);
                    // Saving here makes the database assign business_id, which every later step
                    // needs.
                    p.Ctx.SaveChanges();

                    // This is written back into the caller's object, which keeps the value even if
                    // the transaction is later not committed.
                    business.Id = m.business_id;

                    //項目保存
                    AddElement(p.Ctx, business.Id, elements, records);

                    //レコード保存
                    AddRecord(p.Ctx, business.Id, records);

                    // Runs after AddElement because each display item takes its element_id from
                    // the IDs that AddElement assigned.
                    AddDisplayItems(p.Ctx, business.Id, elements);

                    //操作ログ保存
                    AddRecordActionLog(p.Ctx, business.Id, userId, records);

                    //業務ユーザー保存
                    AddBusinessUser(p.Ctx, business.Id, businessUsers);
                    transaction.Commit();
                }
            }, null);

        }

        //保存
        private void AddElement(zenteniaEntities ctx, int businessId, List<ElementEntity> elements, List<RecordEntity> records)
        {
            //項目データ
            List<ElementDataEntity> dataList = new List<ElementDataEntity>();
            // Flattens the element data of every record into one list. It holds references to the
            // same objects, so remapping an entry here also changes the data that AddRecord later
            // writes.
            records.ForEach(r => dataList.AddRange(r.Datas));
            //項目登録
            foreach (ElementEntity item in elements)
            {
                m_element elem = new m_element();
                elem.business_id = businessId;
                elem.element_name = item.Name;
                elem.element_type = item.Type;
                elem.min_count = item.Min;
                elem.max_count = item.Max;
                elem.element_order = item.Order;

                ctx.m_element.Add(elem);
                // Each element is saved on its own so that its generated element_id is known
                // before its sub-elements are inserted.
                ctx.SaveChanges();
                item.Id = elem.element_id;
                //子項目登録
                foreach (SubElementEntity se in item.SubElements)
                {
                    m_sub_element subElementDB = new m_sub_element();
                    subElementDB.element_id = item.Id;
                    subElementDB.sub_element_name = se.Name;
                    subElementDB.sub_element_order = se.Order;

                    ctx.m_sub_element.Add(subElementDB);
                    ctx.SaveChanges();
                    //子項目データ更新
                    dataList.Where(d => d.SubElementId == se.Id).ToList().ForEach(d =>
                    {
                        d.ElementId = subElementDB.element_id;
                        d.SubElementId = subElementDB.sub_element_id;
                        //更新済みのデータは後の副要素の入力IDと照合しない
                        dataList.Remove(d);
                    });
                    se.ElementId = item.Id;
                    se.Id = subElementDB.sub_element_id;
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(subElementDB);
                    subElementDB = null;
                }
                ((IObjectContextAdapter)ctx).ObjectContext.Detach(elem);
                elem = null;
            }
        }

        //保存
        private void AddRecord(zenteniaEntities ctx, int businessId, List<RecordEntity> records)
        {
            foreach (RecordEntity r in records)
            {
                t_business_record record = new t_business_record();
                record.business_id = businessId;
                ctx.t_business_record.Add(record);
                // The record row is saved first so that its business_record_id can be stamped on
                // each of its element data rows.
                ctx.SaveChanges();

                r.Id = record.business_record_id;

                List<t_element_data> datas = new List<t_element_data>();
                foreach (ElementDataEntity d in r.Datas)
                {
                    t_element_data data = new t_element_data();
                    data.business_id = businessId;
                    data.business_record_id = r.Id;
                    data.element_id = d.ElementId;
                    // Relies on AddElement having already replaced the caller's sub-element IDs
                    // with database IDs.
                    data.sub_element_id = d.SubElementId;
                    data.element_data = d.Data;
                    data.select_status = d.SelectStatus;
                    data.confirm_correct_status = d.ConfirmStatus;
                    data.defect_status = d.DefectStatus;

                    datas.Add(data);
                    data = null;
                }
                ctx.t_element_data.AddRange(datas);
                ctx.SaveChanges();
                foreach (t_element_data d in datas)
                {
                    // 採番された element_data_id を同じ並びの ElementDataEntity に戻す
                    r.Datas[datas.IndexOf(d)].Id = d.element_data_id;
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(d);
                }
                ((IObjectContextAdapter)ctx).ObjectContext.Detach(record);
                record = null;
            }
        }

        //保存
        private void AddDisplayItems(zenteniaEntities ctx, int businessId, List<ElementEntity> elements)
        {
            // Numbering counts only the elements kept, so the select orders stay consecutive.
            // Example: elements [text, QR code, number] get select_order 1 and 2.
            int selectOrder = 1;
            List<m_display_item> list = new List<m_display_item>();
            foreach(ElementEntity e in elements)
            {
                //QRコードの場合は、表示項目に追加しない
                if (e.Type != ElementEntity.Type_QRCode)
                {
                    m_display_item item = new m_display_item();
                    item.business_id = businessId;
                    item.display_item_type = DisplayItemTypeEntity.ActionType_Element;
                    item.element_id = e.Id;
                    item.select_order = selectOrder;
                    // New items start with the no-display order, so none of them is shown until a
                    // display order is set.
                    item.display_order = DisplayItemEntity.DisplayOrder_NoDisplay;
                    item.display_name = e.Name;
                    list.Add(item);
                    selectOrder++;
                    item = null;
                }
            }
            // All display items of the business are inserted in a single SaveChanges and then
            // detached like the other saved rows.
            ctx.m_display_item.AddRange(list);
            ctx.SaveChanges();
            foreach (m_display_item item in list)
            {
                ((IObjectContextAdapter)ctx).ObjectContext.Detach(item);
            }
        }
    }
}
