/*
 * A WPF dialog that creates a new business from a CSV file. On load it reads the current and
 * maximum record counts from the database and shows a counter whose color and warning text reflect
 * how much capacity is left. If the limit cannot be read, it shows an error and closes itself with
 * isError set. The user picks a CSV path and can edit the authorized users in a child window. OK
 * then runs ValidateInputData, LoadCsv and RegistData in that order, and any step returning false
 * stops the chain. LoadCsv fills the elements and records fields that RegistData later passes to
 * the database inside a progress window.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// CreateBusinessWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateBusinessWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 新規作成モード
        /// </summary>
        public int OperationMode_Create { get { return 1; } }
        /// <summary>
        /// 業務情報
        /// </summary>
        public BusinessEntity Business { get; set; }

        /// <summary>
        /// 業務名
        /// </summary>
        public String BusinessName
        {
            get
            {
                // BusinessName reads and writes Business.Name directly, so Business must exist
                // first; the constructor assigns it before setting DataContext, so bindings reach
                // this getter only after that.
                return Business.Name;
            }
            set
            {
                Business.Name = value;
            }
        }

        /// <summary>
        /// ファイルパス
        /// </summary>
        string filePath;
        /// <summary>
        /// Each of these setters raises PropertyChanged so the bound XAML refreshes; the event is
        /// raised even when the new value equals the old one.
        /// </summary>
        public string FilePath { get { return filePath; } set { filePath = value; OnPropertyChanged(nameof(FilePath)); } }
        /// <summary>
        /// レコードカウンタ
        /// </summary>
        string recordCounter;
        public string RecordCounter { get { return recordCounter; } set { recordCounter = value; OnPropertyChanged(nameof(RecordCounter)); } }

        /// <summary>
        /// エラー発生フラグ
        /// </summary>
        public bool isError;

        /// <summary>
        /// 警告メッセージ
        /// </summary>
        string warningMessage;
        public string WarningMessage { get { return warningMessage; } set { warningMessage = value; OnPropertyChanged(nameof(WarningMessage)); } }

        /// <summary>
        /// レコードカウンタの色
        /// </summary>
        Brush recordCounterBrush;
        public Brush RecordCounterBrush { get { return recordCounterBrush; } set { recordCounterBrush = value; OnPropertyChanged(nameof(RecordCounterBrush)); } }

        /// <summary>
        /// レコードカウンタの太さ
        /// </summary>
        FontWeight recordCounterWeight;
        public FontWeight RecordCounterWeight { get { return recordCounterWeight; } set { recordCounterWeight = value; OnPropertyChanged(nameof(RecordCounterWeight)); } }

        /// <summary>
        /// 業務利用者
        /// </summary>
        public List<BusinessUserEntity> AuthorityUser { get; set; }
        /// <summary>
        /// 項目
        /// </summary>
        private List<ElementEntity> elements = new List<ElementEntity>();
        /// <summary>
        /// レコード
        /// </summary>
        private List<RecordEntity> records = new List<RecordEntity>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CreateBusinessWindow()
        {
            InitializeComponent();
            // A new business starts with Status_Starting and an empty name; the name is filled in
            // through the BusinessName binding.
            Business = new BusinessEntity()
            {
                Status = BusinessEntity.Status_Starting
            };
            // DataContext is set only after Business exists, so the XAML bindings resolve against
            // this window and its properties.
            DataContext = this;

            // When the window closes without DialogResult true (cancel, title-bar close) and the
            // user has entered anything, a discard confirmation is shown. For example, with only a
            // name typed the dialog appears, but with nothing entered the window closes at once.
            this.Closing += (s, e) =>
            {
                if (!DialogResult.HasValue || !DialogResult.Value)
                {
                    if ((AuthorityUser != null && 0 < AuthorityUser.Count) ||
                        !string.IsNullOrEmpty(BusinessName) ||
                        !string.IsNullOrEmpty(FilePath))
                    {
                        // If the user declines the confirmation, e.Cancel keeps the window open
                        // with its input intact.
                        if (!MyMessage.ShowConfirmMessage(Properties.Resources.CreateBusinessWnd_Title, Properties.Resources.ConfirmCreateBusiness_Cancel, this))
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            };
            // The counter is computed on Loaded, not in the constructor, because InitializeRecord
            // may set DialogResult, and WPF allows that only once the window is shown as a dialog.
            this.Loaded += (s, e) =>
            {
                // レコードカウンタを算出する。
                InitializeRecord();
            };
        }

        #region レコードカウンタ
        /// <summary>
        /// レコード残り件数の閾値 警告色
        /// </summary>
        private static double thresholdRecord5 { get { return 5; } }
        /// <summary>
        /// レコード残り件数の閾値 注意色
        /// </summary>
        private static double thresholdRecord10 { get { return 10; } }
        /// <summary>
        /// レコードカウンタのフォーマット
        /// </summary>
        private static String recordFormat { get { return "{0:N0} 件/ {1:N0} 件"; } }
        /// <summary>
        /// レコードカウンタのフォーマット (上限値なし)
        /// </summary>
        private static String noLimitedRecordFormat { get { return "{0:N0} 件"; } }
        /// <summary>
        /// レコードカウンタの初期化
        /// </summary>
        private void InitializeRecord()
        {
            // The color and weight are reset first, so the error path and the unlimited path keep
            // black, normal text.
            RecordCounterBrush = Brushes.Black;
            RecordCounterWeight = FontWeights.Normal;
            try
            {
                // GetRecordCount sits outside the inner try, so its failure goes to the outer
                // catch and shows the failed-get message.
                DatabaseController dbCtrl = App.GetCurrent().CurrentData.DB;
                // 現在のレコード数を取得する。
                int count = dbCtrl.GetRecordCount();

                // サイトの上限レコード数を取得する。
                int recordMax = -1;
                // Any exception from GetRecordMax is turned into -1, so it takes the invalid-limit
                // branch below rather than the outer catch.
                try
                {
                    recordMax = dbCtrl.GetRecordMax();
                }
                catch
                {
                    recordMax = -1;
                }

                // Setting DialogResult inside Loaded closes the window at once. Because the value
                // is true, the Closing handler skips its discard confirmation; isError tells the
                // caller that nothing was created.
                if (recordMax < 0)
                {
                    String errMessage = Properties.Resources.ErrLoginMsg_InvalidateRecordMax;
                    // ログ出力
                    App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), null);
                    // エラーダイアログを表示する。
                    MyMessage.ShowErrorMessage(Properties.Resources.CreateBusinessWnd_Title, errMessage, this);
                    // 画面を閉じる。
                    DialogResult = true;
                    isError = true;
                    return;
                }
                // A limit of 0 means no limit: only the count is shown, for example "1,234 件", and
                // no color or warning is applied.
                if (recordMax == 0)
                {
                    RecordCounter = String.Format(noLimitedRecordFormat, count);
                    return;
                }
                // For example, a count of 950 and a limit of 1000 give "950 件/ 1,000 件".
                RecordCounter = String.Format(recordFormat, count, recordMax);

                // percent is the share of capacity still free. Trace: 950/1000 gives 5, so the
                // text turns red with a warning citing 5; 920/1000 gives 8, so it turns orange
                // with a warning citing 10; 1000 or more gives 0 or less, so it turns red without
                // setting a warning.
                double percent = 100 - ((double)count / (double)recordMax) * 100;
                // 文字色と警告のメッセージを変更する。
                if (percent <= 0)
                {
                    RecordCounterBrush = Brushes.Red;
                }
                else if (percent <= thresholdRecord5)
                {
                    // The warning text is built from a resource format with the threshold number
                    // inserted.
                    WarningMessage = string.Format(Properties.Resources.ImportCsvWnd_WarningMessageFormat, thresholdRecord5);
                    RecordCounterBrush = Brushes.Red;
                }
                else if (percent <= thresholdRecord10)
                {
                    WarningMessage = string.Format(Properties.Resources.ImportCsvWnd_WarningMessageFormat, thresholdRecord10);
                    RecordCounterBrush = Brushes.Orange;
                }
                else
                {
                    WarningMessage = string.Empty;
                }
            }
            catch (Exception exc)
            {
                // This catch handles failures of GetRecordCount and of the database lookup itself;
                // its dialog title is the window title plus the error suffix.
                String errMessage = Properties.Resources.ErrCreateBusiness_FailedGetBusiness;
                // ログ出力
                App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                // エラーダイアログを表示する。
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMessage, this);
                // 画面を閉じる。
                DialogResult = true;
                // DialogResult is true here just as on a successful create, so isError is what
                // tells this close apart. It is set only on the error paths.
                isError = true;
            }
        }
        #endregion

        #region ボタンハンドラ

        /// <summary>
        /// ボタン「参照」
        /// </summary>
        private RelayCommand onRefer;
        /// <summary>
        /// ボタン「参照」
        /// </summary>
        public RelayCommand OnRefer
        {
            get
            {
                // The command is created on the first get and cached, so every binding receives
                // the same instance.
                onRefer = onRefer ?? new RelayCommand(_ =>
                {
                    string path = FileController.OpenCsvDialog(Properties.Resources.CreateBusinessWnd_ImportCsvTitle);
                    // A cancelled file dialog returns an empty path, and the previous FilePath is
                    // kept.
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
        /// ボタン「設定」
        /// </summary>
        private RelayCommand onBusinessUserSet;
        /// <summary>
        /// ボタン「設定」
        /// </summary>
        public RelayCommand OnBusinessUserSet
        {
            get
            {
                onBusinessUserSet = onBusinessUserSet ?? new RelayCommand(_ =>
                {
                    // The child window receives the same Business object and AuthorityUser list
                    // reference, in create mode. After ShowDialog returns, the child's list
                    // replaces AuthorityUser whatever the dialog result was.
                    EditBusinessUserWindow wnd = new EditBusinessUserWindow();
                    wnd.Owner = this;
                    wnd.Business = Business;
                    wnd.AuthorityUser = AuthorityUser;
                    // 編集モード
                    wnd.FormEditMode = OperationMode_Create;

                    wnd.ShowDialog();
                    this.AuthorityUser = wnd.AuthorityUser;
                });
                return onBusinessUserSet;
            }
        }
        /// <summary>
        /// ボタン「OK」
        /// </summary>
        private RelayCommand onOK;
        /// <summary>
        /// ボタン「OK」
        /// </summary>
        public RelayCommand OnOK
        {
            get
            {
                onOK = onOK ?? new RelayCommand(_ =>
                {
                    // Each step shows its own error and returns false, which leaves the window
                    // open for correction. DialogResult becomes true only when all three succeed,
                    // and then the Closing handler skips its confirmation.
                    if (!ValidateInputData())
                    {
                        return;
                    }
                    if (!LoadCsv())
                    {
                        return;
                    }
                    if (!RegistData())
                    {
                        return;
                    }

                    // The info log records the business name and the number of imported records.
                    App.Log.I(string.Format(Properties.Resources.M2007, BusinessName, records.Count),
                        MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                    DialogResult = true;
                },
                _ =>
                {
                    // CanExecute enables OK only when both the name and the path are non-empty. A
                    // name of only spaces passes here, but ValidateInputData trims it and rejects
                    // it.
                    return !string.IsNullOrEmpty(BusinessName) &&
                        !string.IsNullOrEmpty(FilePath);
                });
                return onOK;
            }
        }
        #endregion

        /// <summary>
        /// 入力チェック
        /// </summary>
        /// <returns>true:ok, false:error</returns>
        private bool ValidateInputData()
        {
            string title = this.Title + Properties.Resources.Err_Title;
            string errMsg = string.Empty;
            string name = BusinessName;


            // 業務名 (必須)
            if (!string.IsNullOrEmpty(name))
            {
                // Only the local copy is trimmed, so "   " counts as missing here; Business.Name
                // itself is trimmed later in RegistData.
                name = name.Trim();
            }
            // The else-if chain reports only the first failing check: missing name, then unusable
            // characters, then missing CSV.
            if (string.IsNullOrEmpty(name))
            {
                errMsg = Properties.Resources.ErrCreateBusiness_NoName;
            }

            // 利用可能文字チェック
            else if (MyRegex.IsUnavailableCharsetForInput(name))
            {
                errMsg = Properties.Resources.ErrCreateBusiness_InvalidateUseCharset;
            }

            // Csv
            else if (string.IsNullOrEmpty(FilePath))
            {
                errMsg = Properties.Resources.ErrCreateBusiness_NoCsv;
            }
            // On an error, a dialog is shown and the method returns false. With no authorized
            // users, the answer to a confirmation decides the result, so a business with no users
            // can still be created once the user confirms.
            if (!string.IsNullOrEmpty(errMsg))
            {
                MyMessage.ShowErrorMessage(title, errMsg, this);
                return false;
            }

            // 業務利用者
            if (AuthorityUser == null || AuthorityUser.Count == 0)
            {
                // 業務利用者が0名の場合、利用者登録していない場合は、警告を表示し、利用者登録しなくてもOKを押したらOKにする。
                return MyMessage.ShowConfirmMessage(Properties.Resources.CreateBusinessWnd_Title, Properties.Resources.ConfirmBusiness_NoAuthority, this);
            }

            // すべてOK
            return true;
        }

        /// <summary>
        /// CSVファイルを読み込む
        /// </summary>
        /// <returns></returns>
        private bool LoadCsv()
        {
            // Any failure while reading the file is reported as the access-denied CSV message
            // before any parsing takes place.
            CsvController csvCtrl = new CsvController();
            try
            {
                csvCtrl.ReadFile(FilePath);
            }
            catch (Exception exc)
            {
                string errMsg = Properties.Resources.ErrCreateBusiness_AccessDeniedCsv;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }
            // Elements are parsed first, each one is checked by CheckElement, and then records are
            // built from the elements. A CsvImportExceptionWrapper message is shown as it is.
            // Other exceptions, including the plain ones thrown by CheckElement, show the generic
            // invalid-CSV message, so the detailed rule message appears only in the log.
            try
            {
                // 項目
                elements = csvCtrl.GetElementData(false);
                foreach (var elem in elements)
                {
                    // 項目のパースチェック
                    CheckElement(elem);
                }

                // レコード
                records = csvCtrl.GetRecordData(elements);
            }
            catch (CsvImportExceptionWrapper exc)
            {
                App.Log.E(exc.Message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, exc.Message, this);
                return false;
            }
            catch (Exception exc)
            {
                string errMsg = Properties.Resources.ErrCreateBusiness_InvalidateCsv;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }

            // 項目名の重複チェック
            try
            {
                // The duplicate-name check runs only after records have parsed successfully; a
                // duplicate shows its own message and stops OK.
                CheckSameElement(elements);
            }
            catch (Exception exc)
            {
                string errMsg = Properties.Resources.ErrCreateBusiness_DuplicatedCsv;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 項目のチェック
        /// </summary>
        /// <param name="csvElement">項目</param>
        private void CheckElement(ElementEntity csvElement)
        {
            // 項目名のチェック
            if (string.IsNullOrEmpty(csvElement.Name))
            {
                // Every rule logs the element's order and name through OutputElementErrorLog
                // before throwing. The first failing rule ends the check and aborts the whole
                // load.
                OutputElementErrorLog(Properties.Resources.M2036, csvElement);
                throw new Exception(Properties.Resources.M2036);
            }
            // 種別チェック
            var csvElementType = csvElement.Type;
            // The type must be one of five known constants; anything else is rejected with M2037.
            if (csvElementType != ElementEntity.Type_FreeText &&
                csvElementType != ElementEntity.Type_OneNumeric &&
                csvElementType != ElementEntity.Type_Selection &&
                csvElementType != ElementEntity.Type_DivideText &&
                csvElementType != ElementEntity.Type_Barcode
                )
            {
                OutputElementErrorLog(Properties.Resources.M2037, csvElement);
                throw new Exception(Properties.Resources.M2037);
            }

            // 項目名 使用禁止の記号
            if (MyRegex.IsUnavailableCharListForElement(csvElement.Name) ||
                csvElement.Name.Length != csvElement.Name.Trim().Length)
            {
                // A name is rejected if it contains forbidden characters or has leading or
                // trailing whitespace; for example, " Price" differs in length from its trimmed
                // form.
                OutputElementErrorLog(Properties.Resources.M2055, csvElement);
                throw new Exception(Properties.Resources.M2055);
            }

            // 選択肢／果汁区分
            if (csvElementType == ElementEntity.Type_Selection ||
                    csvElementType == ElementEntity.Type_DivideText)
            {
                // Selection and DivideText both require at least one sub element, but only
                // Selection also has its Min/Max bounds checked.
                int subElementCount = csvElement.SubElements.Count;
                int min = csvElement.Min;
                int max = csvElement.Max;

                if (subElementCount <= 0)
                {
                    OutputElementErrorLog(Properties.Resources.M2038, csvElement);
                    throw new Exception(Properties.Resources.M2038);
                }
                if (csvElementType == ElementEntity.Type_Selection)
                {
                    // Bounds example with 3 sub elements: min 1 and max 2 pass; min 4 fails with
                    // M2039; max 5 fails with M2040; min 2 with max 1 fails with M2041. Negative
                    // values fail the first two checks.
                    if (min < 0 || subElementCount < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2039, csvElement);
                        throw new Exception(Properties.Resources.M2039);
                    }
                    if (max < 0 || subElementCount < max)
                    {
                        OutputElementErrorLog(Properties.Resources.M2040, csvElement);
                        throw new Exception(Properties.Resources.M2040);
                    }
                    if (max < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2041, csvElement);
                        throw new Exception(Properties.Resources.M2041);
                    }
                }

                // 選択肢の項目名 使用禁止の記号
                foreach (var sub in csvElement.SubElements)
                {
                    // Each sub element name must be non-empty, free of forbidden characters and
                    // free of leading or trailing whitespace.
                    if (string.IsNullOrEmpty(sub.Name) ||
                        MyRegex.IsUnavailableCharListForElement(sub.Name) ||
                        sub.Name.Length != sub.Name.Trim().Length)
                    {
                        OutputElementErrorLog(Properties.Resources.M2056, csvElement);
                        throw new Exception(Properties.Resources.M2056);
                    }
                }

                // 項目と選択肢の項目名が重複
                if (csvElement.SubElements.Where(s => s.Name == csvElement.Name).Count() > 0)
                {
                    // A sub element may not share its parent element's name; this comparison is
                    // case-sensitive.
                    OutputElementErrorLog(Properties.Resources.M2057, csvElement);
                    throw new Exception(Properties.Resources.M2057);
                }

                // 同じ選択肢の項目名
                if (subElementCount != csvElement.SubElements.Select(s => s.Name).Distinct().Count())
                {
                    // Duplicate sub element names are found by comparing the total count with the
                    // distinct count: ["A","B","A"] gives 3 against 2. Default string equality
                    // makes "A" and "a" distinct.
                    OutputElementErrorLog(Properties.Resources.M2058, csvElement);
                    throw new Exception(Properties.Resources.M2058);
                }
            }
        }

        /// <summary>
        /// 項目のエラーログを出力する
        /// </summary>
        /// <param name="msg">エラーメッセージ</param>
        /// <param name="csvElement">項目</param>
        private void OutputElementErrorLog(string msg, ElementEntity csvElement)
        {
            // The logged line is built from the M2033 format with the rule message, the element
            // order, a fixed label resource and the element name.
            msg = string.Format(Properties.Resources.M2033,
                msg,
                csvElement.Order,
                Properties.Resources.M2044,
                csvElement.Name
                );

            // StackFrame(1) takes the calling method, so the log component names CheckElement
            // rather than this helper.
            var frame = new StackFrame(1);
            App.Log.E(msg, MyLogger.GetComponent(frame.GetMethod()), null);
        }

        /// <summary>
        /// DBに登録する
        /// </summary>
        /// <returns></returns>
        private bool RegistData()
        {
            ApplicationData currentData;
            try
            {
                // The record limit is read again from the database at OK time instead of reusing
                // the counts from Loaded.
                currentData = App.GetCurrent().CurrentData;

                // インポート対象のレコード数をチェックする
                if (!ValidateImportData(records))
                {
                    return false;
                }

                // 前後のスペースを除外する
                Business.Name = Business.Name.Trim();
                
                // 進捗ダイアログを表示し、処理を実行する
                ProgressWindow progressWnd = new ProgressWindow(Properties.Resources.Progress_AddRecord, () =>
                {
                    // AddBusiness runs inside the progress window's action and receives the
                    // business, the current user's Id, the parsed elements and records, and
                    // AuthorityUser, which may be null or empty once the user confirmed that
                    // choice.
                    currentData.DB.AddBusiness(Business, currentData.User.Id, elements, records, AuthorityUser);
                })
                {
                    Owner = this
                };
                // After the modal progress window closes, a captured error is rethrown only when
                // the work did not complete, so the catch below reports it.
                progressWnd.ShowDialog();

                if (!progressWnd.Completed && progressWnd.Error != null)
                {
                    throw progressWnd.Error;
                }

                // 操作ログを出力する
                string opLog = Properties.Resources.OperationLog_CreateBusiness;
                // After AddBusiness, the operation log records Business.Id and the Id of every
                // imported record.
                App.GetCurrent().OutputOperationLog(opLog, Business.Id, records.Select(r => r.Id).ToList(), null);
            }
            catch (Exception exc)
            {
                // Any failure in this method, whether counting, the database add or the operation
                // log, shows the same failed-update message and returns false.
                string errMsg = Properties.Resources.ErrImportCsvWnd_FailedUpdateRecord;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }

            return true;
        }
        #region エラーチェック

        /// <summary>
        /// 項目名の重複チェック
        /// </summary>
        /// <param name="elements">項目一覧</param>
        private void CheckSameElement(List<ElementEntity> elements)
        {
            // Each element is compared only with the elements after it, because FindIndex starts
            // at idx, so each pair is checked once. Comparison uses ToLower: for [A, b, a], i=0
            // searches from index 1, finds "a" at index 2 and throws.
            foreach (var val in elements.Select((val, i) => new { val, i }))
            {
                int idx = val.i + 1;
                string name = val.val.Name.ToLower();
                if (elements.FindIndex(idx, e => e.Name.ToLower().Equals(name)) >= 0)
                {
                    throw new Exception(Properties.Resources.ErrCsv_AlreadyElementName);
                }
            }
        }
        #endregion

        /// <summary>
        /// インポートするCSVのレコード数のチェック
        /// </summary>
        /// <param name="recordList">Csv1ファイル単位で読み込んだリスト</param>
        private bool ValidateImportData(List<RecordEntity> recordList)
        {
            // A limit of 0 means unlimited. Otherwise the existing count plus the new records must
            // not exceed the limit: with 990 existing and a limit of 1000, importing 10 reaches
            // exactly 1000 and is allowed, while importing 11 gives 1001 and is rejected.
            ApplicationData currentData = App.GetCurrent().CurrentData;
            int count = currentData.DB.GetRecordCount();
            int recordMax = currentData.DB.GetRecordMax();
            if (recordMax != 0)
            {
                // 現在のレコード数とインポート対象のレコード数の合計が、サイトの上限レコード数より大きいとき、エラー
                if (count + recordList.Count > recordMax)
                {
                    String errMessage = Properties.Resources.ErrImportCsvWnd_LimitOverRecord;
                    // ログ出力
                    App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), null);
                    // エラーダイアログを表示する。
                    MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMessage, this);
                    return false;
                }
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
            // The null check covers the case where no binding has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
