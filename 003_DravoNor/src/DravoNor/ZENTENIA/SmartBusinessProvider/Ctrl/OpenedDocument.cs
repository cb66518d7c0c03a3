using System.Windows;
using System.Windows.Media.Imaging;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// 開いている文書 (ページ画像を取り出せる文書の基底)
    /// </summary>
    public abstract class OpenedDocument
    {
        /// <summary>読み込んだファイルのパス (ストリームから読んだ場合は空)</summary>
        public string OriginalPath { get; set; }

        /// <summary>ページ画像を作成する解像度</summary>
        public int ImageDpi { get; set; } = 96;

        /// <summary>文書を閉じる</summary>
        public abstract void Clear();

        /// <summary>ファイルから文書を開く</summary>
        public abstract void ReadFile(string path);

        /// <summary>ページ数</summary>
        public abstract int GetPageCount();

        /// <summary>ページの大きさ</summary>
        public abstract Size GetPageSize(int page);

        /// <summary>ページの画像</summary>
        public abstract BitmapImage GetPageImage(int page);
    }
}
