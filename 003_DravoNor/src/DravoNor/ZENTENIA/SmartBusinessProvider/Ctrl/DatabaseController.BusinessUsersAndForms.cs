/*
 * Synchronizes business user authorities and registers, updates and deletes forms, together with
 * their original image and pages, through an Entity Framework context on a PostgreSQL connection.
 * Each internal entry point runs its work through DBAccess inside a transaction that is committed
 * only after every step returns. Adding and updating a form share UpdateFormImpl. It saves the
 * m_form row, passes file chunks to InsertData, and inserts the original and page rows with raw
 * Npgsql commands. It then creates a QR code element, sub element, link and sub link for every
 * page. Most entities are detached right after SaveChanges so the context stops tracking them.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Windows;
using System.IO;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// データベースコントローラクラス
    /// </summary>
    internal partial class DatabaseController : DatabaseControl
    {
        //***********************************************
        // メソッド (登録、更新)
        //***********************************************
		#region メソッド (登録、更新)
        /// <summary>
        /// ビジネス利用者を更新します
        /// </summary>
        /// <param name="businessId">ビジネスID</param>
        /// <param name="BusinessUsers">ビジネス利用者リスト</param>
        internal void UpdateBusinessUser(int businessId, List<BusinessUserEntity> BusinessUsers)
        {
            // Compares the stored authorities with the requested list by UserId. Unknown ids are
            // inserted, ids whose Authority differs are updated, and stored ids missing from the
            // list are deleted; unchanged ids are left alone. Example: stored {A:1, B:2} and
            // requested {B:3, C:1} give C added, B updated to 3 and A deleted.
            DBAccess((p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    // 既存のビジネス利用者一覧を取得
                    List<BusinessUserEntity> exist = GetBusinessAutorityList(businessId);
                    // news is the caller's list itself, not a copy; it is only read here.
                    List<BusinessUserEntity> news = BusinessUsers;

                    // 追加用リストを取得する.
                    List<t_business_authority> add_items = new List<t_business_authority>();
                    foreach (BusinessUserEntity user in news)
                    {
                        // If the requested list repeats a new UserId, add_items receives one
                        // record per occurrence, because exist is not updated inside the loop.
                        BusinessUserEntity exst = exist.Find(x => x.UserId.Equals(user.UserId));
                        // 追加の場合
                        if (exst == null)
                        {
                            t_business_authority record = new t_business_authority();
                            record.business_id = businessId;
                            record.user_id = user.UserId;
                            record.authority = user.Authority;
                            // The authorization date is the local time of the machine running this
                            // code, set on every insert and on every authority change.
                            record.authorization_date = DateTime.Now;

                            add_items.Add(record);
                        }
                        // 更新の場合
                        else if (user.Authority != exst.Authority)
                        {
                            // exist holds BusinessUserEntity objects rather than
                            // t_business_authority rows, so the row to change is loaded from the
                            // context by business id and user id.
                            t_business_authority record =
                                 (from b in p.Ctx.t_business_authority
                                  where b.business_id == businessId
                                  where b.user_id == user.UserId
                                  select b).FirstOrDefault();
                            record.authority = user.Authority;
                            record.authorization_date = DateTime.Now;

                            // Each changed row is saved immediately and then detached, so later
                            // queries in this transaction load fresh rows instead of reusing
                            // tracked ones.
                            p.Ctx.SaveChanges();
                            ((IObjectContextAdapter)(p.Ctx)).ObjectContext.Detach(record);
                        }
                    }

                    // 追加
                    if (add_items.Count > 0)
                    {
                        // All new rows are inserted with a single SaveChanges after the loop, then
                        // detached like the updated rows.
                        p.Ctx.t_business_authority.AddRange(add_items);
                        p.Ctx.SaveChanges();
                        foreach (t_business_authority item in add_items)
                        {
                            ((IObjectContextAdapter)(p.Ctx)).ObjectContext.Detach(item);
                        }
                    }

                    // 削除用リストを取得する.
                    foreach (BusinessUserEntity user in exist)
                    {
                        // A stored user that has no match in the requested list is removed. The
                        // query uses the BusinessID carried by the stored entity and removes every
                        // row matching both keys.
                        if (news.Find(x => x.UserId.Equals(user.UserId)) == null)
                        {
                            // nullの場合は、削除された
                            List<t_business_authority> del_item = (from b in p.Ctx.t_business_authority
                                                                   where b.business_id == user.BusinessID
                                                                   where b.user_id == user.UserId
                                                                   select b).ToList();
                            if ((del_item != null) && (del_item.Count > 0))
                            {
                                p.Ctx.t_business_authority.RemoveRange(del_item);
                                // SaveChanges runs only when at least one row matched, so a user
                                // already gone from the table causes no write.
                                p.Ctx.SaveChanges();
                            }
                        }
                    }

                    // All three passes share this transaction. If anything throws before Commit,
                    // disposing the transaction discards the inserts, updates and deletes
                    // together.
                    tran.Commit();
                }
            });
        }
        /// <summary>
        /// ビジネス利用者を追加します
        /// </summary>
        /// <param name="ctx">DBアクセスコンテキスト</param>
        /// <param name="businessId">ビジネスID</param>
        /// <param name="BusinessUser">ビジネス利用者エンティティ</param>
        private void AddBusinessUser(zenteniaEntities ctx, int businessId, List<BusinessUserEntity> BusinessUser)
        {
            // 追加する場合のみ.
            if (BusinessUser != null)
            {
                // Uses the caller's context and opens no transaction of its own. A null list does
                // nothing, while an empty list still reaches AddRange and SaveChanges with no
                // rows.
                List<t_business_authority> records = new List<t_business_authority>();
                foreach (BusinessUserEntity user in BusinessUser)
                {
                    t_business_authority record = new t_business_authority();
                    record.business_id = businessId;
                    record.user_id = user.UserId;
                    record.authority = user.Authority;
                    record.authorization_date = DateTime.Now;

                    records.Add(record);
                    record = null;
                }
                ctx.t_business_authority.AddRange(records);
                ctx.SaveChanges();
                // Saved records are detached so the caller's context does not keep tracking them.
                foreach (t_business_authority item in records)
                {
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(item);
                }
            }
        }
		#endregion

		//***********************************************
		// メソッド (帳票)
		//***********************************************
		#region メソッド (帳票)
        /// <summary>
        /// 帳票を追加する
        /// </summary>
        /// <param name="form">帳票設定側</param>
        /// <param name="original">原本設定側</param>
        /// <param name="filePath">PDFファイルパス</param>
        internal void AddForm(FormEntity form, OriginalFormEntity original, string filePath)
        {
            // The new m_form row is added to the context empty, and UpdateFormImpl fills and saves
            // it. Without an original, only the form row is written: no original, pages or QR code
            // elements.
            DBAccess((p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    // 帳票を登録(追加)する
                    m_form formDB = new m_form();
                    p.Ctx.m_form.Add(formDB);

                    // 「原本」と「原本ページ」は登録対象
                    m_original_form originalDB = null;
                    List<m_form_page> pageDBs = null;
                    if(original != null)
                    {
                        originalDB = new m_original_form();
                        pageDBs = new List<m_form_page>();
                        // One empty page entity is prepared per page. A PageCount of 0 still
                        // inserts the original row, but no pages or QR code elements follow.
                        for (int p_cnt = 0; p_cnt < original.PageCount; p_cnt++)
                        {
                            pageDBs.Add(new m_form_page());
                        }
                    }

                    // The commit follows UpdateFormImpl, so a failure while reading the file or
                    // inserting pages also undoes the new m_form row.
                    UpdateFormImpl(p.Ctx, form, original, filePath, formDB, originalDB, pageDBs);
                    tran.Commit();
                }
            });
        }

        /// <summary>
        /// 帳票を更新する
        /// </summary>
        /// <param name="form">帳票設定側</param>
        /// <param name="original">原本設定側</param>
        /// <param name="filePath">PDFファイルパス</param>
        internal void UpdateForm(FormEntity form, OriginalFormEntity original, string filePath)
        {
            DBAccess((p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    // Loads the tracked row for form.Id, so UpdateFormImpl updates it in place
                    // instead of inserting.
                    m_form formDB =
                        (from f in p.Ctx.m_form
                         where f.form_id == form.Id
                         select f).FirstOrDefault();
                    // The old short name is captured before UpdateFormImpl overwrites
                    // form_short_name, so the check below can see a rename.
                    string bfShortName = formDB.form_short_name;

                    // 帳票を更新(INSERT/UPDATE) する
                    // 「原本」と「原本ページ」も上書き保存する
                    m_original_form originalDB = null;
                    List<m_form_page> pageDBs = null;
                    // With an original, the old original and its pages are removed first and
                    // rebuilt from scratch. Without one, only the m_form columns change and the
                    // stored original stays.
                    if (original != null)
                    {
                        // 原本と原本ページを削除する。
                        DeleteForm(p.Ctx, form.Id);

                        originalDB = new m_original_form();
                        pageDBs = new List<m_form_page>();
                        for (int p_cnt = 0; p_cnt < original.PageCount; p_cnt++)
                        {
                            pageDBs.Add(new m_form_page());
                        }
                    }

                    UpdateFormImpl(p.Ctx, form, original, filePath, formDB, originalDB, pageDBs);
                    // Display items are rewritten only when the short name actually changed, for
                    // example "INV" becoming "INV2".
                    if (!form.ShortName.Equals(bfShortName))
                    {
                        UpdateFormDisplayItems(p.Ctx, form);
                    }
                    tran.Commit();
                }
            });
        }

        /// <summary>
        /// 原本画像を登録します
        /// </summary>
        /// <param name="ctx">DBアクセスコンテキスト</param>
        /// <param name="form">原本エンティティ</param>
        /// <param name="original_image">原本画像OID</param>
        /// <returns>原本ID</returns>
        private int InsertOriginalImage(zenteniaEntities ctx, m_original_form form, int original_image)
        {
            // PostgreSqlDBの場合
            int result = 0;
            // Inserts through a raw command on the context's connection, with colon-prefixed named
            // parameters, and reads the generated form_original_id back with RETURNING. The row is
            // never tracked by the context. If no row is read, the method returns 0.
            DbConnection cn = ctx.Database.Connection;
            using (DbCommand cm = cn.CreateCommand())
            {
                cm.CommandText = "INSERT INTO m_original_form (form_id,form_type,resolution,page_count,original_image)" +
                    "VALUES (:form_id, :form_type, :resolution, :page_count, :original_image) RETURNING form_original_id;";

                cm.Parameters.Add(new Npgsql.NpgsqlParameter("form_id", form.form_id));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("form_type", form.form_type));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("resolution", form.resolution));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("page_count", form.page_count));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("original_image", original_image));

                using (DbDataReader reader = cm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result = Convert.ToInt32(reader["form_original_id"]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// ページ画像を登録します
        /// </summary>
        /// <param name="ctx">DBアクセスコンテキスト</param>
        /// <param name="formPage">原本ページエンティティ</param>
        /// <param name="page_image">ページ画像OID</param>
        /// <returns>原本ページID</returns>
        private int InsertPageImage(zenteniaEntities ctx, m_form_page formPage, int page_image)
        {
            // PostgreSqlDBの場合
            int result = 0;
            // Works like InsertOriginalImage for one page row and returns its generated
            // form_page_id.
            DbConnection cn = ctx.Database.Connection;
            using (DbCommand cm = cn.CreateCommand())
            {
                cm.CommandText = "INSERT INTO m_form_page (form_original_id,page_number,page_image)" +
                    " VALUES (:form_original_id, :page_number, :page_image) RETURNING form_page_id;";

                cm.Parameters.Add(new Npgsql.NpgsqlParameter("form_original_id", formPage.form_original_id));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("page_number", formPage.page_number));
                cm.Parameters.Add(new Npgsql.NpgsqlParameter("page_image", page_image));

                using (DbDataReader reader = cm.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result = Convert.ToInt32(reader["form_page_id"]);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// formDB is either a newly added entity or a tracked existing row, so one SaveChanges
        /// covers both the insert and the update. The generated key is copied back into the
        /// caller's FormEntity. Callers create originalDB and pageDBs together, and only when
        /// original is non-null.
        /// </summary>
        private void UpdateFormImpl(zenteniaEntities ctx, FormEntity form, OriginalFormEntity original, string filePath,
             m_form formDB, m_original_form originalDB, List<m_form_page> pageDBs)
        {
            // 帳票を登録(追加)する
            formDB.business_id = form.BusinessId;
            formDB.form_name = form.Name;
            formDB.form_short_name = form.ShortName;
            formDB.scan_division = form.ScanDivision;
            ctx.SaveChanges();
            form.Id = formDB.form_id;

            // 「原本」と「原本ページ」は登録対象
            if (originalDB != null)
            {
                // 原本
                originalDB.form_id = form.Id;
                originalDB.form_type = original.Type;
                originalDB.resolution = original.Resolution;
                originalDB.page_count = original.PageCount;

                // 画像
                Int32 oid = 0;
                // With an empty path no file is read: oid stays 0 for the original row, and
                // original.ImageOid keeps whatever value the caller's entity already held. The
                // pages below then use that value.
                if (!string.IsNullOrEmpty(filePath))
                {
                    Int32 len;
                    Int32 offset;
                    // Chunk size of 1 MiB.
                    Int32 buf = 1024 * 1024;//1024KB

                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        len = (Int32)fs.Length;
                        offset = 0;

                        // Each call of the callback returns the next chunk of up to 1 MiB, and
                        // null once len reaches 0. Example: a 2.5 MiB file yields 1 MiB, 1 MiB,
                        // 0.5 MiB, then null. offset stays 0 because each chunk goes into a fresh
                        // array while the stream position advances.
                        oid = InsertData(ctx, () =>
                        {
                            byte[] bytearray = null;
                            if (len > 0)
                            {
                                int nBYTE = buf < len ? buf : len;
                                bytearray = new byte[nBYTE];

                                fs.Read(bytearray, offset, nBYTE);
                                len -= nBYTE;
                            }
                            return bytearray;
                        });
                        original.ImageOid = oid;
                    }
                }
                // The original row is inserted with raw SQL rather than through the context, and
                // its generated id is written back to both the entity and the caller's
                // OriginalFormEntity.
                originalDB.form_original_id = InsertOriginalImage(ctx, originalDB, oid);
                original.Id = originalDB.form_original_id;

                // 原本ページ
                foreach ((m_form_page val, int i) p in pageDBs.Select((val, i) => (val, i)))
                {
                    m_form_page formPage = p.val;
                    formPage.form_original_id = original.Id;
                    formPage.page_number = p.i + 1;
                    formPage.form_page_id = InsertPageImage(ctx, formPage, original.ImageOid);
                }

                // ページQRコード用のビジネスルール要素と要素リンクを登録する。
                foreach (m_form_page formPage in pageDBs)
                {
                    // 要素(ビジネスルール要素)の登録
                    m_element element = new m_element();
                    element.business_id = form.BusinessId;
                    element.element_name = QRCODE_NAME;
                    element.element_type = ElementEntity.Type_QRCode;
                    // The order is the highest element_order across all m_element rows plus one,
                    // or 1 when the table is empty. Example: a maximum of 7 gives 8.
                    element.element_order = (ctx.m_element.Max(e => (int?)e.element_order) ?? 0) + 1;
                    ctx.m_element.Add(element);
                    ctx.SaveChanges();

                    // サブ要素(ビジネスルール要素)の登録
                    m_sub_element sub_element = new m_sub_element();
                    sub_element.element_id = element.element_id;
                    sub_element.sub_element_name = QRCODE_NAME;
                    sub_element.sub_element_order = SubElementEntity.Start_Order;
                    ctx.m_sub_element.Add(sub_element);
                    ctx.SaveChanges();
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(sub_element);

                    // リンク(ビジネスルール要素リンク)の登録
                    m_link link = new m_link();
                    link.element_id = element.element_id;
                    link.form_page_id = formPage.form_page_id;
                    link.link_name = QRCODE_NAME;
                    link.link_type = LinkEntity.Type_None;
                    link.position_x = SubLinkEntity.Default_X;
                    link.position_y = SubLinkEntity.Default_Y;
                    link.width = SubLinkEntity.Default_Width;
                    link.height = SubLinkEntity.Default_Height;
                    ctx.m_link.Add(link);
                    ctx.SaveChanges();
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(link);

                    // サブリンク(ビジネスルールサブ要素リンク)の登録
                    m_sub_link sub_link = new m_sub_link();
                    // link and sub_element are already detached, but SaveChanges filled in their
                    // keys beforehand, so reading link_id and sub_element_id still works.
                    sub_link.link_id = link.link_id;        // 要素リンクID
                    sub_link.sub_element_id = sub_element.sub_element_id; // サブ要素ID
                    sub_link.sub_link_order = SubLinkEntity.Start_Order;    // サブ要素リンク並び順
                    sub_link.sub_link_name = QRCODE_NAME;
                    sub_link.position_x = SubLinkEntity.Default_X;
                    sub_link.position_y = SubLinkEntity.Default_Y;
                    sub_link.width = SubLinkEntity.Default_Width;
                    sub_link.height = SubLinkEntity.Default_Height;
                    ctx.m_sub_link.Add(sub_link);
                    ctx.SaveChanges();
                    ((IObjectContextAdapter)ctx).ObjectContext.Detach(sub_link);
                }
            }
        }

        /// <summary>
        /// 帳票を削除する
        /// </summary>
        /// <param name="form">帳票設定側</param>
        internal void DeleteForm(FormEntity form)
        {
            // The overload taking the context runs first, so the original and page rows are
            // removed before the m_form row. If no form matches form.Id, nothing is removed and
            // the transaction still commits.
            DBAccess((p) =>
            {
                using (var tran = p.Ctx.Database.BeginTransaction())
                {
                    // 原本と原本ページを削除する。
                    DeleteForm(p.Ctx, form.Id);

                    // 帳票を削除する。
                    List<m_form> formDBs = (from f in p.Ctx.m_form
                            where form.Id == f.form_id
                            select f).ToList();

                    if ((formDBs != null) && formDBs.Count > 0)
                    {
                        p.Ctx.m_form.RemoveRange(formDBs);
                        p.Ctx.SaveChanges();
                    }

                    tran.Commit();
                }
            });
        }
		#endregion
    }
}
