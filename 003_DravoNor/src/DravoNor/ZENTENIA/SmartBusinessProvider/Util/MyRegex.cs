using System.Text.RegularExpressions;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Util
{
    /// <summary>
    /// 入力文字のチェック
    /// </summary>
    public static class MyRegex
    {
        /// <summary>
        /// 項目名・選択肢名に使用できない記号
        /// (ファイル名に使えない記号と、出力ファイル名の [elm:項目名] を壊す角括弧)
        /// </summary>
        private static readonly Regex UnavailableCharListForElement = new Regex(@"[\\/:*?""<>|\[\]]");

        /// <summary>
        /// 名称の入力に使用できない文字 (制御文字、サロゲート (BMP 外の文字)、私用領域の外字)
        /// </summary>
        private static readonly Regex UnavailableCharsetForInput = new Regex(@"[\p{Cc}\p{Cs}\p{Co}]");

        /// <summary>
        /// ユーザー ID に使用できる文字 (半角英数字と - _ . @)
        /// </summary>
        private static readonly Regex AvailableCharsetForSystemID = new Regex(@"^[0-9A-Za-z\-_.@]*$");

        /// <summary>
        /// パスワードに使用できる文字 (空白を除く半角 ASCII 文字: 暗号化は ASCII のみ扱う)
        /// </summary>
        private static readonly Regex AvailableCharsetForSystemPW = new Regex(@"^[!-~]*$");

        /// <summary>
        /// 項目名に使用禁止の記号が含まれるか
        /// </summary>
        public static bool IsUnavailableCharListForElement(string text)
        {
            return !string.IsNullOrEmpty(text) && UnavailableCharListForElement.IsMatch(text);
        }

        /// <summary>
        /// 名称 (業務名・ユーザー名など) に使用できない文字が含まれるか
        /// </summary>
        public static bool IsUnavailableCharsetForInput(string text)
        {
            return !string.IsNullOrEmpty(text) && UnavailableCharsetForInput.IsMatch(text);
        }

        /// <summary>
        /// ユーザー ID に使用できない文字が含まれるか
        /// </summary>
        public static bool IsUnavailableCharsetForSystemID(string text)
        {
            return !string.IsNullOrEmpty(text) && !AvailableCharsetForSystemID.IsMatch(text);
        }

        /// <summary>
        /// パスワードに使用できない文字が含まれるか
        /// </summary>
        public static bool IsUnavailableCharsetForSystemPW(string text)
        {
            return !string.IsNullOrEmpty(text) && !AvailableCharsetForSystemPW.IsMatch(text);
        }
    }
}
