/*
 * Dialog that imports records for one business from a user-chosen CSV file. On load it shows the
 * current record count against the upper limit, and colours it with a warning as the limit nears.
 * OK runs a fixed sequence: authority check, CSV parse into elements and records, user
 * confirmation, a fresh limit check, and the write inside a progress window. The window closes
 * with `DialogResult` true only if every step passes, and any failed step leaves it open. `Add`
 * chooses between appending to and replacing the business's records, and `Business` must be set
 * before the window is shown.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// CsvImportWnd.xaml の相互作用ロジック
    /// </summary>
    public partial class CsvImportWnd : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 追加モード (true: 業務のレコードに追加する、false: 業務のレコードを入れ替える)
        /// </summary>
        public bool Add { get; set; }

        /// <summary>
        /// 業務情報
        /// </summary>
        public BusinessEntity Business { get; set; }

        /// <summary>
        /// ファイルパス
        /// </summary>
        string filePath;
        /// <summary>
        /// Raising `PropertyChanged` updates the bound text box. The OK command's enabled state
        /// also depends on this value and is re-checked through the command requery.
        /// </summary>
        public string FilePath { get { return filePath; } set { filePath = value; OnPropertyChanged(nameof(FilePath)); } }

        /// <summary>
        /// レコードカウンタ
        /// </summary>
        string recordCounter;
        /// <summary>
        /// Text of the count display, either "count" alone or "count / limit", built in
        /// `InitializeRecord`.
        /// </summary>
        public string RecordCounter { get { return recordCounter; } set { recordCounter = value; OnPropertyChanged(nameof(RecordCounter)); } }

        /// <summary>
        /// レコードカウンタの色
        /// </summary>
        Brush recordCounterBrush = Brushes.Black;
        /// <summary>
        /// Stays black unless `InitializeRecord` finds the remaining share at 10% or less.
        /// </summary>
        public Brush RecordCounterBrush { get { return recordCounterBrush; } set { recordCounterBrush = value; OnPropertyChanged(nameof(RecordCounterBrush)); } }

        /// <summary>
        /// 警告メッセージ
        /// </summary>
        string warningMessage;
        /// <summary>
        /// Stays null unless the remaining share is at 10% or less, and is emptied again once the
        /// limit is reached.
        /// </summary>
        public string WarningMessage { get { return warningMessage; } set { warningMessage = value; OnPropertyChanged(nameof(WarningMessage)); } }

        /// <summary>
        /// 項目
        /// </summary>
        private List<ElementEntity> elements = new List<ElementEntity>();
        /// <summary>
        /// レコード
        /// </summary>
        private List<RecordEntity> records = new List<RecordEntity>();

        /// <summary>
        /// レコード残り件数の閾値 (警告色)
        /// </summary>
        private const double thresholdRecord5 = 5;
        /// <summary>
        /// レコード残り件数の閾値 (注意色)
        /// </summary>
        private const double thresholdRecord10 = 10;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsvImportWnd()
        {
            InitializeComponent();
            // The XAML binds to this window's own properties and commands.
            DataContext = this;

            // This runs on `Loaded` rather than in the constructor because `InitializeRecord` may
            // set `DialogResult` to close the window. Setting `DialogResult` only works while the
            // window is shown as a dialog.
            this.Loaded += (s, e) =>
            {
                // レコードカウンタを算出する。
                InitializeRecord();
            };
        }

        /// <summary>
        /// レコードカウンタの初期化 (上限レコード数が読めなければ閉じる)
        /// </summary>
        private void InitializeRecord()
        {
            try
            {
                DatabaseController dbCtrl = App.GetCurrent().CurrentData.DB;
                int count = dbCtrl.GetRecordCount();
                // A failing `GetRecordMax` is folded into -1 so it takes the invalid-limit path
                // below, instead of the outer handler's record-count error.
                int recordMax = -1;
                try
                {
                    recordMax = dbCtrl.GetRecordMax();
                }
                catch
                {
                    recordMax = -1;
                }

                // A negative limit is treated as unreadable: it is logged and reported, and the
                // dialog closes with false.
                if (recordMax < 0)
                {
                    String errMessage = Properties.Resources.ErrLoginMsg_InvalidateRecordMax;
                    App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), null);
                    MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMessage, this);
                    DialogResult = false;
                    return;
                }
                // 0 は上限なし
                if (recordMax == 0)
                {
                    // With no limit, only the count is shown, in the default black with no
                    // warning.
                    RecordCounter = String.Format(Properties.Resources.RecordCount, count);
                    return;
                }
                RecordCounter = String.Format(Properties.Resources.ImportCsvWnd_RecordFormat, count, recordMax);

                // 上限までの残りの割合で文字色と警告を変える
                double percent = 100 - ((double)count / (double)recordMax) * 100;
                if (percent <= thresholdRecord5)
                {
                    RecordCounterBrush = Brushes.Red;
                    WarningMessage = percent <= 0 ? string.Empty : string.Format(Properties.Resources.ImportCsvWnd_WarningMessageFormat, thresholdRecord5);
                }
                else if (percent <= thresholdRecord10)
                {
                    RecordCounterBrush = Brushes.Orange;
                    WarningMessage = string.Format(Properties.Resources.ImportCsvWnd_WarningMessageFormat, thresholdRecord10);
                }
            }
            catch (Exception exc)
            {
                // Any other failure, such as `GetRecordCount` throwing, shows a count-read error
                // and closes the dialog.
                String errMessage = Properties.Resources.ErrGetRecordCount;
                App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMessage, this);
                DialogResult = false;
            }
        }

        #region ボタンハンドラ

        /// <summary>
        /// ボタン「参照」
        /// </summary>
        private RelayCommand onRefer;
        public RelayCommand OnRefer
        {
            get
            {
                // The command is built once and cached, so every binding read returns the same
                // instance.
                onRefer = onRefer ?? new RelayCommand(_ =>
                {
                    string path = FileController.OpenCsvDialog(Properties.Resources.ImportCsvWnd_Title);
                    // A cancelled file dialog leaves the current path unchanged.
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
        /// ボタン「OK」
        /// </summary>
        private RelayCommand onOK;
        public RelayCommand OnOK
        {
            get
            {
                onOK = onOK ?? new RelayCommand(_ =>
                {
                    // A failed check ends the handler here, and the window stays open.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                    {
                        return;
                    }
                    // `LoadCsv` replaces the `elements` and `records` fields that
                    // `ValidateImportData` and `RegistData` then read, so it must run first.
                    if (!LoadCsv())
                    {
                        return;
                    }
                    // The confirmation text matches the mode: append or replace.
                    string confirm = Add ? Properties.Resources.ConfirmImportCsvWnd_AddRecord : Properties.Resources.ConfirmImportCsvWnd_InitializeRecord;
                    if (!MyMessage.ShowConfirmMessage(Title, confirm, this))
                    {
                        return;
                    }
                    if (!RegistData())
                    {
                        return;
                    }
                    // Setting `DialogResult` true closes the dialog as successful.
                    DialogResult = true;
                }, _ =>
                {
                    // OK is enabled only after a path has been chosen.
                    return !string.IsNullOrEmpty(FilePath);
                });
                return onOK;
            }
        }

        #endregion

        /// <summary>
        /// CSVファイルを読み込む
        /// </summary>
        private bool LoadCsv()
        {
            CsvController csvCtrl = new CsvController();
            try
            {
                // Any exception while reading the file is reported as an access error, and nothing
                // is parsed.
                csvCtrl.ReadFile(FilePath);
            }
            catch (Exception exc)
            {
                string errMsg = Properties.Resources.ErrImportCsvWnd_AccessDeniedCsv;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }
            try
            {
                // Elements are parsed before records because record parsing takes the element
                // list. If record parsing fails, `elements` already holds the new list, but the
                // false return stops the OK flow before either field is used.
                elements = csvCtrl.GetElementData(false);
                records = csvCtrl.GetRecordData(elements);
            }
            catch (CsvImportExceptionWrapper exc)
            {
                // `CsvImportExceptionWrapper` carries its own message, which is shown as-is. Every
                // other parse failure falls to a generic invalid-CSV message.
                App.Log.E(exc.Message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, exc.Message, this);
                return false;
            }
            catch (Exception exc)
            {
                string errMsg = Properties.Resources.ErrCreateBusiness_InvalidateCsv;
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DBに登録する
        /// </summary>
        private bool RegistData()
        {
            ApplicationData currentData = App.GetCurrent().CurrentData;
            try
            {
                // インポート対象のレコード数をチェックする
                if (!ValidateImportData(records))
                {
                    return false;
                }

                // `AddRecord` runs as the progress window's action. Its last argument is true in
                // replace mode, so the business's existing records are replaced rather than
                // appended to.
                ProgressWindow progressWnd = new ProgressWindow(Properties.Resources.Progress_AddRecord, () =>
                {
                    // CSV の項目は登録済みの項目と順に名前で照合され、違えば FormatException。
                    // 入れ替えのときの既存レコードの削除も同じトランザクションで行う
                    currentData.DB.AddRecord(Business.Id, currentData.User.Id, elements, records, !Add);
                })
                {
                    Owner = this
                };
                // `ShowDialog` blocks until the action finishes, so the checks below see its
                // outcome.
                progressWnd.ShowDialog();
                if (!progressWnd.Completed && progressWnd.Error != null)
                {
                    // Rethrowing sends a write failure into the catch below, so it gets the same
                    // message mapping and logging as other failures.
                    throw progressWnd.Error;
                }

                // 操作ログを出力する
                App.GetCurrent().OutputOperationLog(Properties.Resources.OperationLog_AddRecord, Business.Id, records.Select(r => r.Id).ToList(), null);
            }
            catch (Exception exc)
            {
                // 項目が登録済みのものと合わない (名前の違い・数の超過)
                string errMsg = (exc is FormatException || exc is ArgumentOutOfRangeException)
                    ? Properties.Resources.ErrImportCsvWnd_DifferenceRegisteredElement
                    : Properties.Resources.ErrImportCsvWnd_FailedUpdateRecord;
                // Whichever message is chosen, it is logged with the exception and shown. The
                // false return keeps the dialog open so another file can be tried.
                App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), exc);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMsg, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// インポートするCSVのレコード数のチェック (サイトの上限レコード数)
        /// </summary>
        /// <param name="recordList">CSVから読み込んだレコード</param>
        private bool ValidateImportData(List<RecordEntity> recordList)
        {
            // The count and limit are read again rather than reused from `InitializeRecord`, so
            // changes made since the window opened are counted.
            DatabaseController db = App.GetCurrent().CurrentData.DB;
            int count = db.GetRecordCount();
            int recordMax = db.GetRecordMax();
            // 0 は上限なし。入れ替えるときは業務の既存レコードを数えない
            if (recordMax != 0)
            {
                // In replace mode, the business's current records are subtracted because the
                // import removes them.
                int replaced = Add ? 0 : db.GetRecordList(Business.Id).Count;
                // Example with a limit of 100 and a current count of 90. Replacing 20 existing
                // records with 25 gives 90-20+25 = 95, which passes. Appending 15 gives 105, which
                // is refused.
                if (count - replaced + recordList.Count > recordMax)
                {
                    String errMessage = Properties.Resources.ErrImportCsvWnd_LimitOverRecord;
                    App.Log.E(errMessage, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), null);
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
            // Nothing is raised when no binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
