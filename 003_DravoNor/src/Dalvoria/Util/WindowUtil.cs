/*
 * Wraps Win32 window placement for WPF windows and searches the visual tree. Both placement
 * methods get the native handle through WindowInteropHelper, so a WINDOWPLACEMENT read by
 * GetWindowPlacement can later restore size, position and state through SetWindowPlacement.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Dalvoria.Util
{
    internal static class WindowUtil
    {
        /// <summary>
        /// ウィンドウのサイズ、位置を取得します
        /// </summary>
        /// <param name="wnd">対象となるWindow</param>
        /// <returns>ウィンドウ位置情報構造体</returns>
        public static WINDOWPLACEMENT GetWindowPlacement(Window wnd)
        {
            IntPtr handle = new WindowInteropHelper(wnd).Handle;
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // 取得前に構造体のサイズを設定する (未設定だと取得に失敗する)
            placement.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            NativeMethods.GetWindowPlacement(handle, out placement);
            return placement;
        }

        /// <summary>
        /// ウィンドウのサイズ、位置を設定します
        /// </summary>
        /// <param name="wnd">設定対象のWindow</param>
        /// <param name="placement">設定するウィンドウ位置情報</param>
        public static void SetWindowPlacement(Window wnd, WINDOWPLACEMENT placement)
        {
            IntPtr handle = new WindowInteropHelper(wnd).Handle;
            // Reset because the caller's struct may hold any length.
            placement.length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A placement saved while minimized is restored as normal, so the window never reopens
            // minimized; other show states pass through unchanged.
            placement.showCmd = (placement.showCmd == SW.SHOWMINIMIZED ? SW.SHOWNORMAL : placement.showCmd);
            NativeMethods.SetWindowPlacement(handle, ref placement);
        }


        public static T GetFirstChildOfType<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null) { return null; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);

                // Depth-first: a child's whole subtree is searched before its next sibling, so a
                // deep match in an earlier child beats a shallow one in a later child; null input
                // returns null.
                var result = (child as T) ?? GetFirstChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
