/*
 * Lists, adds, deletes and prints the forms of one business. The caller sets Business before the
 * window loads; the Loaded handler then fills FormList from the database, and each add or delete
 * reloads it so the list follows the database. Adding reads the page count from the chosen XPS
 * original and registers the form, the original and the file in one AddForm call. Deleting and
 * printing first check that the selected form still exists. Printing takes its settings from
 * SelectPrinterWindow and sends the stored original document to the printer inside a
 * ProgressWindow.
 */
using Dalvoria.Util;
using DravoNor.Stubs.Printing;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// FormListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FormListWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 業務情報
        /// </summary>
        public BusinessEntity Business { get; set; }

        /// <summary>
        /// 帳票一覧
        /// </summary>
        public ObservableCollection<FormEntity> FormList { get; private set; } = new ObservableCollection<FormEntity>();

        /// <summary>
        /// 選択中の帳票
        /// </summary>
        FormEntity selectedForm;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged;
        /// the input properties below follow the same pattern.
        /// </summary>
        public FormEntity SelectedForm { get { return selectedForm; } set { selectedForm = value; OnPropertyChanged(nameof(SelectedForm)); } }

        /// <summary>
        /// 追加する帳票の帳票名
        /// </summary>
        string formName;
        public string FormName { get { return formName; } set { formName = value; OnPropertyChanged(nameof(FormName)); } }

        /// <summary>
        /// 追加する帳票の表示名 (略称)
        /// </summary>
        string formShortName;
        public string FormShortName { get { return formShortName; } set { formShortName = value; OnPropertyChanged(nameof(FormShortName)); } }

        /// <summary>
        /// 追加する帳票のスキャン方式 (片面 / 両面短辺 / 両面長辺)
        /// </summary>
        int scanDivision;
        /// <summary>
        /// Copied as is into FormEntity.ScanDivision when a form is added; no range check is done
        /// here.
        /// </summary>
        public int ScanDivision { get { return scanDivision; } set { scanDivision = value; OnPropertyChanged(nameof(ScanDivision)); } }

        /// <summary>
        /// 原本 (XPS) のファイルパス
        /// </summary>
        string filePath;
        /// <summary>
        /// Set by the browse button, checked only for emptiness in ValidateInputData, and cleared
        /// after a successful add.
        /// </summary>
        public string FilePath { get { return filePath; } set { filePath = value; OnPropertyChanged(nameof(FilePath)); } }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormListWindow()
        {
            InitializeComponent();
            DataContext = this;

            // Loading waits for Loaded so that Business, which is assigned after construction, is
            // available; a null Business fails inside LoadForm's try and is shown as an error.
            this.Loaded += (s, e) =>
            {
                // 帳票一覧を表示する
                LoadForm();
            };
        }

        /// <summary>
        /// 帳票一覧の読み込み
        /// </summary>
        private void LoadForm()
        {
            try
            {
                // Clears and refills the same collection instance so bindings keep working; if the
                // query fails partway, the list is left empty or partial.
                FormList.Clear();
                foreach (FormEntity form in App.GetCurrent().CurrentData.DB.GetFormList(Business.Id))
                {
                    FormList.Add(form);
                }
            }
            catch (Exception ex)
            {
                string msg = Properties.Resources.ErrFormListWnd_AccessDeniedForm;
                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
            }
        }

        #region ボタンハンドラ

        /// <summary>
        /// ボタン「参照」(原本の XPS ファイル)
        /// </summary>
        private RelayCommand onRefer;
        public RelayCommand OnRefer
        {
            get
            {
                // Cancelling the dialog keeps the previous FilePath.
                onRefer = onRefer ?? new RelayCommand(_ =>
                {
                    string path = FileController.OpenXpsDialog(Properties.Resources.EditFormWnd_OriginalDocumentTitle);
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    FilePath = path;
                });
                return onRefer;
            }
        }

        /// <summary>
        /// ボタン「帳票追加」
        /// </summary>
        private RelayCommand onCreateForm;
        public RelayCommand OnCreateForm
        {
            get
            {
                onCreateForm = onCreateForm ?? new RelayCommand(_ =>
                {
                    // The steps run in a fixed order: authority check, input checks, reading the
                    // XPS, confirmation, then the database insert. Each failure returns before the
                    // next step, so nothing is written until every check passes.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                    {
                        return;
                    }
                    if (!ValidateInputData())
                    {
                        return;
                    }

                    // 原本のページ数を XPS から読む
                    int pageCount;
                    XpsDoc xps = new XpsDoc();
                    try
                    {
                        // The page count is read before the confirmation, so an unreadable file is
                        // reported without first asking the user; Clear is skipped when ReadFile
                        // or GetPageCount throws.
                        xps.ReadFile(FilePath);
                        pageCount = xps.GetPageCount();
                        xps.Clear();
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrEditFormWnd_AccessDeniedXpsFile;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                        return;
                    }

                    if (!MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditForm_CreateForm, this))
                    {
                        return;
                    }

                    // The names are non-null here because ValidateInputData has already rejected
                    // null or blank ones; trimming stores the same values that were validated.
                    FormEntity form = new FormEntity
                    {
                        BusinessId = Business.Id,
                        Name = FormName.Trim(),
                        ShortName = FormShortName.Trim(),
                        ScanDivision = ScanDivision
                    };
                    // Resolution comes from the static XpsDoc.Dpi, not from the file.
                    OriginalFormEntity original = new OriginalFormEntity
                    {
                        Resolution = XpsDoc.Dpi,
                        PageCount = pageCount
                    };
                    try
                    {
                        // 帳票・原本・原本ページを登録し、原本のファイルを保存する
                        App.GetCurrent().CurrentData.DB.AddForm(form, original, FilePath);
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrFormListWnd_FailedUpdateDatabase;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                        return;
                    }

                    // Inputs are cleared only after a successful insert, so a failed add keeps
                    // them for another try.
                    FormName = string.Empty;
                    FormShortName = string.Empty;
                    FilePath = string.Empty;
                    LoadForm();
                });
                return onCreateForm;
            }
        }

        /// <summary>
        /// ボタン「帳票削除」
        /// </summary>
        private RelayCommand onDeleteForm;
        public RelayCommand OnDeleteForm
        {
            get
            {
                onDeleteForm = onDeleteForm ?? new RelayCommand(_ =>
                {
                    // Authority is checked before the confirmation, so a user without authority is
                    // never asked.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                    {
                        return;
                    }
                    if (!MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmFormListWnd_DeleteForm, this))
                    {
                        return;
                    }

                    try
                    {
                        DatabaseController db = App.GetCurrent().CurrentData.DB;
                        // A form removed elsewhere since the list was loaded gets a message
                        // instead of a delete call.
                        if (!db.ExistForm(SelectedForm.Id))
                        {
                            // 他で削除済み
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrFormListWnd_AlreadyDeleteForm, this);
                        }
                        else
                        {
                            db.DeleteForm(SelectedForm);
                        }
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrFormListWnd_FailedUpdateDatabase;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                    }
                    // The reload runs in every outcome, including a failure, so a form deleted
                    // elsewhere drops out of the list.
                    LoadForm();
                }, _ =>
                {
                    // The command is enabled only while a form is selected; the body relies on
                    // this when it reads SelectedForm.Id.
                    return SelectedForm != null;
                });
                return onDeleteForm;
            }
        }

        /// <summary>
        /// ボタン「原本印刷」
        /// </summary>
        private RelayCommand onPrintOriginal;
        public RelayCommand OnPrintOriginal
        {
            get
            {
                onPrintOriginal = onPrintOriginal ?? new RelayCommand(_ =>
                {
                    // Captured once, so the rest of the handler and the progress action use the
                    // form selected when the button was pressed, even if LoadForm later refills
                    // the list.
                    FormEntity form = SelectedForm;

                    // プリンタと印刷設定を選ぶ (権限と入力の確認は SelectPrinterWindow が行う)
                    SelectPrinterWindow printerWnd = new SelectPrinterWindow
                    {
                        Owner = this,
                        Business = Business,
                        Form = form
                    };
                    // ShowDialog returns a nullable bool; both false and null cancel the print.
                    if (printerWnd.ShowDialog() != true)
                    {
                        return;
                    }

                    try
                    {
                        DatabaseController db = App.GetCurrent().CurrentData.DB;
                        // Existence is checked after the printer dialog closes; if the form is
                        // missing, an error is shown, the list is reloaded and nothing is printed.
                        if (!db.ExistForm(form.Id))
                        {
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrFormListWnd_AlreadyDeleteForm, this);
                            LoadForm();
                            return;
                        }

                        // 選ばれた設定 (ワーカースレッドからウィンドウに触れないよう先に取り出す)
                        string printerName = printerWnd.SelectedPrinter.Name;
                        int sidePrintMode = printerWnd.SidePrintMode;
                        int nupMode = printerWnd.NupMode;
                        int colorMode = printerWnd.ColorMode;
                        // A PrintCount value that Convert cannot turn into an int throws here and
                        // ends in the catch as a print failure.
                        int copies = Convert.ToInt32(printerWnd.PrintCount);
                        bool manualFeedTray = printerWnd.ManualFeedTray;
                        ProgressWindow progressWnd = new ProgressWindow(Properties.Resources.Progress_Printing, () =>
                        {
                            // 原本の文書 (登録した XPS) を取り出してプリンタへ送る
                            OriginalFormEntity original = db.GetOriginalForm(form.Id);
                            // If there is no original row, the action throws instead of sending an
                            // empty job.
                            if (original == null)
                            {
                                throw new InvalidOperationException("no original form: " + form.Id);
                            }
                            // The stored document bytes are fetched by the original's ImageOid and
                            // passed unchanged to Printer.Print, along with the settings copied
                            // above.
                            byte[] document = db.GetData(original.ImageOid);
                            Printer.Print(printerName, form.Name, document, sidePrintMode, nupMode, colorMode, copies, manualFeedTray);
                        })
                        {
                            Owner = this
                        };
                        progressWnd.ShowDialog();
                        // Handled the same way as the export: only a run that did not complete and
                        // recorded an error is rethrown into the catch below.
                        if (!progressWnd.Completed && progressWnd.Error != null)
                        {
                            throw progressWnd.Error;
                        }

                        // 操作ログを出力する
                        App.GetCurrent().OutputOperationLog(Properties.Resources.OperationLog_OriginalPrint, Business.Id, null, form.Name);
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrFormListWnd_FailedPrint;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                    }
                }, _ =>
                {
                    return SelectedForm != null;
                });
                return onPrintOriginal;
            }
        }

        #endregion

        /// <summary>
        /// 入力チェック
        /// </summary>
        /// <returns>true:ok, false:error</returns>
        private bool ValidateInputData()
        {
            // Null inputs become empty and surrounding spaces are removed, so a name made only of
            // spaces counts as missing.
            string name = (FormName ?? string.Empty).Trim();
            string shortName = (FormShortName ?? string.Empty).Trim();
            string errMsg = string.Empty;

            // The checks run in order and the first failing one sets the message; for example, a
            // blank name with no file chosen reports only the missing name.
            if (string.IsNullOrEmpty(name))
            {
                errMsg = Properties.Resources.ErrEditFormWnd_NoName;
            }
            else if (MyRegex.IsUnavailableCharsetForInput(name))
            {
                errMsg = Properties.Resources.ErrEditFormWnd_InvalidateUseCharsetForName;
            }
            else if (string.IsNullOrEmpty(shortName))
            {
                errMsg = Properties.Resources.ErrEditFormWnd_NoShortName;
            }
            else if (MyRegex.IsUnavailableCharsetForInput(shortName))
            {
                errMsg = Properties.Resources.ErrEditFormWnd_InvalidateUseCharsetForShortName;
            }
            else if (string.IsNullOrEmpty(FilePath))
            {
                errMsg = Properties.Resources.ErrEditFormWnd_NoXpsFile;
            }

            // At most one error message is shown per call.
            if (!string.IsNullOrEmpty(errMsg))
            {
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// イベント　プロパティ変更
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        /// <param name="name">プロパティ名</param>
        protected virtual void OnPropertyChanged(string name)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
