using System;
using System.Runtime.InteropServices;

namespace DravoNor.AWRLupdate.Utility
{
    /// <summary>
    /// Win32 API（user32）の宣言
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// ウィンドウのシステムメニューのハンドルを取得する
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, int bRevert);

        /// <summary>
        /// メニュー項目を有効・無効にする（戻り値は変更前の状態、項目が無いときは -1）
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
    }
}
