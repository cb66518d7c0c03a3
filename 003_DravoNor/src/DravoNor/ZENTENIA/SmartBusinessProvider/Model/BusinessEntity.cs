/*
 * Holds one business with its status and the logged-in user's authority. The copy constructor and
 * the public Copy both use a private Copy that writes all five properties into another instance.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 業務情報 (m_business)
    /// </summary>
    public class BusinessEntity
    {
        /// <summary>準備中</summary>
        public const int Status_Starting = 0;
        /// <summary>実施中</summary>
        public const int Status_Conducting = 1;
        /// <summary>終了</summary>
        public const int Status_Finished = 2;

        public int Id { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        /// <summary>確認済み件数</summary>
        public int ConfirmedCount { get; set; }
        /// <summary>ログインユーザの業務権限 (BusinessUserEntity.Authority_*)</summary>
        public int Authority { get; set; }

        public BusinessEntity()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public BusinessEntity(BusinessEntity src)
        {
            src.Copy(this);
        }

        /// <summary>
        /// 自身の値を dest へコピーする
        /// </summary>
        public void Copy(ref BusinessEntity dest)
        {
            // ref is not needed for the copy, since the values are written into the existing dest
            // object; a null dest throws NullReferenceException.
            Copy(dest);
        }

        /// <summary>
        /// Any property added to the class must also be copied here, or copies will keep its
        /// default value.
        /// </summary>
        private void Copy(BusinessEntity dest)
        {
            dest.Id = Id;
            dest.Name = Name;
            dest.Status = Status;
            dest.ConfirmedCount = ConfirmedCount;
            dest.Authority = Authority;
        }
    }
}
