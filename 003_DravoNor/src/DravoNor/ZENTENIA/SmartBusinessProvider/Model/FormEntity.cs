/*
 * Model of an m_form form together with its items. The copy constructor gives an editor its own
 * list to work on.
 */
using System.Collections.Generic;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 帳票 (m_form)
    /// </summary>
    public class FormEntity
    {
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public int ScanDivision { get; set; }
        public List<ElementEntity> Elements { get; set; } = new List<ElementEntity>();

        public FormEntity()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public FormEntity(FormEntity src)
        {
            // A null src throws NullReferenceException here; no null check is made.
            Id = src.Id;
            BusinessId = src.BusinessId;
            Name = src.Name;
            ShortName = src.ShortName;
            ScanDivision = src.ScanDivision;
            // This is a shallow copy: a new list holding the same ElementEntity objects. Adding or
            // removing items in the copy leaves src unchanged, but editing an item changes it in
            // both.
            Elements = new List<ElementEntity>(src.Elements);
        }
    }
}
