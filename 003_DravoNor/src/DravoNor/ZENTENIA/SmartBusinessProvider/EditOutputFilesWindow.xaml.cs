/*
 * Edits one business's external output conditions: a general output setting, a file setting and an
 * optional image-format file setting. When the window renders, LoadOutputSetting reads the stored
 * settings, keeps them in the Origin* properties, builds working entities from them, and
 * SetDefault fills the controls. SetInputData writes the control state back into the working
 * entities. CheckChangeItem uses them when the window closes without a true DialogResult, and OK
 * passes them to the database. OK and Delete both check authority, ask for confirmation, re-read
 * the database in ValidateInputData, and then run the database call inside a ProgressWindow.
 */
using Dalvoria.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// 外部出力ファイル編集
    /// </summary>
    public partial class EditOutputFilesWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bound properties below; each property setter raises
        /// PropertyChanged so bound controls update when code assigns a value.
        /// </summary>
        private string filesName;
        private string filesExt;
        private string filesPath;
        private int filesEncodingIndex;
        private string filesCustomFormat;

        /// <summary>
        /// Matches a bracketed token that starts with "elm:" and runs to the first ']', e.g.
        /// "[elm:x]" in "a[elm:x]b". HasInvalidPathChar removes such tokens before its character
        /// check, so characters inside them, such as ':', are never reported.
        /// </summary>
        private const string ELM_PATTERM = @"\[elm:[^\]]+\]";
        /// <summary>
        /// Same as the pattern above, for tokens that start with "sys:"; both patterns are removed
        /// in turn.
        /// </summary>
        private const string SYS_PATTERN = @"\[sys:[^\]]+\]";

        /// <summary>
        /// Must be set before the window renders. Its Id keys the database reads and writes and the
        /// authority checks.
        /// </summary>
        public Model.BusinessEntity Business { get; set; }

        /// <summary>
        /// 強制変更値保持用 : 出力条件
        /// </summary>
        public Model.OutputSettingEntity OriginOutputSetting { get; set; }

        /// <summary>
        /// 強制変更値保持用 : 外部出力条件(ファイル)
        /// </summary>
        public Model.OutputFilesSettingEntity OriginOutputFilesSetting { get; set; }

        /// <summary>
        /// 強制変更値保持用 : 外部出力条件(帳票イメージ)
        /// </summary>
        public Model.OutputFilesSettingEntity OriginOutputFilesSettingScan { get; set; }

        /// <summary>
        /// 入力設定値 : 出力条件
        /// </summary>
        public Model.OutputSettingEntity OutputSetting { get; set; }

        /// <summary>
        /// 入力設定値 : 外部出力条件(ファイル)
        /// </summary>
        public Model.OutputFilesSettingEntity OutputFilesSetting { get; set; }

        /// <summary>
        /// 入力設定値 : 外部出力条件(帳票イメージ)
        /// </summary>
        public Model.OutputFilesSettingEntity OutputFilesSettingScan { get; set; }

        /// <summary>
        /// 出力ファイル名
        /// </summary>
        public string FilesName
        {
            // Also assigned by the folder picker command; the notification below is what pushes
            // that value into the bound box.
            get { return filesName; }
            set { filesName = value; OnPropertyChanged("FilesName"); }
        }

        /// <summary>
        /// 出力ファイル拡張子
        /// </summary>
        public string FilesExt
        {
            get { return filesExt; }
            set { filesExt = value; OnPropertyChanged("FilesExt"); }
        }

        /// <summary>
        /// 出力ファイルパス
        /// </summary>
        public string FilesPath
        {
            get { return filesPath; }
            set { filesPath = value; OnPropertyChanged("FilesPath"); }
        }

        /// <summary>
        /// 出力ファイル文字コード
        /// </summary>
        public int FilesEncodingIndex
        {
            // SetInputData compares this value with OutputFilesEncoding_Shiftjis; any other value
            // is saved as the UTF-8 encoding string.
            get { return filesEncodingIndex; }
            set { filesEncodingIndex = value; OnPropertyChanged("FilesEncodingIndex"); }
        }

        /// <summary>
        /// 外部出力ファイル書式名
        /// </summary>
        public string FilesCustomFormat
        {
            // Required by OK only when the custom format radio is checked.
            get { return filesCustomFormat; }
            set { filesCustomFormat = value; OnPropertyChanged("FilesCustomFormat"); }
        }

        /// <summary>
        /// Path check characters leave out '\\' so folder separators pass, but keep ':'. For this
        /// reason HasInvalidPathChar strips the root, e.g. "C:\\", before it checks.
        /// </summary>
        private char[] pathInvalidChars = new char[] { '/', '<', '>', '*', '?', '"', '|', ':' };
        /// <summary>
        /// Name check characters add '\\', so a file name or extension cannot contain a folder
        /// separator.
        /// </summary>
        private char[] nameInvalidChars = new char[] { '/', '\\', '<', '>', '*', '?', '"', '|', ':' };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditOutputFilesWindow()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this window's own properties and commands.
            DataContext = this;

            // Runs after InitializeComponent because the handlers refer to the named controls.
            InitializeEvent();
        }

        /// <summary>
        /// コントロールイベント処理の設定
        /// </summary>
        private void InitializeEvent()
        {
            // Loading waits for ContentRendered because Business is a settable property and is
            // still null in the constructor, even when set through an object initializer.
            ContentRendered += (s, e) =>
            {
                LoadOutputSetting();
            };

            Closing += (s, e) =>
            {
                // A null or false DialogResult means the window is closing through cancel or the
                // title bar. OK and Delete set it to true, so a successful save or delete skips
                // the prompt below.
                if (DialogResult == null || !(bool)DialogResult)
                {
                    // The prompt appears only when an input differs from its baseline. Declining
                    // the confirmation sets e.Cancel and keeps the window open.
                    if (CheckChangeItem())
                    {
                        bool bResult = MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditOutputFiles_Cancel, this);
                        e.Cancel = !bResult;
                    }
                }
            };

            // Only Checked is wired for the two format radios; either one becoming checked re-runs
            // SetControl.
            RadioFormatDefault.Checked += (s, e) =>
            {
                SetControl();
            };

            RadioFormatCustom.Checked += (s, e) =>
            {
                SetControl();
            };

            // The image checkbox needs both Checked and Unchecked, because each change alters
            // which file-mode radios are enabled.
            ChkFilesFormatImage.Checked += (s, e) =>
            {
                SetControl();
            };
            ChkFilesFormatImage.Unchecked += (s, e) =>
            {
                SetControl();
            };
        }

        /// <summary>
        /// 変更項目の確認
        /// </summary>
        private bool CheckChangeItem()
        {
            // The comparison works on the working entities, so they are first refreshed from the
            // controls. As a side effect they are created when they are still null.
            SetInputData();

            // 新規登録の場合
            if (OriginOutputSetting == null)
            {
                // For a new registration, "unchanged" means every input still holds the value
                // SetDefault gives it: both checkboxes off, empty name, extension, path and format
                // name, the default format, a non-Shift-JIS encoding, no escape, the error file
                // mode, and no image output.
                if (
                    // 出力条件の入力が初期値の場合
                    OutputSetting.OutputConfirming != Model.OutputSettingEntity.OutputConfirming_Yes
                    && OutputSetting.OutputRecordDelete != Model.OutputSettingEntity.OutputRecordDelete_Yes

                    // 外部出力条件の初期値の場合
                    && string.IsNullOrEmpty(OutputFilesSetting.OutputFilesName)
                    && string.IsNullOrEmpty(OutputFilesSetting.OutputFilesExt)
                    && string.IsNullOrEmpty(OutputFilesSetting.OutputFilesPath)
                    && OutputFilesSetting.OutputFilesFormat != Model.OutputFilesSettingEntity.OutputFilesFormat_Custom
                    && OutputFilesSetting.OutputFilesEncoding != Model.OutputFilesSettingEntity.OutputFilesEncodingStr_Shiftjis
                    && OutputFilesSetting.OutputFilesEscape == Model.OutputFilesSettingEntity.OutputFilesEscape_No
                    && string.IsNullOrEmpty(OutputFilesSetting.OutputFilesCustomFormat)
                    && OutputFilesSetting.OutputFilesMode == Model.OutputFilesSettingEntity.OutputFilesMode_Error
                    && ChkFilesFormatImage.IsChecked != true
                )
                {
                    return false;
                }
                // Any single input that differs from those defaults counts as an edit.
                return true;
            }
            else
            {
                // 出力条件
                if (OriginOutputSetting.OutputConfirming != OutputSetting.OutputConfirming
                    || OriginOutputSetting.OutputRecordDelete != OutputSetting.OutputRecordDelete
                )
                {
                    // Both output-setting flags are compared with the loaded originals; either
                    // difference is enough.
                    return true;
                }
                // 外部出力条件
                if (OriginOutputFilesSetting.OutputFilesName != OutputFilesSetting.OutputFilesName
                    || OriginOutputFilesSetting.OutputFilesExt != OutputFilesSetting.OutputFilesExt
                    || OriginOutputFilesSetting.OutputFilesPath != OutputFilesSetting.OutputFilesPath
                    || OriginOutputFilesSetting.OutputFilesFormat != OutputFilesSetting.OutputFilesFormat
                    || OriginOutputFilesSetting.OutputFilesEncoding != OutputFilesSetting.OutputFilesEncoding
                    || OriginOutputFilesSetting.OutputFilesEscape != OutputFilesSetting.OutputFilesEscape
                    || OriginOutputFilesSetting.OutputFilesCustomFormat != OutputFilesSetting.OutputFilesCustomFormat
                    || OriginOutputFilesSetting.OutputFilesMode != OutputFilesSetting.OutputFilesMode
                    || ((OriginOutputFilesSettingScan == null) && (ChkFilesFormatImage.IsChecked == true))
                    || ((OriginOutputFilesSettingScan != null) && (ChkFilesFormatImage.IsChecked != true))
                )
                {
                    return true;
                }
            }
            // Reached only when an existing setting was loaded and nothing differs from it.
            return false;
        }

        /// <summary>
        /// ウィンドウ内イベントによる入力コントロール設定
        /// </summary>
        private void SetControl()
        {
            // Encoding, escape, custom format name and file mode can be edited only while the
            // custom format radio is checked.
            bool boolVal;

            //出力文字セット / エスケープ文字 / ファイル書式名 / ファイル出力形式
            boolVal = (bool)RadioFormatCustom.IsChecked;
            CmbFilesEncoding.IsEnabled = boolVal;
            RadioEscapeNo.IsEnabled = boolVal;
            RadioEscapeCsv.IsEnabled = boolVal;
            RadioEscapeXml.IsEnabled = boolVal;
            FilesCustomFormatBox.IsEnabled = boolVal;
            RadioFileModeDefault.IsEnabled = boolVal;
            RadioFileModeOverWrite.IsEnabled = boolVal;
            RadioFileModeAppend.IsEnabled = boolVal;

            // 帳票のイメージついて共通項目設定の場合は活性にしない
            boolVal = boolVal && (bool)(boolVal ? !ChkFilesFormatImage.IsChecked : false);
            //ファイル出力形式
            RadioFileModeDefault.IsEnabled = boolVal;
            // File mode is enabled only for the custom format with the image box cleared. For
            // example, custom plus image gives false and disables the three radios that were
            // enabled just above.
            RadioFileModeOverWrite.IsEnabled = boolVal;
            RadioFileModeAppend.IsEnabled = boolVal;

            // With image output on, the file mode is forced back to the default radio. The image
            // setting copies its mode from the file setting in SetInputData, so both end up with
            // the error mode.
            boolVal = (bool)ChkFilesFormatImage.IsChecked;
            if (boolVal)
            {
                RadioFileModeDefault.IsChecked = true;
                RadioFileModeOverWrite.IsChecked = false;
                RadioFileModeAppend.IsChecked = false;
            }
        }

        /// <summary>
        /// 出力外部条件情報の取得
        /// </summary>
        private void LoadOutputSetting()
        {
            // Without a business there is nothing to load, and the window is closed.
            if (Business == null)
            {
                Close();
            }
            try
            {
                // 帳票出力に紐づく出力条件取得
                var outputSetting = App.GetCurrent().CurrentData.DB.GetOutputSettings(0, Business.Id);
                // When nothing is stored, the Origin* properties stay null, which the rest of the
                // window treats as a new registration. Only the first stored setting is used.
                if (0 < outputSetting.Count)
                {
                    OriginOutputSetting = outputSetting.FirstOrDefault();
                    // Stored file settings are split by format: the first non-image one becomes
                    // the file setting and the first image one becomes the image setting, which
                    // may be null.
                    OriginOutputFilesSetting = OriginOutputSetting.OutputFileSetting.Where(s => s.OutputFilesFormat != Model.OutputFilesSettingEntity.OutputFilesFormat_Image).FirstOrDefault();
                    OriginOutputFilesSettingScan = OriginOutputSetting.OutputFileSetting.Where(s => s.OutputFilesFormat == Model.OutputFilesSettingEntity.OutputFilesFormat_Image).FirstOrDefault();
                    // New working entities are constructed from the originals. The controls write
                    // into these, leaving the Origin* objects as the baseline that CheckChangeItem
                    // compares against.
                    OutputSetting = new Model.OutputSettingEntity(OriginOutputSetting);
                    OutputFilesSetting = new Model.OutputFilesSettingEntity(OriginOutputFilesSetting);
                    OutputFilesSettingScan = new Model.OutputFilesSettingEntity(OriginOutputFilesSettingScan);
                }
                // Runs for both new and existing settings, so the controls are always filled.
                SetDefault();
            }
            catch (Exception ex)
            {
                // A read failure is logged and reported, and the window stays open.
                string message = Properties.Resources.ErrEditOutputFilesWnd_FailedGetOutputSetting;
                App.Log.E(message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, message, this);
            }
        }

        /// <summary>
        /// 初期値の設定
        /// </summary>
        private void SetDefault()
        {
            // Every control is first reset to the new-registration defaults, and then overridden
            // from the originals when they exist. These defaults are the values CheckChangeItem
            // treats as unchanged.
            FilesName = string.Empty;
            FilesExt = string.Empty;
            FilesPath = string.Empty;
            RadioFormatDefault.IsChecked = true;
            RadioFormatCustom.IsChecked = false;
            ChkFilesFormatImage.IsChecked = false;
            // UTF-8 is the default encoding index; only a stored Shift-JIS string switches it
            // below.
            FilesEncodingIndex = Model.OutputFilesSettingEntity.OutputFilesEncoding_Utf8;
            RadioEscapeNo.IsChecked = true;
            RadioEscapeCsv.IsChecked = false;
            RadioEscapeXml.IsChecked = false;
            FilesCustomFormat = string.Empty;
            RadioFileModeDefault.IsChecked = true;
            RadioFileModeOverWrite.IsChecked = false;
            RadioFileModeAppend.IsChecked = false;
            ChkConfirming.IsChecked = false;
            ChkRecordDelete.IsChecked = false;
            if (OriginOutputSetting != null)
            {
                FilesName = OriginOutputFilesSetting.OutputFilesName;
                FilesExt = OriginOutputFilesSetting.OutputFilesExt;
                FilesPath = OriginOutputFilesSetting.OutputFilesPath;
                if (OriginOutputFilesSetting.OutputFilesFormat == Model.OutputFilesSettingEntity.OutputFilesFormat_Custom)
                {
                    RadioFormatDefault.IsChecked = false;
                    RadioFormatCustom.IsChecked = true;
                }
                // The box is checked when an image setting was loaded. Changing it fires the
                // handlers that re-run SetControl.
                ChkFilesFormatImage.IsChecked = OriginOutputFilesSettingScan != null;
                if (OriginOutputFilesSetting.OutputFilesEncoding == Model.OutputFilesSettingEntity.OutputFilesEncodingStr_Shiftjis)
                {
                    FilesEncodingIndex = Model.OutputFilesSettingEntity.OutputFilesEncoding_Shiftjis;
                }
                // All escape radios are cleared and then exactly one is set; an unrecognised
                // stored value falls back to no escape.
                RadioEscapeNo.IsChecked = false;
                RadioEscapeCsv.IsChecked = false;
                RadioEscapeXml.IsChecked = false;
                if (OriginOutputFilesSetting.OutputFilesEscape == Model.OutputFilesSettingEntity.OutputFilesEscape_Csv)
                {
                    RadioEscapeCsv.IsChecked = true;
                }
                else if (OriginOutputFilesSetting.OutputFilesEscape == Model.OutputFilesSettingEntity.OutputFilesEscape_Xml)
                {
                    RadioEscapeXml.IsChecked = true;
                }
                else
                {
                    RadioEscapeNo.IsChecked = true;
                }
                FilesCustomFormat = OriginOutputFilesSetting.OutputFilesCustomFormat;
                // The file mode follows the same pattern; any stored value other than overwrite or
                // append selects the default radio.
                RadioFileModeDefault.IsChecked = false;
                RadioFileModeOverWrite.IsChecked = false;
                RadioFileModeAppend.IsChecked = false;
                if (OriginOutputFilesSetting.OutputFilesMode == Model.OutputFilesSettingEntity.OutputFilesMode_OverWrite)
                {
                    RadioFileModeOverWrite.IsChecked = true;
                }
                else if (OriginOutputFilesSetting.OutputFilesMode == Model.OutputFilesSettingEntity.OutputFilesMode_Append)
                {
                    RadioFileModeAppend.IsChecked = true;
                }
                else
                {
                    RadioFileModeDefault.IsChecked = true;
                }
                // Each checkbox is set only for the stored "Yes" value and otherwise stays cleared
                // from the reset above.
                if (OriginOutputSetting.OutputConfirming == Model.OutputSettingEntity.OutputConfirming_Yes)
                {
                    ChkConfirming.IsChecked = true;
                }
                if (OriginOutputSetting.OutputRecordDelete == Model.OutputSettingEntity.OutputRecordDelete_Yes)
                {
                    ChkRecordDelete.IsChecked = true;
                }
            }
        }

        #region ボタンクリックイベント処理

        private RelayCommand onReferFilesPath;

        /// <summary>
        /// 出力外部条件ファイルパス参照ボタンクリック処理
        /// </summary>
        public RelayCommand OnReferFilesPath
        {
            get
            {
                // The command is created on first access and reused afterwards.
                onReferFilesPath = onReferFilesPath ?? new RelayCommand((_) =>
                {
                    using (var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog())
                    {
                        // A folder picker that starts in the current path. Only an OK result
                        // replaces FilesPath, and the property notification updates the box.
                        dialog.IsFolderPicker = true;
                        dialog.Title = Title;
                        dialog.InitialDirectory = FilesPath;
                        var result = dialog.ShowDialog();
                        if (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok == result)
                        {
                            FilesPath = dialog.FileName;
                        }
                    }
                });
                return onReferFilesPath;
            }
        }

        private RelayCommand onReferFilesCustomFormat;

        /// <summary>
        /// 外部出力ファイル書式名参照ボタンクリック処理
        /// </summary>
        public RelayCommand OnReferFilesCustomFormat
        {
            get
            {
                // A file picker for the custom format name. Its CanExecute ties the button to the
                // custom format radio.
                onReferFilesCustomFormat = onReferFilesCustomFormat ?? new RelayCommand((_) =>
                    {
                        using (var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog())
                        {
                            dialog.Title = Title;
                            dialog.InitialDirectory = FilesPath;
                            var result = dialog.ShowDialog();
                            if (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok == result)
                            {
                                FilesCustomFormat = dialog.FileName;
                            }
                        }
                    }, (_) => (bool)RadioFormatCustom.IsChecked
                );
                return onReferFilesCustomFormat;
            }
        }

        private RelayCommand onDelete;

        /// <summary>
        /// 削除ボタンクリック処理
        /// </summary>
        public RelayCommand OnDelete
        {
            get
            {
                // Delete runs only when a stored setting was loaded (see its CanExecute). The
                // order is authority check, confirmation, database consistency check, and then
                // deletion inside the progress window.
                onDelete = onDelete ?? new RelayCommand((_) =>
                {
                    bool isError = false;
                    string msg = Properties.Resources.ErrEditOutputFilesWnd_FailedDeleteOutputSetting;
                    try
                    {
                        //許可確認
                        if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                        {
                            return;
                        }

                        // 確認メッセージ
                        if (!MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditOutputFiles_DeleteOutputSetting, this))
                        {
                            return;
                        }

                        // 入力値チェック
                        if (!ValidateInputData())
                        {
                            return;
                        }

                        // 進捗表示
                        ProgressWindow progress = new ProgressWindow(Properties.Resources.Progress_DeleteOutputSetting, () =>
                        {
                            // Failures inside the progress action are logged and flagged in
                            // isError instead of being thrown. The flag is read after the progress
                            // window closes.
                            try
                            {
                                // 出力条件削除
                                int outputSettingId = OutputSetting.Id;
                                App.GetCurrent().CurrentData.DB.DeleteOutputSetting(outputSettingId);
                                App.Log.I(string.Format(Properties.Resources.M2059, outputSettingId), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                            }
                            catch (Exception ex)
                            {
                                isError = true;
                                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            }
                        })
                        { Owner = this };
                        progress.ShowDialog();
                        // When the progress window reports that it did not complete and holds an
                        // error, that error is rethrown. The outer catch then logs it and shows
                        // the same delete-failure message.
                        if (!progress.Completed && progress.Error != null)
                        {
                            throw progress.Error;
                        }
                        if (isError)
                        {
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                            return;
                        }
                        // ダイアログ結果 OK
                        DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                    }

                }, (_) => OriginOutputSetting != null   // 新規登録時は非活性
                );
                return onDelete;
            }
        }


        private RelayCommand onOK;

        /// <summary>
        /// OKボタンクリック処理
        /// </summary>
        public RelayCommand OnOK
        {
            get
            {
                // OK can execute only with a name and a path, plus a format name when the custom
                // format is chosen. Its flow is authority check, character checks, confirmation,
                // consistency check, and then saving inside the progress window.
                onOK = onOK ?? new RelayCommand((_) =>
                {
                    bool isError = false;
                    string msg = Properties.Resources.ErrEditOutputFilesWnd_FailedUpdateOutputSetting;
                    try
                    {
                        //許可確認
                        if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                        {
                            return;
                        }
                        // The name is checked as a file name, the extension as a name without
                        // token stripping, and the path as a folder path. The || stops at the
                        // first bad box, so at most one error is shown and that box gets focus.
                        if (this.HasInvalidPathChar(FilesNameBox, false, false) || this.HasInvalidPathChar(FilesExtBox, false, true) || this.HasInvalidPathChar(FilesPathBox, true, false))
                        {
                            return;
                        }
                        // 確認メッセージ
                        SetInputData();
                        // SetInputData has just run, so the entities passed to AddOutputSetting
                        // already hold the control values.
                        if (!MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditOutputFiles_UpdateOutputSetting, this))
                        {
                            return;
                        }

                        // 入力値チェック
                        if (!ValidateInputData())
                        {
                            return;
                        }

                        // 進捗表示
                        bool isCheckFormatImage;
                        // The checkbox is read into a local before the progress action runs. It
                        // decides whether the image setting is passed or null.
                        isCheckFormatImage = (bool)ChkFilesFormatImage.IsChecked;
                        ProgressWindow progress = new ProgressWindow(Properties.Resources.Progress_UpdateOutputSetting, () =>
                        {
                            try
                            {
                                // 出力条件追加
                                int outputSettingId = App.GetCurrent().CurrentData.DB.AddOutputSetting(
                                    OutputSetting,          // 出力条件
                                    OutputFilesSetting,     // 外部出力条件
                                    isCheckFormatImage ? OutputFilesSettingScan : null      // 外部出力条件(帳票のイメージ)
                                );
                                // The Id returned by AddOutputSetting is written to the log.
                                App.Log.I(string.Format(Properties.Resources.M2060, outputSettingId), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                            }
                            catch (Exception ex)
                            {
                                isError = true;
                                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            }
                        })
                        { Owner = this };
                        progress.ShowDialog();
                        // Same error handling as Delete: a rethrown progress error reaches the
                        // outer catch, and an isError flag shows the update-failure message
                        // without closing the window.
                        if (!progress.Completed && progress.Error != null)
                        {
                            throw progress.Error;
                        }
                        if (isError)
                        {
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                            return;
                        }
                        // ダイアログ結果 OK
                        DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                    }
                }, (_) => !(
                    // 必須項目
                    (string.IsNullOrEmpty(FilesName))
                    || (string.IsNullOrEmpty(FilesPath))
                    || ((bool)RadioFormatCustom.IsChecked && string.IsNullOrEmpty(FilesCustomFormat))
                )
                );
                return onOK;
            }
        }
        #endregion

        /// <summary>
        /// 入力値のセット
        /// </summary>
        private void SetInputData()
        {
            // 出力条件
            if (OutputSetting == null)   // 新規登録
            {
                // Created here for a new registration, when LoadOutputSetting found nothing to
                // build from.
                OutputSetting = new Model.OutputSettingEntity();
            }
            // BusinessId is set on every call, so new entities also point at the current business.
            OutputSetting.BusinessId = Business.Id;
            OutputSetting.OutputConfirming =  (bool)ChkConfirming.IsChecked ? Model.OutputSettingEntity.OutputConfirming_Yes : Model.OutputSettingEntity.OutputConfirming_No;
            OutputSetting.OutputRecordDelete = (bool)ChkRecordDelete.IsChecked ? Model.OutputSettingEntity.OutputRecordDelete_Yes : Model.OutputSettingEntity.OutputRecordDelete_No;
            // 外部出力条件
            if (OutputFilesSetting == null)   // 新規登録
            {
                OutputFilesSetting = new Model.OutputFilesSettingEntity();
            }
            OutputFilesSetting.BusinessId = Business.Id;
            OutputFilesSetting.OutputFilesName = FilesName;
            OutputFilesSetting.OutputFilesExt = FilesExt;
            OutputFilesSetting.OutputFilesPath = FilesPath;
            OutputFilesSetting.OutputFilesFormat = (bool)RadioFormatCustom.IsChecked ? Model.OutputFilesSettingEntity.OutputFilesFormat_Custom : Model.OutputFilesSettingEntity.OutputFilesFormat_Default;
            // Only the Shift-JIS index maps to the Shift-JIS string; every other index maps to
            // UTF-8.
            OutputFilesSetting.OutputFilesEncoding = FilesEncodingIndex == Model.OutputFilesSettingEntity.OutputFilesEncoding_Shiftjis ? Model.OutputFilesSettingEntity.OutputFilesEncodingStr_Shiftjis : Model.OutputFilesSettingEntity.OutputFilesEncodingStr_Utf8;
            // XML takes precedence over CSV, and no escape is the fallback. The file mode below
            // follows the same pattern, with append before overwrite and the error mode as
            // fallback.
            OutputFilesSetting.OutputFilesEscape = (bool)RadioEscapeXml.IsChecked ? Model.OutputFilesSettingEntity.OutputFilesEscape_Xml : (bool)RadioEscapeCsv.IsChecked ? Model.OutputFilesSettingEntity.OutputFilesEscape_Csv : Model.OutputFilesSettingEntity.OutputFilesEscape_No;
            OutputFilesSetting.OutputFilesCustomFormat = FilesCustomFormat;
            OutputFilesSetting.OutputFilesMode = (bool)RadioFileModeAppend.IsChecked ? Model.OutputFilesSettingEntity.OutputFilesMode_Append : (bool)RadioFileModeOverWrite.IsChecked ? Model.OutputFilesSettingEntity.OutputFilesMode_OverWrite : Model.OutputFilesSettingEntity.OutputFilesMode_Error;
            // The file setting is stored as order 1 and the image setting as order 2.
            OutputFilesSetting.OutputOrder = 1;

            // 外部出力条件(帳票イメージ)のセット
            var boolVal = (bool)ChkFilesFormatImage.IsChecked;
            // With the image box cleared, the image entity is left untouched, and OK passes null
            // for it instead.
            if (boolVal)
            {
                if (OutputFilesSettingScan == null)     // 新規作成
                {
                    OutputFilesSettingScan = new Model.OutputFilesSettingEntity();
                }
                // 共通項目を外部出力条件からコピーする
                OutputFilesSettingScan.BusinessId = OutputFilesSetting.BusinessId;
                OutputFilesSettingScan.OutputFilesName = OutputFilesSetting.OutputFilesName;
                OutputFilesSettingScan.OutputFilesExt = OutputFilesSetting.OutputFilesExt;
                OutputFilesSettingScan.OutputFilesPath = OutputFilesSetting.OutputFilesPath;
                OutputFilesSettingScan.OutputFilesFormat = Model.OutputFilesSettingEntity.OutputFilesFormat_Image;      // 種類=イメージ
                OutputFilesSettingScan.OutputFilesEncoding = OutputFilesSetting.OutputFilesEncoding;
                OutputFilesSettingScan.OutputFilesEscape = OutputFilesSetting.OutputFilesEscape;
                OutputFilesSettingScan.OutputFilesCustomFormat = OutputFilesSetting.OutputFilesCustomFormat;
                OutputFilesSettingScan.OutputFilesMode = OutputFilesSetting.OutputFilesMode;
                OutputFilesSettingScan.OutputOrder = 2;
            }
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        private bool ValidateInputData()
        {
            // 整合性 出力条件の取得
            var tmpOutputSetting = App.GetCurrent().CurrentData.DB.GetOutputSettings(0, Business.Id);
            // The stored settings are read again to catch changes made since loading. A new
            // registration fails if any setting now exists. An edit fails if the loaded Id is no
            // longer present, e.g. Id 5 loaded but only Id 7 stored.
            if (OriginOutputSetting == null)
            {
                // With a null list, tmpOutputSetting?.Count is null, and 0 < null evaluates to
                // false, so the check passes.
                if (0 < tmpOutputSetting?.Count)
                {
                    MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrEditOutputFilesWnd_DifferenceOutputSetting, this);
                    return false;
                }
            }
            else
            {
                if (tmpOutputSetting.Where(s => s.Id == OriginOutputSetting.Id).Count() == 0)
                {
                    MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrEditOutputFilesWnd_DifferenceOutputSetting, this);
                    return false;
                }
            }
            return true;
        }

        #region INotifyPropertyChanged の実装

        /// <summary>
        /// プロパティ値通知イベント
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ値通知の発行
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            // The handler is read and raised only when a listener, such as the WPF binding engine,
            // is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion

        /// <summary>
        /// Returns true and reports an error, focusing the box, when the text contains a disallowed
        /// character. Null boxes and empty text return false. Unless isExt, elm and sys tokens are
        /// removed first. For example, "C:\\out\\[sys:d]" becomes "C:\\out\\", its root "C:\\" is
        /// stripped, and "out\\" passes the path check.
        /// </summary>
        private bool HasInvalidPathChar(TextBox tb, bool isPath = false, bool isExt = false)
        {
            bool hasInvalid = false;
            if (tb == null || string.IsNullOrEmpty(tb.Text))
            {
                return hasInvalid;
            }

            var path = tb.Text;
            if (!isExt)
            {
                path = Regex.Replace(path, ELM_PATTERM, string.Empty);
                path = Regex.Replace(path, SYS_PATTERN, string.Empty);
            }
            // Text made only of tokens leaves an empty string and is accepted.
            if (!string.IsNullOrEmpty(path))
            {
                if (isPath)
                {
                    try
                    {
                        // Any exception from Path.GetPathRoot is treated as an invalid character
                        // in the catch below.
                        var pathRoot = Path.GetPathRoot(path);
                        if (!string.IsNullOrEmpty(pathRoot))
                        {
                           // Stripping the root keeps the drive colon from matching ':' in the
                           // path character list.
                           path = path.Remove(0, pathRoot.Length);
                        }
                        if (path.IndexOfAny(pathInvalidChars) >= 0)
                        {
                            hasInvalid = true;
                        }
                    }
                    catch
                    {
                        hasInvalid = true;
                    }
                }
                else
                {
                    // Names and extensions use the stricter list, which also rejects '\\'.
                    if (path.IndexOfAny(nameInvalidChars) >= 0)
                    {
                        hasInvalid = true;
                    }
                }
            }

            // The message is shown from here, so callers only need to stop when the method returns
            // true.
            if (hasInvalid)
            {
                string msg = Properties.Resources.ErrEditOutputFiles_InvalidateFileCharset;
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, msg, this);
                tb.Focus();
            }
            return hasInvalid;
        }
    }
}
