namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 業務権限の選択肢 (業務ユーザー編集の権限コンボボックス)
    /// </summary>
    public class AuthorityEntity
    {
        /// <summary>
        /// 権限 (BusinessUserEntity.Authority の値)
        /// </summary>
        public int AuthorityId { get; set; }

        /// <summary>
        /// 表示名
        /// </summary>
        public string AuthorityName { get; set; }
    }
}
