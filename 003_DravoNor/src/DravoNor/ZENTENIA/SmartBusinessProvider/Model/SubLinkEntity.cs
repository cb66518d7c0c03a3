/*
 * Holds only constants for m_sub_link rows: orders count from 1, and a new link rectangle defaults
 * to (0, 0) with width and height of 100.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 子項目リンク (m_sub_link)
    /// </summary>
    public class SubLinkEntity
    {
        /// <summary>並び順の開始値</summary>
        public const int Start_Order = 1;
        /// <summary>既定の位置・大きさ</summary>
        public const int Default_X = 0;
        public const int Default_Y = 0;
        public const int Default_Width = 100;
        public const int Default_Height = 100;
    }
}
