namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// 画面の製品一覧の 1 行分の情報を格納するクラス
    /// </summary>
    public class ViewManager
    {
        /// <summary>製品名</summary>
        public string ProductName { get; set; } = "";

        /// <summary>製品のディレクトリ名（レジストリの製品名、更新ファイルのフォルダ名）</summary>
        public string RegKey { get; set; } = "";

        /// <summary>インストール済みのバージョン</summary>
        public string OldVersion { get; set; } = "";

        /// <summary>更新後のバージョン</summary>
        public string NewVersion { get; set; } = "";

        /// <summary>インストール済みフラグ</summary>
        public bool InstallFlag { get; set; }

        /// <summary>更新対象フラグ</summary>
        public bool UpdateFlag { get; set; }

        /// <summary>PostgreSQLのアップグレードフラグ</summary>
        public bool UpgradeFlag { get; set; }
    }
}
