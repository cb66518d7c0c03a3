/*
 * Wraps the WPF `MessageBox` with fixed button and icon sets for error, yes/no confirmation and
 * information dialogs. Each dialog is modal to the given owner window, and its title and text are
 * passed straight through.
 */
using System.Windows;

namespace Dalvoria.Util
{
    /// <summary>
    /// メッセージボックスの表示
    /// </summary>
    public static class MyMessage
    {
        /// <summary>
        /// エラーメッセージを表示する
        /// </summary>
        public static void ShowErrorMessage(string title, string msg, Window owner)
        {
            MessageBox.Show(owner, msg, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// 確認メッセージを表示する
        /// </summary>
        /// <returns>「はい」が押されたら true</returns>
        public static bool ShowConfirmMessage(string title, string msg, Window owner)
        {
            // Only a Yes answer returns true. No returns false.
            return MessageBox.Show(owner, msg, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// 情報メッセージを表示する
        /// </summary>
        public static void ShowInfoMessage(string title, string msg, Window owner)
        {
            MessageBox.Show(owner, msg, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
