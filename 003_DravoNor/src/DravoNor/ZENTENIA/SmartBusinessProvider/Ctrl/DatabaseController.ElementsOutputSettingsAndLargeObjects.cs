/*
 * Keeps the element, output-setting and image records of the database in step with in-memory
 * entities. The element methods run on a context supplied by the caller and work on the element,
 * link, sub element, display item and defect notice rows that share an element_id. Before sub
 * element rows are replaced, their images are removed by passing the OIDs from GetElementImage to
 * DeleteData. ReOrder renumbers the rows left after a given element list is set aside. The
 * internal methods open their own context through DBAccess and a transaction, while the private
 * helpers run on a context and transaction their caller has already opened.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    partial class DatabaseController : DatabaseControl
    {
        /// <summary>
        /// Writes each element's edited name, counts and order back to its rows, saving and then
        /// detaching every row right after its change so that later queries in the same context
        /// load fresh instances. The m_element and m_display_item rows are used without a null
        /// check, so both must already exist for every element id. For element types other than
        /// selection and divided text, the m_sub_element row must also exist.
        /// </summary>
        private void UpdateElement(zenteniaEntities ctx, List<ElementEntity> elements)
        {
            foreach (ElementEntity e in elements)
            {
                #region m_element
                m_element eDB = ctx.m_element.Where(m => m.element_id == e.Id).FirstOrDefault();
                eDB.element_name = e.Name;
                eDB.min_count = e.Min;
                eDB.max_count = e.Max;
                eDB.element_order = e.Order;
                ctx.SaveChanges();
                ctx.Entry(eDB).State = EntityState.Detached;
                eDB = null;
                #endregion
                #region m_link
                // The link row is optional; when one exists it takes the element's new name.
                m_link lDB = ctx.m_link.Where(l => l.element_id == e.Id).FirstOrDefault();
                if (lDB != null)
                {
                    lDB.link_name = e.Name;
                    ctx.SaveChanges();
                    ctx.Entry(lDB).State = EntityState.Detached;
                }
                lDB = null;
                #endregion

                // Selection and divided-text elements own a list of sub elements that is replaced
                // as a whole; every other type has a single sub element that is only renamed.
                if (e.Type == ElementEntity.Type_Selection || e.Type == ElementEntity.Type_DivideText)
                {
                    #region m_sub_element
                    // A null or empty SubElements list leaves the existing sub elements, their
                    // images and the link as they are.
                    if (e.SubElements != null && 0 < e.SubElements.Count)
                    {
                        List<m_sub_element> deleteSes = ctx.m_sub_element.Where(mse => mse.element_id == e.Id).ToList();
                        foreach (m_sub_element deleteSe in deleteSes)
                        {
                            // A sub element's images are large objects; their OIDs come from
                            // GetElementImage and are deleted before the rows that refer to them.
                            List<int> imgLoids = GetElementImage(ctx, deleteSe.sub_element_id);
                            if (imgLoids != null)
                            {
                                foreach (int imgLoid in imgLoids)
                                {
                                    DeleteData(ctx, imgLoid);
                                }
                            }
                        }
                        if (deleteSes != null && deleteSes.Count > 0)
                            ctx.m_sub_element.RemoveRange(deleteSes);

                        #region m_link
                        // The link row was detached above, so it is queried again to get a tracked
                        // instance that Remove can act on.
                        lDB = ctx.m_link.Where(l => l.element_id == e.Id).FirstOrDefault();
                        if (lDB != null)
                            ctx.m_link.Remove(lDB);
                        #endregion

                        // The pending removals are written by the first SaveChanges in this loop.
                        // Saving per row lets the generated sub_element_id be copied back into the
                        // caller's SubElementEntity, together with the element id.
                        foreach (SubElementEntity subElement in e.SubElements)
                        {
                            m_sub_element seDBNew = new m_sub_element();
                            seDBNew.element_id      = e.Id;
                            seDBNew.sub_element_order   = subElement.Order;
                            seDBNew.sub_element_name = subElement.Name;
                            ctx.m_sub_element.Add(seDBNew);
                            ctx.SaveChanges();
                            subElement.ElementId = e.Id;
                            subElement.Id       = seDBNew.sub_element_id;
                            ctx.Entry(seDBNew).State = EntityState.Detached;
                            seDBNew = null;
                        }
                    }
                    #endregion
                }
                else
                {
                    #region m_sub_element
                    m_sub_element seDB = ctx.m_sub_element.Where(se => se.element_id == e.Id).FirstOrDefault();
                    seDB.sub_element_name = e.Name;
                    ctx.SaveChanges();
                    ctx.Entry(seDB).State = EntityState.Detached;

                    // The sub link is found through the sub element's id, so seDB is still read
                    // here before it is cleared below.
                    m_sub_link slDB = ctx.m_sub_link.Where(sl => sl.sub_element_id == seDB.sub_element_id).FirstOrDefault();
                    if (slDB != null)
                    {
                        slDB.sub_link_name = e.Name;
                        ctx.SaveChanges();
                        ctx.Entry(slDB).State = EntityState.Detached;
                    }

                    seDB = null;
                    slDB = null;
                    #endregion
                }
                #region m_display_item
                // The display item mirrors the element, taking its order as select_order and its
                // name as display_name.
                m_display_item diDB = ctx.m_display_item.Where(di => di.element_id == e.Id).FirstOrDefault();
                diDB.select_order = e.Order;
                diDB.display_name = e.Name;
                ctx.SaveChanges();
                ctx.Entry(diDB).State = EntityState.Detached;
                diDB = null;
                #endregion

            }
        }
        /// <summary>
        /// Marks the listed elements' rows for removal: first the large-object images of each
        /// element's sub elements, then the m_element row, its display items and its defect
        /// notices. This method calls no SaveChanges, so the removals stay pending in ctx until the
        /// caller saves.
        /// </summary>
        private void DeleteElement(zenteniaEntities ctx, List<ElementEntity>  elements)
        {
            // ids is evaluated lazily; Contains becomes an IN list when the query runs, and an
            // empty list matches no rows.
            IEnumerable<int> ids = elements.Select(e => { return e.Id; });
            List<m_element> deleteElements = ctx.m_element.Where(e => ids.Contains(e.element_id)).ToList();
            foreach (m_element eDB in deleteElements)
            {
                List<m_sub_element> deleteSes = ctx.m_sub_element.Where(se => se.element_id == eDB.element_id).ToList();
                foreach (m_sub_element deleteSe in deleteSes)
                {
                    List<int> imgLoids = GetElementImage(ctx, deleteSe.sub_element_id);
                    if (imgLoids != null)
                    {
                        foreach (int imgLoid in imgLoids)
                        {
                            DeleteData(ctx, imgLoid);
                        }
                    }
                }
                ctx.m_element.Remove(eDB);

                List<m_display_item> deleteDIs = ctx.m_display_item.Where(di => di.element_id == eDB.element_id).ToList();
                if (deleteDIs != null && deleteDIs.Count > 0)
                    ctx.m_display_item.RemoveRange(deleteDIs);

                List<t_defect_notice> deleteDNs = ctx.t_defect_notice.Where(dn => dn.element_id == eDB.element_id).ToList();
                if (deleteDNs != null && deleteDNs.Count > 0)
                    ctx.t_defect_notice.RemoveRange(deleteDNs);
            }
        }

        /// <summary>
        /// Renumbers the business's element and display item orders, leaving unchanged every row
        /// whose element_id appears in elements, and then saves once. Example: if there are five
        /// element rows and one is listed, the unlisted ordinary ones get 1, 2 and 3 in their old
        /// order, and a QR code element gets 5 - 1 = 4, the last slot.
        /// </summary>
        private void ReOrder(zenteniaEntities ctx, int businessId, List<ElementEntity> elements)
        {
            int elementOrder = 1;
            List<m_element> dbElements = ctx.m_element.Where(e => e.business_id == businessId).OrderBy(e => e.element_order).ToList();
            foreach (m_element eDB in dbElements)
            {
                if (elements.Count(e => e.Id == eDB.element_id) == 0)
                {
                    if (eDB.element_type == ElementEntity.Type_QRCode)
                    {
                        eDB.element_order = dbElements.Count - elements.Count;
                    }
                    else
                    {
                        eDB.element_order = elementOrder++;
                    }
                }
            }

            int displayItemOrder = 1;
            // Items are walked by element_id and then select_order. An element-type item copies
            // its element's new order, and displayItemOrder keeps the highest order seen so far,
            // so the next item of another type gets the following number. Example: after an
            // element item at 3, a non-element item gets 4. A non-element item that comes before
            // any element item gets 2, because the counter starts at 1 and is incremented first.
            List<m_display_item> dbDisplayItems = ctx.m_display_item.Where(di => di.business_id == businessId).OrderBy(di => di.element_id).ThenBy(di => di.select_order).ToList();
            foreach (m_display_item diDB in dbDisplayItems)
            {
                if (elements.Count(e => e.Id == diDB.element_id) == 0)
                {
                    if (diDB.display_item_type == DisplayItemTypeEntity.ActionType_Element)
                    {
                        // The order is read from dbElements, whose unlisted rows were renumbered
                        // in the first pass.
                        diDB.select_order = dbElements.Find(e => e.element_id == diDB.element_id).element_order;
                        displayItemOrder = displayItemOrder < diDB.select_order ? diDB.select_order : displayItemOrder;
                    }
                    else
                    {
                        diDB.select_order = ++displayItemOrder;
                    }
                }
            }

            // Items are sorted ascending by display_order, and those with a positive value are
            // packed into 1, 2, 3 and so on, while zero or negative values stay as they are.
            // Example: 0, 2, 5, 7 become 0, 1, 2, 3.
            dbDisplayItems.Sort((a, b) => { return a.display_order - b.display_order; });
            displayItemOrder = 1;
            foreach (m_display_item diDB in dbDisplayItems)
            {
                if (elements.Count(e => e.Id == diDB.element_id) == 0)
                {
                    if (0 < diDB.display_order)
                    {
                        diDB.display_order = displayItemOrder++;
                    }
                }
            }

            // Every order change from both passes is written by this one call; the method opens no
            // transaction of its own.
            ctx.SaveChanges();
        }

        #region "output_setting"
        /// <summary>
        /// Stores a new output setting and returns its generated output_id. When oSetting.Id is
        /// positive, the row with that id is removed first, and the new row gets a fresh id rather
        /// than reusing the old one. ofSettingScan is stored only when ofSetting is also given. All
        /// of this runs in one transaction, so an exception before Commit leaves none of the
        /// changes in place.
        /// </summary>
        internal int AddOutputSetting(OutputSettingEntity oSetting, OutputFilesSettingEntity ofSetting = null, OutputFilesSettingEntity ofSettingScan = null)
        {
            int ret = 0;

            return DBAccess(
                (p) =>
                {
                    #region 出力設定
                    using (var tran = p.Ctx.Database.BeginTransaction())
                    {
                        if (0 < oSetting.Id)
                        {
                            // 再出力の場合、古い出力設定を削除します
                            List<m_output_setting> deleteOS = p.Ctx.m_output_setting.Where(os => os.output_id == oSetting.Id).ToList();
                            if (deleteOS != null && deleteOS.Count > 0)
                            {
                                p.Ctx.m_output_setting.RemoveRange(deleteOS);
                                p.Ctx.SaveChanges();
                            }
                        }

                        m_output_setting newOS = new m_output_setting();
                        newOS.business_id = oSetting.BusinessId;
                        newOS.output_confirming     = oSetting.OutputConfirming;
                        newOS.output_record_delete  = oSetting.OutputRecordDelete;
                        p.Ctx.m_output_setting.Add(newOS);
                        // SaveChanges fills output_id from the database, and the files settings
                        // below need it as their OutputId.
                        p.Ctx.SaveChanges();
                        ret = newOS.output_id;

                        if (ofSetting != null)
                        {
                            ofSetting.OutputId = ret;
                            AddOutputFilesSetting(p.Ctx, ofSetting);
                            if (ofSettingScan != null)
                            {
                                ofSettingScan.OutputId = newOS.output_id;
                                AddOutputFilesSetting(p.Ctx, ofSettingScan);
                            }
                        }


                        tran.Commit();
                    }
                    #endregion

                    return ret;
                }
            );
        }

        /// <summary>
        /// Inserts one files-setting row copied from the entity and detaches it, so the context
        /// stops tracking it after the call; it runs inside the caller's transaction.
        /// </summary>
        private void AddOutputFilesSetting(zenteniaEntities ctx, OutputFilesSettingEntity ofSetting)
        {
            m_output_files_setting newOFS = new m_output_files_setting();
            newOFS.output_id        = ofSetting.OutputId;
            newOFS.business_id      = ofSetting.BusinessId;
            newOFS.output_files_name    = ofSetting.OutputFilesName;
            newOFS.output_files_ext     = ofSetting.OutputFilesExt;
            newOFS.output_files_path    = ofSetting.OutputFilesPath;
            newOFS.output_files_format  = ofSetting.OutputFilesFormat;
            newOFS.output_files_encoding = ofSetting.OutputFilesEncoding;
            newOFS.output_files_escape  = ofSetting.OutputFilesEscape;
            newOFS.output_files_customformat = ofSetting.OutputFilesCustomFormat;
            newOFS.output_files_mode    = ofSetting.OutputFilesMode;
            newOFS.output_order         = ofSetting.OutputOrder;
            ctx.m_output_files_setting.Add(newOFS);
            ctx.SaveChanges();
            ctx.Entry(newOFS).State = EntityState.Detached;
            newOFS = null;
        }
        /// <summary>
        /// 出力設定登録削除します。
        /// </summary>
        /// <param name="outputId">出力設定登録ID</param>
        internal void DeleteOutputSetting(int outputId)
        {
            DBAccess(
                (p) =>
                {
                    #region 出力設定
                    using (var tran = p.Ctx.Database.BeginTransaction())
                    {
                        List<m_output_setting> deleteOS = p.Ctx.m_output_setting.Where(os => os.output_id == outputId).ToList();
                        // When no row has this id nothing is removed, and the empty transaction
                        // still commits.
                        if (deleteOS != null && deleteOS.Count > 0)
                        {
                            p.Ctx.m_output_setting.RemoveRange(deleteOS);
                            p.Ctx.SaveChanges();
                        }


                        tran.Commit();
                    }
                    #endregion
                }
            );
        }
        #endregion

        #region "Image"
        /// <summary>
        /// Wraps the context's own connection, which must be an NpgsqlConnection or the cast throws
        /// InvalidCastException, so large object calls share whatever transaction is open on that
        /// connection.
        /// </summary>
        private NpgsqlLargeObjectManager CreateLom(zenteniaEntities ctx)
        {
            return new NpgsqlLargeObjectManager((NpgsqlConnection)ctx.Database.Connection );
        }

        /// <summary>
        /// データ登録
        /// </summary>
        /// <param name="getBinary">登録するデータを取得する処理</param>
        /// <returns>登録したオブジェクトのOID</returns>
        internal int InsertData(Func<byte[]> getBinary)
        {
            // PostgreSQL large object operations must run inside a transaction, so the write is
            // wrapped in one and committed only after the whole stream has been written.
            return DBAccess(
                    (p) =>
                    {
                        #region データ登録
                        using (var tran = p.Ctx.Database.BeginTransaction())
                        {
                            int loid = InsertData(p.Ctx, getBinary);

                            tran.Commit();
                            return loid;
                        }
                        #endregion
                    }
                );
        }
        /// <summary>
        /// データ登録
        /// </summary>
        /// <param name="ctx">Source database context used for finding entities</param>
        /// <param name="getBinary">登録するデータを取得する処理</param>
        /// <returns>登録したオブジェクトのOID</returns>
        private int InsertData(zenteniaEntities ctx, Func<byte[]> getBinary)
        {
            NpgsqlLargeObjectManager lom = CreateLom(ctx);

            // Passing 0 lets the server choose the OID.
            uint loid = lom.Create(0);
            NpgsqlLargeObjectStream los = lom.OpenReadWrite(loid);

            // getBinary is called again and again, and each returned chunk is appended in order
            // until it returns null. An empty array writes nothing but keeps the loop going.
            // Example: a 4-byte array, then a 2-byte array, then null gives a 6-byte object.
            byte[] buf = getBinary();
            while (buf != null)
            {
                los.Write(buf, 0, buf.Length);
                buf = getBinary();
            }
            los.Close();

            // The OID is handed back as int; GetData casts it back to uint when opening the
            // object.
            return (int)loid;
        }
        /// <summary>
        /// データを取得するします。
        /// </summary>
        /// <param name="loid">登録オブジェクトのOID</param>
        /// <returns>データ内容</returns>
        internal byte[] GetData(int loid)
        {
            byte[] buf = new byte[1];

            DBAccess(
                (p) =>
                {
                    #region データ取得
                    // Reading a large object also needs an open transaction, even though nothing
                    // is changed.
                    using (var tran = p.Ctx.Database.BeginTransaction())
                    {
                        NpgsqlLargeObjectStream los = CreateLom(p.Ctx).OpenRead((uint)loid);
                        // The array is sized to the object's full length, and the whole object is
                        // read into it in a single call.
                        buf = new byte[los.Length];
                        los.Read(buf, 0, (int)los.Length);
                        los.Close();

                        tran.Commit();
                    }
                    #endregion
                }
            );

            return buf;
        }
        /// <summary>
        /// データを取得するします。
        /// </summary>
        /// <param name="loid">登録オブジェクトのOID</param>
        /// <param name="readBinary">書き込み処理処理</param>
        /// <param name="bufsize">書き込みバッファサイズ</param>
        internal void GetData(int loid, Action<byte[]> readBinary, int bufsize)
        {
            // Hands the OID, callback and buffer size to the overload that takes a context, inside
            // a transaction as large object reads require. No Commit is called here; the
            // transaction ends when the using block disposes it.
            DBAccess(
                (p) =>
                {
                    #region データ取得
                    using (var tran = p.Ctx.Database.BeginTransaction())
                    {
                        GetData(p.Ctx, loid, readBinary, bufsize);
                    }
                    #endregion
                }
            );
        }
        #endregion
    }
}
