/*
 * Writes every record of one business to a CSV file the user chooses, after an optional
 * confirmation when record IDs are included. The constructor counts the business's records for
 * display and binds the window to itself. The OK command asks for a save path, then loads elements
 * and records inside a ProgressWindow. It writes element rows followed by record rows, logs the
 * operation with the exported record IDs and closes with DialogResult true. A failure in the
 * progress action is rethrown, logged and shown, and the window stays open.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// ExportCsv.xaml の相互作用ロジック (業務のレコードを CSV に出力する)
    /// </summary>
    public partial class ExportCsv : Window
    {
        /// <summary>
        /// 業務情報
        /// </summary>
        public BusinessEntity Business { get; private set; }

        /// <summary>
        /// 出力するレコード数
        /// </summary>
        public string RecordCounter { get; private set; }

        /// <summary>
        /// レコードIDを出力する
        /// </summary>
        public bool RecordIdExp { get; set; }

        /// <summary>
        /// コンストラクタ (レコード数を読めなければ例外を呼び出し側へ投げる)
        /// </summary>
        /// <param name="business">出力する業務</param>
        public ExportCsv(BusinessEntity business)
        {
            InitializeComponent();
            Business = business;
            // Counting loads the whole record list only to take its Count; with 25 records, the
            // RecordCount resource format receives 25.
            RecordCounter = string.Format(Properties.Resources.RecordCount, App.GetCurrent().CurrentData.DB.GetRecordList(business.Id).Count);
            DataContext = this;
        }

        /// <summary>
        /// ボタン「出力」
        /// </summary>
        private RelayCommand onOK;
        public RelayCommand OnOK
        {
            get
            {
                // Built once and cached, so every binding read gets the same command instance.
                onOK = onOK ?? new RelayCommand(_ =>
                {
                    // RecordIdExp is copied before the dialogs, so the confirmation and the
                    // progress action both use the value the user had when pressing OK.
                    bool recordIdFlag = RecordIdExp;
                    if (recordIdFlag && !MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmExportCsv_RecordIdExp, this))
                    {
                        return;
                    }
                    string path = FileController.SaveCsvDialog(FileUtil.GetValidFileName(Business.Name), Title);
                    // A null or empty path means the save dialog was cancelled, so nothing is
                    // written.
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }

                    try
                    {
                        List<int> recordIds = null;
                        ProgressWindow progressWnd = new ProgressWindow(Properties.Resources.Progress_ExportRecord, () =>
                        {
                            DatabaseController db = App.GetCurrent().CurrentData.DB;
                            // CSV取込みは列の位置を表示順として照合するため、表示順で出力する
                            List<ElementEntity> elements = db.GetElementList(Business.Id).OrderBy(e => e.Order).ToList();
                            List<RecordEntity> records = db.GetRecordList(Business.Id);
                            // Record values are loaded into the listed records before
                            // CsvController reads them.
                            db.LoadRecordDatas(Business.Id, records);

                            // 項目定義の行の後にレコードの行を続ける
                            CsvController csvCtrl = new CsvController();
                            csvCtrl.SetElementData(elements, recordIdFlag, false);
                            csvCtrl.SetRecordData(elements, records, recordIdFlag);
                            csvCtrl.WriteFile(path);
                            // Set last, so it stays null if writing fails; these IDs are passed to
                            // the operation log.
                            recordIds = records.Select(r => r.Id).ToList();
                        })
                        {
                            Owner = this
                        };
                        progressWnd.ShowDialog();
                        // Only a run that did not complete and recorded an error is rethrown, so
                        // that it reaches the catch below for logging and display.
                        if (!progressWnd.Completed && progressWnd.Error != null)
                        {
                            throw progressWnd.Error;
                        }

                        // 操作ログを出力する
                        App.GetCurrent().OutputOperationLog(Properties.Resources.OperationLog_ExportCsv, Business.Id, recordIds, null);
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrOutputCsv_FailedOutputCsv;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                        return;
                    }
                    // Reached only when no exception occurred; setting DialogResult closes a
                    // window opened with ShowDialog.
                    DialogResult = true;
                });
                return onOK;
            }
        }
    }
}
