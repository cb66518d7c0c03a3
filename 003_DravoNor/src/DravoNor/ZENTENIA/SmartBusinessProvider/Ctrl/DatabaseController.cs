/*
 * Answers the application's read queries about users, businesses, items, business records and
 * forms through the Entity Framework context that DBAccess hands to each lambda as p.Ctx. Each
 * public method's lambda result is returned by the DBAccess call. Stored passwords and the record
 * limit are decrypted with SecureUtil before use. Confirmed counts come from a separate table
 * reached through a PostgreSQL dblink query, loaded into an in-memory lookup keyed by record id.
 * The lookup is then joined to business records in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    internal partial class DatabaseController : DatabaseControl
    {
        private const string MetadataFormat = "res://*/{0}.Model.EF.Database.csdl|res://*/{0}.Model.EF.Database.ssdl|res://*/{0}.Model.EF.Database.msl";

        /// <summary>
        /// Default for IsBusinessAutority's businessID, meaning the check spans every business
        /// instead of one.
        /// </summary>
        private const int businessID_NoSelected = 0;

        /// <summary>
        /// Matched against m_environment keys after lowercasing them, so a stored key such as
        /// "Threshold" also matches.
        /// </summary>
        private static string RecordMaxKey => "threshold";

        public DatabaseController()
        {
            var baseName = "DravoNor.ZENTENIA.SmartBusinessProvider";
            MetaData = string.Format(MetadataFormat, baseName);
        }

        internal void Access()
        {
            // Runs an empty lambda, so the only effect is whatever DBAccess itself does around the
            // call.
            DBAccess((p) =>
            {
            });
        }

        /// <summary>
        /// ログイン認証
        /// </summary>
        internal UserEntity Login(string id, string password) 
        {
            return DBAccess((p) =>
            {
                // Loads the whole row for the first user_id match, so both the encrypted password
                // and the profile fields are available.
                m_user user = p.Ctx.m_user.Where((u) => id.Equals(u.user_id)).FirstOrDefault();
                if (user == null) return null;
                // The password is stored encrypted and decrypted here, then compared to the input
                // with case-sensitive string Equals; an unknown id or a mismatch both yield null.
                string storedPassword = SecureUtil.DecryptString(user.password);
                if (user != null && password.Equals(storedPassword))
                {
                    return new UserEntity { Id = user.user_id, Name = user.user_name, Role = user.role };
                }
                return null;
            });
        }

        /// <summary>
        /// ユーザ情報リストの取得
        /// </summary>
        /// <param name="role">参照ユーザの権限（一般ユーザの場合は一般ユーザのみ取得する）</param>
        internal List<UserEntity> GetUserList(int role)
        {
            List<m_user> list = new List<m_user>();

            // A normal user sees only normal users, while any other role value sees every user;
            // both lists are ordered by user_id.
            if (role == UserEntity.Role_Normal)
            {
                list = DBAccess((p) =>
                {
                    return p.Ctx.m_user.Where((u) => u.role == UserEntity.Role_Normal)
                        .OrderBy((u) => u.user_id).ToList();
                });
            }
            else 
            {
                list = DBAccess((p) =>
                {
                    return p.Ctx.m_user.OrderBy((u) => u.user_id).ToList();
                });
            }

            // The projection into UserEntity runs on the list already returned from DBAccess, so
            // it happens outside the database call.
            return list.Select(u => new UserEntity
            {
                Id = u.user_id,
                Name = u.user_name,
                Role = u.role,
                CreateTime = u.create_date
            }).ToList();
        }

        /// <summary>
        /// ユーザが存在するか
        /// </summary>
        internal bool ExistUserId(string id)
        {
            return DBAccess((p) =>
            {
                // Projects only user_id so the query reads no other columns; a non-null first
                // value means at least one matching row exists.
                return p.Ctx.m_user.Where((u) => id.Equals(u.user_id))
                    .Select((u) => u.user_id).FirstOrDefault() != null;
            }); 
        }

        internal SecureString GetUserPassword(string id)
        {
            return DBAccess((p) =>
            {
                string storedPassword = p.Ctx.m_user.Where((u) => u.user_id.Equals(id))
                    .Select((u) => u.password).FirstOrDefault();
                if (storedPassword != null) 
                {
                    // The decrypted text is wrapped in a SecureString for the caller; an unknown
                    // id gives null rather than an empty SecureString.
                    return SecureUtil.ConvertSecureString(SecureUtil.DecryptString(storedPassword));
                } 
                return null;
            });
        }

        /// <summary>
        /// 業務情報リストの取得
        /// </summary>
        internal List<BusinessEntity> GetBusinessList(int role, string userId)
        {
            var ret = new List<BusinessEntity>();
            if (role == UserEntity.Role_Normal)
            {
                ret = DBAccess((p) =>
                {
                    // Reads record ids from the confirmation table through dblink using the named
                    // connection constant; the outer SELECT keeps only record_id so the result
                    // maps to int.
                    var sql = "SELECT tbrf.record_id FROM dblink" +
                        "('" + SmartBusinessMainteConst.DB_CONNECTION_CONFIRM + "', " +
                        "'SELECT tbrf.business_id, tbrf.record_id FROM business_record_confirm tbrf') " +
                        "AS tbrf (business_id INTEGER, record_id INTEGER)";
                    // A lookup keyed by record id, where each key's group holds one entry per
                    // confirmation row; indexing a missing key gives an empty group, so
                    // unconfirmed records count as 0.
                    var confirmed = p.Ctx.Database.SqlQuery<int>(sql).ToList().ToLookup((recordId) => recordId);
                    // Only this user's records are read, and ToList pulls the pairs into memory so
                    // the lookup can be used. For example, with confirmation rows for records 5, 5
                    // and 7 and this user's records 5 and 6 in business 1, business 1 gets 2 + 0 =
                    // 2.
                    var stat = p.Ctx.t_business_record
                                .Where((r) => r.business_record_uid == userId)
                                .Select((r) => new { r.business_id, r.business_record_id })
                                .ToList()
                                .GroupBy((t) => t.business_id)
                                .Select(
                                    (g) => new BusinessEntity
                                    {
                                        Id = g.Key,
                                        Name = "",
                                        ConfirmedCount = g.Sum((x) => confirmed[x.business_record_id].Count())
                                    }
                                );
                    // The counts here have empty names; ToBusinessList supplies names, status and
                    // authority from the master tables.
                    return ToBusinessList(p.Ctx, role, userId, stat.ToList());
                });
            }
            else
            {
                ret = DBAccess((p) =>
                {
                    var sql = "SELECT tbrf.record_id FROM dblink" +
                        "('" + SmartBusinessMainteConst.DB_CONNECTION_CONFIRM + "', " +
                        "'SELECT tbrf.business_id, tbrf.record_id FROM business_record_confirm tbrf') " +
                        "AS tbrf (business_id INTEGER, record_id INTEGER)";
                    // The confirmation lookup is rebuilt the same way as in the normal-user
                    // branch.
                    var confirmed = p.Ctx.Database.SqlQuery<int>(sql).ToList().ToLookup((recordId) => recordId);
                    // Same as the branch above but across all users' records.
                    var stat = p.Ctx.t_business_record
                                .Select((r) => new { r.business_id, r.business_record_id })
                                .ToList()
                                .GroupBy((t) => t.business_id)
                                .Select(
                                    (g) => new BusinessEntity
                                    {
                                        Id = g.Key,
                                        Name = "",
                                        ConfirmedCount = g.Sum((x) => confirmed[x.business_record_id].Count())
                                    }
                                );
                    // For non-normal roles ToBusinessList lists every business; the authority
                    // shown is still read for userId, so it takes the default value where that
                    // user has no authority row.
                    return ToBusinessList(p.Ctx, role, userId, stat.ToList());

                });
            }

            // Returns a new list holding the same BusinessEntity objects that DBAccess produced.
            ret = ret.ToList();
            return ret;
        }

        /// <summary>
        /// 業務マスタから業務一覧を作る（一般ユーザは業務権限のある業務のみ）。
        /// 権限はユーザの業務権限、確認済み件数は counts の同じ業務の値（無ければ0）
        /// </summary>
        private List<BusinessEntity> ToBusinessList(zenteniaEntities ctx, int role, string userId, List<BusinessEntity> counts)
        {
            // Authority rows for this user only, loaded once and reused both for filtering and for
            // the Authority value of each business.
            var authorities = ctx.t_business_authority.Where((a) => a.user_id == userId).ToList();
            // Business masters are loaded in business_id order and then filtered in memory; a
            // normal-role user keeps only businesses with a matching authority row.
            return ctx.m_business.OrderBy((b) => b.business_id).ToList()
                .Where((b) => role != UserEntity.Role_Normal || authorities.Any((a) => a.business_id == b.business_id))
                .Select((b) => new BusinessEntity
                {
                    Id = b.business_id,
                    Name = b.business_name,
                    Status = b.business_status,
                    Authority = authorities.Where((a) => a.business_id == b.business_id).Select((a) => a.authority).FirstOrDefault(),
                    ConfirmedCount = counts.Where((c) => c.Id == b.business_id).Sum((c) => c.ConfirmedCount)
                }).ToList();
        }

        /// <summary>
        /// 項目一覧の取得
        /// </summary>
        internal List<ElementEntity> GetElementList(int businessId)
        {
            var ret = DBAccess((p) =>
            {
                // The inner query flags each element of the business with whether any m_conversion
                // row references it, and the outer query orders the result by element_id.
                var stat = from s in (
                               from e in p.Ctx.m_element
                               where (e.business_id == businessId)
                               select new { e, ExistOcr = (p.Ctx.m_conversion.Count(c => c.element_id == e.element_id)) > 0 }
                               )
                           orderby s.e.element_id ascending
                           select
                                new ElementEntity
                                {
                                    Id = s.e.element_id,
                                    BusinessId = businessId,
                                    Name = s.e.element_name,
                                    Type = s.e.element_type,
                                    Min = s.e.min_count,
                                    Max = s.e.max_count,
                                    Order = s.e.element_order,
                                    ProofingType = s.e.proofing_type,
                                    ElementRegion = s.e.element_region,
                                    ExistOCR = s.ExistOcr
                                    
                                };
                return stat.ToList();
            });
            // Sub-items are filled after DBAccess has returned, with one GetSubElement call per
            // element, so a business with N elements makes N further calls.
            ret.ForEach((e) => e.SubElements = GetSubElement(e.Id));
            return ret;
        }

        /// <summary>
        /// 帳票リストの取得
        /// </summary>
        internal List<RecordEntity> GetRecordList(int businessId, List<int> recordIdList = null)
        {
            return DBAccess((p) =>
            {
                // Unlike GetBusinessList, this remote query selects only record_id.
                string sql = "SELECT t0.record_id FROM dblink" +
                    "('" + SmartBusinessMainteConst.DB_CONNECTION_CONFIRM + "', " +
                    "'SELECT t0.record_id FROM business_record_confirm t0') " +
                    "AS t0 (record_id INTEGER)";
                var confirmed = p.Ctx.Database.SqlQuery<int>(sql).ToList().ToLookup((recordId) => recordId);
                IQueryable<t_business_record> stat = p.Ctx.t_business_record;
                // A null list means no id filter; an empty list matches no records, so the result
                // is empty.
                if (recordIdList != null)
                {
                    stat = stat.Where((r) => recordIdList.Contains(r.business_record_id));
                }
                // ToList materializes the filtered rows before the Select, so the in-memory
                // confirmed lookup can be used per record.
                var records = stat.Where((r) => r.business_id == businessId)
                                .OrderBy((r) => r.business_record_id)
                                .ToList()
                                .Select((r) => new RecordEntity {
                                    Id = r.business_record_id,
                                    BusinessId = r.business_id,
                                    RecordUid = r.business_record_uid,
                                    Name = r.business_record_name,
                                    Status = r.business_record_status,
                                    ConfirmDate = r.confirm_date,
                                    RecordPdf = r.business_record_pdf,
                                    UpdateDate = r.update_date,
                                    ConfirmedCount = confirmed[r.business_record_id].Count()
                                });
                return records.ToList();
            });
        }

        internal List<int> GetRecordIds(List<int> elementIds)
        {
            return DBAccess((p) => 
            {
                // Collects the records that have data for any of the given elements; Distinct
                // removes records with several matching elements, and the ids come back in
                // ascending order.
                var stat = from ed in p.Ctx.t_element_data
                           where (elementIds.Contains(ed.element_id))
                           select ed.business_record_id;
                return stat.Distinct().OrderBy(x => x).ToList();
            });
        }

        /// <summary>
        /// 帳票数の取得
        /// </summary>
        internal int GetRecordCount()
        {
            return DBAccess((p) =>
            {
                // Counts records across all businesses, not per business.
                return p.Ctx.t_business_record.Select(r => r).Count();
            });
        }

        /// <summary>
        /// 蓄積帳票最大数の取得
        /// </summary>
        internal int GetRecordMax()
        {
            return DBAccess((p) =>
            {
                // Reads the encrypted maximum stored under the threshold key in m_environment.
                String recordMax = p.Ctx.m_environment
                    .Where((e) => e.key.ToLower().Equals(RecordMaxKey))
                    .Select((e) => e.value).FirstOrDefault();

                // A missing or empty stored value, an empty decrypted value and a negative number
                // each raise InvalidCastException. A non-numeric value fails inside
                // Convert.ToInt32 with FormatException, and one outside the int range fails with
                // OverflowException. For example, decrypted "500" returns 500, while "-1" throws.
                if (String.IsNullOrEmpty(recordMax)) throw new InvalidCastException();
                string recordMaxDecrypted = SecureUtil.DecryptString(recordMax);
                if (String.IsNullOrEmpty(recordMaxDecrypted)) throw new InvalidCastException();
                int ret = Convert.ToInt32(recordMaxDecrypted);
                if (ret < 0) throw new InvalidCastException();
                return ret;
            });
        }

        /// <summary>
        /// 業務(要ログイン)アクセス可能ユーザの取得
        /// </summary>
        internal List<BusinessUserEntity> GetBusinessAutorityList(int businessId)
        {
            var authorities = DBAccess((p) =>
            {
                // The inner join drops authority rows whose user_id has no m_user row; the results
                // are ordered by user_id.
                var stat = from ta in p.Ctx.t_business_authority
                           join tu in p.Ctx.m_user on ta.user_id equals tu.user_id
                           where ta.business_id == businessId
                           orderby ta.user_id
                           select new BusinessUserEntity
                           {
                               BusinessID = ta.business_id,
                               UserId = ta.user_id,
                               UserName = tu.user_name,
                               Authority = ta.authority
                           };
                return stat.ToList();
            });
            // Copies each row into a new BusinessUserEntity after DBAccess returns; the values
            // themselves are unchanged.
            return authorities.Select((b) => new BusinessUserEntity {
                BusinessID = b.BusinessID,
                UserId = b.UserId,
                UserName = b.UserName,
                Authority = b.Authority
            }).ToList();
        }

        /// <summary>
        /// ユーザが設定・登録・予実画面設定を覗く業務管理権限を持っているか確認
        /// </summary>
        /// <param name="userID">ユーザー</param>
        /// <param name="businessID">業務ID　0→いずれかの業務。-1→該当無し</param>
        internal bool IsBusinessAutority(string userID, int businessID = businessID_NoSelected)
        {
            return DBAccess((p) =>
            {
                int managerCount;
                // With the default 0, the check asks whether the user manages any business; any
                // other value, including -1, is matched literally against business_id.
                if (businessID == businessID_NoSelected) 
                {
                    managerCount = (from a in p.Ctx.t_business_authority
                                    where a.user_id == userID && a.authority == BusinessUserEntity.Authority_BusinessManager
                                    select a.business_id).Count();
                }
                else 
                {
                    managerCount = (from a in p.Ctx.t_business_authority
                                    where a.business_id == businessID && a.user_id == userID && a.authority == BusinessUserEntity.Authority_BusinessManager
                                    select a.business_id).Count();
                }

                // True when at least one business-manager authority row matches.
                if (managerCount == 0) return false;
                return true;
            });
        }

        /// <summary>
        /// 設定対象帳票設定済み判定（帳票ごとに設定が必要な設定のみ)
        /// </summary>
        internal bool IsConfigurationForm(int businessId)
        {
            return DBAccess((p) =>
            {
                // Checks for a form of this business that has an element of the same business and
                // form whose proofing_type is 3 or 4. {0} is passed to SqlQuery as a parameter,
                // not formatted into the text, and FirstOrDefault gives false if no row came back.
                string sql = " SELECT EXISTS( SELECT * FROM m_form WHERE business_id = {0}" +
                    " AND exists(select * from m_element me where me.proofing_type in (3,4) AND m_form.form_id = me.form_id AND me.business_id = m_form.business_id ) ) ";
                return p.Ctx.Database.SqlQuery<bool>(sql, businessId).FirstOrDefault();
            });
        }

        /// <summary>
        /// 登録データ台帳判定
        /// </summary>
        internal bool IsRegistedForm(int businessId)
        {
            return DBAccess((p) =>
            {
                // EXISTS returns a single boolean row, true once the business has at least one
                // record.
                string sql = "SELECT EXISTS(SELECT * FROM t_business_record WHERE business_id = {0})";
                return p.Ctx.Database.SqlQuery<bool>(sql, businessId).FirstOrDefault();
            });
        }

        /// <summary>
        /// 帳票存在確認
        /// </summary>
        internal bool ExistForm(int formId)
        {
            return DBAccess((p) =>
            {
                // 帳票が存在するか確認
                return (from f in p.Ctx.m_form
                            where f.form_id == formId
                            select f.form_id).Count() > 0;
            });
        }

        /// <summary>
        /// 帳票情報リストの取得
        /// </summary>
        internal List<FormEntity> GetFormList(int businessId)
        {
            return DBAccess((p) =>
            {
                // Passes the context into the private overload, so the query runs inside this
                // DBAccess call.
                return GetFormList(p.Ctx, businessId);
            });
        }

        private List<FormEntity> GetFormList(zenteniaEntities ctx, int businessId)
        {
            // Forms of the business ordered by form_id; BusinessId is taken from the argument, not
            // from the row.
            var stat = from f in (from f in ctx.m_form
                                   where f.business_id == businessId
                                   orderby f.form_id ascending
                                   select f)
                       select new FormEntity
                       {
                           Id = f.form_id,
                           BusinessId = businessId,
                           Name = f.form_name,
                           ShortName = f.form_short_name,
                           ScanDivision = f.scan_division
                       };

            return stat.ToList();
        }
    }
}
