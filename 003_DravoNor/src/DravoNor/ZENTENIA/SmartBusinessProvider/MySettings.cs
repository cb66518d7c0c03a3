/*
 * Per-window user settings that store a WINDOWPLACEMENT. The settings key is the window type's
 * full name, so every window of one type shares one saved placement. Assigning Placement only
 * changes the value in memory; Save on ApplicationSettingsBase writes it out.
 */
using Dalvoria.Util;
using System.Configuration;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// ウィンドウ位置の設定 (ユーザー設定にウィンドウの型ごとに保存する)
    /// </summary>
    internal sealed class MySettings : ApplicationSettingsBase, ISettings
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="window">位置を保存するウィンドウ</param>
        public MySettings(Window window) : base(window.GetType().FullName)
        {
        }

        /// <summary>
        /// ウィンドウ位置 (未保存の場合は null)
        /// </summary>
        [UserScopedSetting]
        public WINDOWPLACEMENT? Placement
        {
            // The nullable cast lets a placement that was never saved come back as null.
            get { return (WINDOWPLACEMENT?)this["Placement"]; }
            set { this["Placement"] = value; }
        }
    }
}
