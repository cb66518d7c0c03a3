/*
 * Removes a form and the rows that hang off it, renames a form's display items, saves new display
 * orders, and adds elements, all through Entity Framework on an Npgsql connection.
 * UpdateDisplayItem and EditElement run their work inside DBAccess under one explicit transaction
 * that is committed only after every step. The private helpers take the caller's context, so their
 * saves join that transaction. Deletion goes from child rows to parent rows. AddElement saves each
 * new row at once to obtain its generated key, which the next inserts need, and then detaches it
 * from the context.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
    using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
    using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;
    using Dalvoria.Util;
    using Npgsql;

    /// <summary>
    /// データベースコントローラ
    /// </summary>
    internal partial class DatabaseController : DatabaseControl
    {
        /// <summary>
        /// 帳票削除
        /// </summary>
        /// <param name="ctx">EFコンテキスト</param>
        /// <param name="formId">帳票ID</param>
        private void DeleteForm(zenteniaEntities ctx, int formId)
        {
            // 表示項目 : EF
            List<m_display_item> displayItems = ctx.m_display_item.Where(d => d.form_id == formId).ToList();
            // Display items are removed first, each group with its own SaveChanges, so the deletes
            // reach the database in child-to-parent order.
            if (displayItems != null && displayItems.Count > 0) {
                ctx.m_display_item.RemoveRange(displayItems);
                ctx.SaveChanges();
            }

            // 未知帳票 : EF
            List<t_unknown_form> unknownForms = ctx.t_unknown_form.Where(u => u.form_id == formId).ToList();
            if (unknownForms != null && unknownForms.Count > 0) {
                ctx.t_unknown_form.RemoveRange(unknownForms);
                ctx.SaveChanges();
            }

            // 帳票ページ : EF
            var pages = from page in ctx.m_form_page
                        join o in ctx.m_original_form.DefaultIfEmpty()
                        on page.form_original_id equals o.form_original_id
                        where o.form_id == formId
                        select new {
                            page,
                            o,
                        };
            // Only pages whose joined original form has form_id equal to formId survive the where
            // clause. ToList loads all rows before the loop, so removals inside the loop do not
            // run against an open query.
            foreach (var row in pages.ToList()) {
                m_form_page pageDB = row.page;

                // リンクセット : EF
                foreach (m_link linkDB in ctx.m_link.Where(l => l.form_page_id == pageDB.form_page_id).ToList()) {
                    // 配置リンク : EF
                    List<m_insert_link> insertLinks = ctx.m_insert_link.Where(i => i.link_id == linkDB.link_id).ToList();
                    // Insert links refer to link_id, so they are deleted before the link itself.
                    if (insertLinks != null && insertLinks.Count > 0) {
                        ctx.m_insert_link.RemoveRange(insertLinks);
                        ctx.SaveChanges();
                    }

                    // linkDB is still in memory after Remove, so its element_id can still be read
                    // for the QR code lookup below.
                    ctx.m_link.Remove(linkDB);
                    ctx.SaveChanges();

                    // QRコード要素 : EF
                    m_element qrElem = ctx.m_element.Where(e => e.element_id == linkDB.element_id).Where(e => e.element_type == ElementEntity.Type_QRCode).FirstOrDefault();
                    // Only an element of QR code type is removed; a link that points to any other
                    // element type leaves that element in place.
                    if (qrElem != null) {
                        ctx.m_element.Remove(qrElem);
                        ctx.SaveChanges();
                    }
                }

                // The page is deleted only after all of its links are gone.
                ctx.m_form_page.Remove(pageDB);
                ctx.SaveChanges();
            }

            // 原紙帳票 : EF
            List<m_original_form> originals = ctx.m_original_form.Where(o => o.form_id == formId).ToList();
            // Original forms go last, because the page query above joins on them.
            if (originals != null && originals.Count > 0) {
                ctx.m_original_form.RemoveRange(originals);
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// 帳票表示項目更新
        /// </summary>
        /// <param name="ctx">EFコンテキスト</param>
        /// <param name="form">帳票情報</param>
        private void UpdateFormDisplayItems(zenteniaEntities ctx, FormEntity form)
        {
            // 事業記録SEQ : EF
            List<int> recordIdList = ctx.t_business_record.Where(r => r.business_id == form.BusinessId).Select(r => r.business_record_id).ToList();

            // 帳票に紐づく帳票項目 : EF
            foreach (m_display_item item in ctx.m_display_item.Where(r => r.business_id == form.BusinessId).Where(r => r.form_id == form.Id).Where(r => r.display_item_type == DisplayItemTypeEntity.ActionType_InsertPrint || r.display_item_type == DisplayItemTypeEntity.ActionType_Scan || r.display_item_type == DisplayItemTypeEntity.ActionType_Confirm).ToList()) {
                var itemType = ctx.m_display_item_type.Where(a => a.display_item_type == item.display_item_type).FirstOrDefault();
                // The display name is built from the resource format, filled with the form's short
                // name and the type's display_item_name, for each insert-print, scan or confirm
                // item of this form and business.
                item.display_name = string.Format(Resources.EditFormWnd_DisplayItemFormat, form.ShortName, itemType.display_item_name);
            }
            // A single SaveChanges writes all renamed items together.
            ctx.SaveChanges();
        }

        /// <summary>
        /// 表示項目更新
        /// </summary>
        /// <param name="list">変更項目リスト</param>
        internal void UpdateDisplayItem(List<DisplayItemEntity> list)
        {
            // The lambda receives p, whose Ctx is the EF context used for every step; the second
            // argument is null.
            DBAccess((p) => {
                // Leaving the using block without reaching Commit rolls back the per-item saves,
                // so the new order is stored all together or not at all.
                using (var transaction = p.Ctx.Database.BeginTransaction()) {
                    // 更新 : EF
                    foreach (DisplayItemEntity item in list) {
                        // An Id with no matching row is skipped silently; only display_order is
                        // changed.
                        m_display_item row = p.Ctx.m_display_item.Where(d => d.display_item_id == item.Id).FirstOrDefault();
                        if (row != null) {
                            row.display_order = item.DisplayOrder;
                            p.Ctx.SaveChanges();
                        }
                    }

                    transaction.Commit();
                }
            }, null);
        }

        /// <summary>
        /// 項目編集
        /// </summary>
        /// <param name="businessId">事業ID</param>
        /// <param name="addElements">追加項目</param>
        /// <param name="updElements">変更項目</param>
        /// <param name="delElements">削除項目</param>
        internal void EditElement(int businessId, List<ElementEntity> addElements, List<ElementEntity> updElements, List<ElementEntity> delElements)
        {
            DBAccess((p) => {
                using (var transaction = p.Ctx.Database.BeginTransaction()) {
                    // The order is add, update, delete, then ReOrder, which runs after the
                    // deletions and receives the same deleted list.
                    this.AddElement(p.Ctx, businessId, addElements);
                    this.UpdateElement(p.Ctx, updElements);
                    this.DeleteElement(p.Ctx, delElements);
                    this.ReOrder(p.Ctx, businessId, delElements);
                    transaction.Commit();
                }
            }, null);
        }

        /// <summary>
        /// 項目追加
        /// </summary>
        /// <param name="ctx">EFコンテキスト</param>
        /// <param name="businessId">事業ID</param>
        /// <param name="elements">項目リスト</param>
        private void AddElement(zenteniaEntities ctx, int businessId, List<ElementEntity> elements)
        {
            // 事業記録SEQ : EF
            List<int> recordIdList = ctx.t_business_record.Where(r => r.business_id == businessId).OrderBy(r => r.business_record_id).Select(r => r.business_record_id).ToList();

            // m_element への追加
            foreach (ElementEntity element in elements) {
                // m_element
                m_element m_elem = new m_element();
                m_elem.business_id = businessId;
                m_elem.element_name = element.Name;
                m_elem.element_type = element.Type;
                m_elem.min_count = element.Min;
                m_elem.max_count = element.Max;
                m_elem.element_order = element.Order;

                // 登録 : EF
                ctx.m_element.Add(m_elem);
                // The save is done here so that the generated element_id is known and can be
                // copied into element.Id, where the sub-element and data rows below read it.
                ctx.SaveChanges();
                element.Id = m_elem.element_id;

                // EFのキャッシュから削除
                ((IObjectContextAdapter)ctx).ObjectContext.Detach(m_elem);
                m_elem = null;

                // m_sub_element への追加
                foreach (SubElementEntity subElement in element.SubElements) {
                    // m_sub_element
                    m_sub_element m_sub = new m_sub_element();
                    m_sub.element_id = element.Id;
                    m_sub.sub_element_order = subElement.Order;
                    m_sub.sub_element_name = subElement.Name;

                    // 登録 : EF
                    ctx.m_sub_element.Add(m_sub);
                    // This save yields sub_element_id, which is written back to the entity and
                    // used as the key of each data row.
                    ctx.SaveChanges();
                    subElement.ElementId = element.Id;
                    subElement.Id = m_sub.sub_element_id;

                    // EFのキャッシュから削除
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(m_sub);
                    m_sub = null;

                    // t_element_data への追加
                    List<t_element_data> tList = new List<t_element_data>();
                    // One data row is made per business record. For example, 3 records and 2
                    // sub-elements give 6 rows, so every existing record gets a cell for each new
                    // sub-element.
                    foreach (int recordId in recordIdList) {
                        // t_element_data
                        t_element_data t_data = new t_element_data();
                        t_data.business_record_id = recordId;
                        t_data.element_id = element.Id;
                        t_data.sub_element_id = subElement.Id;
                        t_data.business_id = businessId;
                        // A selection element stores the sub-element's name as its data, and any
                        // other type stores an empty string. Each row starts unselected, with
                        // defect and confirm statuses at 0.
                        t_data.element_data = element.Type == ElementEntity.Type_Selection ? subElement.Name : string.Empty;
                        t_data.select_status = ElementDataEntity.SelectStatus_Off;
                        t_data.defect_status = 0;
                        t_data.confirm_correct_status = 0;
                        tList.Add(t_data);
                        t_data = null;
                    }

                    // 登録 : EF
                    ctx.t_element_data.AddRange(tList);
                    // Each sub-element's data rows go to the database in a single AddRange and
                    // SaveChanges, and are then detached like the rows above.
                    ctx.SaveChanges();

                    // EFのキャッシュから削除
                    foreach (t_element_data t_data in tList) {
                        ((IObjectContextAdapter)ctx).ObjectContext.Detach(t_data);
                    }
                }

                // m_display_item への追加
                m_display_item item = new m_display_item();
                item.business_id = businessId;
                item.display_item_type = DisplayItemTypeEntity.ActionType_Element;
                item.element_id = element.Id;
                item.select_order = element.Order;
                // The new element gets a display item that is not shown (NoDisplay). Its
                // select_order is copied from the element order and its name from the element
                // name.
                item.display_order = DisplayItemEntity.DisplayOrder_NoDisplay;
                item.display_name = element.Name;

                // 登録 : EF
                ctx.m_display_item.Add(item);
                ctx.SaveChanges();

                // EFのキャッシュから削除
                ((IObjectContextAdapter)ctx).ObjectContext.Detach(item);
                item = null;
            }
        }

        /// <summary>
        /// 項目イメージ画像取得（本関数内でのみ使用）
        /// </summary>
        /// <param name="ctx">EFコンテキスト</param>
        /// <param name="sub_element_id">項目内容ID</param>
        /// <returns>項目内容IDに紐づくSEQリスト</returns>
        private List<int> GetElementImage(zenteniaEntities ctx, int sub_element_id)
        {
            // The list stays empty when no image row matches.
            List<int> list = new List<int>();

            using (DbCommand command = ctx.Database.Connection.CreateCommand()) {
                // The value is bound as the named Npgsql parameter :sub_element_id and is not
                // built into the SQL text.
                command.CommandText = "SELECT element_image FROM t_element_image WHERE sub_element_id = :sub_element_id";
                command.Parameters.Add(new NpgsqlParameter("sub_element_id", sub_element_id));
                using (DbDataReader reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            // Each element_image value is converted to int in the order the reader
                            // returns rows; no ORDER BY is given.
                            list.Add(Convert.ToInt32(reader["element_image"]));
                        }
                    }
                }
            }

            return list;
        }
    }
}
