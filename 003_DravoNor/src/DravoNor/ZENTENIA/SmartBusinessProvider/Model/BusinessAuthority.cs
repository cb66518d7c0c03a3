namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 権限確認 (App.CheckBusinessAuthority) に渡す業務 ID の特別な値
    /// </summary>
    public enum BusinessAuthority
    {
        /// <summary>
        /// DB 管理: いずれかの業務の権限を持っていればよい
        /// </summary>
        ManageDB = 0,
    }
}
