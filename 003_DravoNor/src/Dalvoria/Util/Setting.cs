/*
 * Defines a settings contract that holds an optional window placement, declares user32 imports for
 * getting and setting a window's placement and reading its rectangle, and supplies
 * sequential-layout structs that mirror the Win32 layouts so they can be marshalled to those
 * calls. The structs are marked Serializable, so a placement read from a window can be kept in
 * settings and later passed back to SetWindowPlacement.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace Dalvoria.Util
{
    // 設定
    public interface ISettings
    {
        /// <summary>
        /// Null means no placement has been stored yet.
        /// </summary>
        WINDOWPLACEMENT? Placement { get; set; }
        void Reload();
        void Save();
    }

    internal static class NativeMethods
    {
        #region WindowPlacement

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPlacement(System.IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowPlacement(System.IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(System.IntPtr hWnd, out RECT lpRect);

        #endregion
    }

    /// <summary>
    /// Sequential layout marshals fields in declaration order, so the field order here must stay as
    /// it is to match the native layout.
    /// </summary>
    [System.SerializableAttribute()]
    [StructLayoutAttribute(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;  // シリアライズに失敗するためフィールドにしている…
        public int flags;
        public SW showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    /// <summary>
    /// The values match the Win32 ShowWindow command constants carried in showCmd.
    /// </summary>
    public enum SW
    {
        HIDE = 0,
        SHOWNORMAL = 1,
        SHOWMINIMIZED = 2,
        SHOWMAXIMIZED = 3,
        SHOWNOACTIVATE = 4,
        SHOW = 5,
        MINIMIZE = 6,
        SHOWMINNOACTIVE = 7,
        SHOWNA = 8,
        RESTORE = 9,
        SHOWDEFAULT = 10
    }

    /// <summary>
    /// Win32 の POINT 構造体
    /// </summary>
    [System.SerializableAttribute()]
    [StructLayoutAttribute(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Win32 の RECT 構造体
    /// </summary>
    [System.SerializableAttribute()]
    [StructLayoutAttribute(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
