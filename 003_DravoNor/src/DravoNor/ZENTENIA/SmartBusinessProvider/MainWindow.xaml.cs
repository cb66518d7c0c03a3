/*
 * Main window that loads database settings, hides behind a modal logon dialog, and then fills the
 * business and user lists from the database. Most actions are RelayCommand properties built on
 * first get and then cached, each pairing an action with a CanExecute rule. These rules use the
 * user's role, the selected business's authority and status, and which users are ticked in the
 * list. Data is the App's shared ApplicationData, so the user and database here are the ones
 * App.CheckBusinessAuthority and OutputOperationLog read. Longer database work runs inside a
 * ProgressWindow; its recorded error is rethrown, and flags set inside the action choose the
 * message shown afterwards.
 */
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;
using Dalvoria.Util;
using System.Diagnostics;
using System.Windows.Input;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using System.Text.RegularExpressions;
using DravoNor.ZENTENIA.SmartBusinessProvider.Control;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region アプリケーション共通データ

        /// <summary>
        /// Nothing is stored here: each access goes through App.GetCurrent(), so the user set after
        /// logon is the same one the App's authority check and operation log use.
        /// </summary>
        internal ApplicationData Data { get { return App.GetCurrent().CurrentData; } }

        #endregion

        #region Databinding

        /// <summary>
        /// These are plain properties without change notification, read through the window being
        /// its own DataContext.
        /// </summary>
        public string SearchText { get; set; }
        /// <summary>
        /// Both collections are created once and afterwards only cleared and refilled, because the
        /// sort commands keep views of these exact instances.
        /// </summary>
        public ObservableCollection<BusinessEntity> BusinessList { get; set; }
        public ObservableCollection<UserEntity> UserList { get; set; }
        /// <summary>
        /// Set by the list binding; every business command reads it in both its CanExecute rule and
        /// its action.
        /// </summary>
        public BusinessEntity SelectedBusiness { get; set; }

        #endregion

        #region DependencyProperty

        /// <summary>
        /// Defaults to null. The SourceInitialized handler creates a MySettings when nothing has
        /// set it, and the Closing handler saves through it only when it is not null.
        /// </summary>
        public static readonly DependencyProperty WindowSettingsProperty =
                        DependencyProperty.Register("WindowSettings", typeof(ISettings), typeof(MainWindow), new UIPropertyMetadata(null));
        public ISettings WindowSettings
        {
            get { return (ISettings)GetValue(WindowSettingsProperty); }
            set { SetValue(WindowSettingsProperty, value); }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            App.Log.I(Properties.Resources.M2000, MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

            // バインディング初期化
            BusinessList            = new ObservableCollection<BusinessEntity>();
            UserList                = new ObservableCollection<UserEntity>();
            // Set before InitializeDatabase and LogOn, so bindings to the lists and commands
            // resolve against this window.
            this.DataContext        = this;

            // 各種設定の初期化
            if (!InitializeDatabase())
            {
                // On a settings failure the window has already been closed; returning skips wiring
                // the Closing and SourceInitialized handlers and skips logon.
                return;
            }
            // Handlers are attached before LogOn, which shows the logon dialog modally from inside
            // this constructor.
            InitializeEvent();

            // ログオン処理
            LogOn();
        }

        /// <summary>
        /// データベース設定の初期化処理
        /// </summary>
        private bool InitializeDatabase()
        {
            // データベース設定読み込み
            DatabaseSettings settings = new DatabaseSettings();
            try
            {
                // Any exception while loading settings is fatal here: it is logged at F level,
                // reported, the window is closed and false goes back to the constructor.
                settings.LoadSettings();
            }
            catch (Exception ex)
            {
                App.Log.F(Properties.Resources.M7102, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrMainWndBusiness_AccessDeniedBusiness, this);
                Close();
                return false;
            }
            App.Log.D(Properties.Resources.M2001, MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
            // Server is also handed to the logon dialog later as DatabaseIp; both values live in
            // the shared database object.
            Data.DB.Server = settings.Server;
            Data.DB.ConnectionString = settings.ConnectionString;

            return true;
        }

        /// <summary>
        /// その他イベント初期化処理
        /// </summary>
        private void InitializeEvent()
        {
            // ウィンドウのクローズ
            this.Closing += (s, e) =>
            {
                // アプリケーションの終了確認
                if (Data.User != null)
                {
                    // Confirmation is asked only while a user is logged on, and answering no
                    // cancels the close. With Data.User null, for example after the logon dialog
                    // was cancelled, the window closes without a prompt.
                    e.Cancel = !MyMessage.ShowConfirmMessage(Properties.Resources.MainWnd_CloseTitle, string.Format(Properties.Resources.ConfirmMainWnd_Exit, Properties.Resources.ToolName), this);
                }

                // Placement is saved and the exit logged only when the close actually goes ahead.
                if (! e.Cancel)
                {
                    if (WindowSettings != null)
                    {
                        // 現在のウィンドウの位置とサイズ、画面の比率を記憶
                        WindowSettings.Placement = WindowUtil.GetWindowPlacement(this);

                        WindowSettings.Save();
                    }

                    // 終了ログ
                    App.Log.I(Properties.Resources.M2999, MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                }
            };

            // ウィンドウの表示
            this.SourceInitialized += (s, e) =>
            {
                // SourceInitialized fires once the window handle exists and before the window is
                // first shown, so the saved placement is applied before the first render.
                WindowSettings = WindowSettings ?? new MySettings(this);
                WindowSettings.Reload();
                if (WindowSettings.Placement.HasValue)
                {
                    if (WindowSettings.Placement != null)
                    {
                        WindowUtil.SetWindowPlacement(this, (WINDOWPLACEMENT)WindowSettings.Placement);
                    }
                }
            };
        }

        /// <summary>
        /// 各種データを解放する
        /// </summary>
        private void ClearData()
        {
            // Only the two lists are emptied; selection, search text and sort order are left as
            // they are.
            this.BusinessList.Clear();
            this.UserList.Clear();
        }

        /// <summary>
        /// ログオンする
        /// </summary>
        private void LogOn()
        {
            // The main window stays hidden while the logon dialog is up, both at startup and after
            // LogOut.
            if (this.IsVisible)
            {
                this.Visibility = Visibility.Hidden;
            }

            // ユーザー情報が無い場合はログオンビューを表示する
            if (Data.User == null)
            {
                // ログオンウィンドウ表示
                LoginWindow loginWindow = new LoginWindow
                {
                    DatabaseIp = Data.DB.Server,
                };

                App.Log.I(Properties.Resources.M2002, MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                // The dialog is modal. A false result closes the main window with Data.User still
                // null. When a user is already set, LogOn does nothing beyond hiding the window.
                bool? result = loginWindow.ShowDialog();
                if (result == false)
                {
                    this.Close();
                    return;
                }

                // ユーザー作成
                Data.User = Data.User ?? new UserEntity();
                Data.User.Id = loginWindow.UserId;
                Data.User.Name = loginWindow.UserName;
                Data.User.Role = loginWindow.UserRole;
                // From here on, every log entry carries this user id.
                App.Log.UserId = Data.User.Id;

                App.Log.I(string.Format(Properties.Resources.M0011, Properties.Resources.M4000), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

                // メインウィンドウを表示して一覧を読み込む
                this.Visibility = Visibility.Visible;
                // The lists are loaded only after the user is set, because both queries take the
                // user's role, and the business query also takes the id.
                LoadBusiness();
                LoadUser();
            }
        }

        /// <summary>
        /// ログアウトする
        /// </summary>
        private void LogOut()
        {
            // Clearing Data.User before LogOn makes LogOn show the logon dialog again; cancelling
            // it then closes the window without the exit prompt.
            App.Log.I(Properties.Resources.M2003, MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

            // 各データの初期化
            Data.User = null;
            ClearData();

            LogOn();
        }
        #endregion

        #region ビジネス一覧

        /// <summary>
        /// ビジネス一覧情報を読み込む
        /// </summary>
        private void LoadBusiness()
        {
            try
            {
                App.Log.I(string.Format(Properties.Resources.M0010, Properties.Resources.M4001), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                // The query takes the user's role and id, so the result depends on who is logged
                // on. It runs before Clear, so if it throws, the catch below leaves the previous
                // items in place.
                List<BusinessEntity> bList = Data.DB.GetBusinessList(Data.User.Role, Data.User.Id);
                App.Log.I(string.Format(Properties.Resources.M0011, Properties.Resources.M4001), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                // The list is refilled in place rather than replaced, since bindings and the sort
                // view hold this instance.
                BusinessList.Clear();
                bList.ForEach(b =>
                {
                    BusinessList.Add(b);
                });
                App.Log.D(string.Format(Properties.Resources.M2005, bList.Count), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
            }
            catch (Exception ex)
            {
                // Failures are logged and shown but not rethrown, so the command actions that call
                // this carry on normally.
                string msg = Properties.Resources.ErrMainWndBusiness_AccessDeniedBusiness;

                // システムエラー
                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
            }
        }

        /// <summary>
        /// ビジネス一覧情報作成ボタンのコマンド
        /// </summary>
        private RelayCommand onCreateBusiness = null;
        /// <summary>
        /// The second lambda is the CanExecute rule: only an administrator can create a business.
        /// </summary>
        public RelayCommand OnCreateBusiness
        {
            get
            {
                onCreateBusiness = onCreateBusiness ?? new RelayCommand(_ =>
                {
                    CreateBusinessWindow companyInfoCreateWindow = new CreateBusinessWindow()
                    {
                        Owner = this,
                    };

                    bool? result = companyInfoCreateWindow.ShowDialog();
                    // isError is a field of the dialog. The list is reloaded only when the dialog
                    // did not return false and flagged no error.
                    if (result == false || companyInfoCreateWindow.isError)
                    {
                        return;
                    }

                    // ビジネス一覧表示
                    LoadBusiness();
                }, _ =>
                {
                    return Data.User != null && Data.User.Role == UserEntity.Role_Administrator;
                });
                return onCreateBusiness;
            }
        }

        /// <summary>
        /// ビジネス一覧情報編集ボタンのコマンド
        /// </summary>
        private RelayCommand onEditBusiness = null;
        public RelayCommand OnEditBusiness
        {
            get
            {
                onEditBusiness = onEditBusiness ?? new RelayCommand(_ =>
                {
                    // Beyond CanExecute, the action rechecks authority for the selected business;
                    // for non-administrators this query can fail and show an error instead of
                    // opening the editor.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    EditBusinessWindow companyInfoCreateWindow = new EditBusinessWindow()
                    {
                        Owner = this,
                        Business = SelectedBusiness,
                    };

                    bool? result = companyInfoCreateWindow.ShowDialog();
                    if (result == false)
                    {
                        return;
                    }

                    // ビジネス一覧表示
                    LoadBusiness();
                }, _ =>
                {
                    // The command is enabled when a business is selected and any one of these
                    // holds: no user is set, the role is not Normal, or the user's Authority on
                    // this business is not Authority_Normal. For example, a Normal-role user with
                    // Authority_Normal on the selected business gets a disabled command.
                    return SelectedBusiness != null
                        && (Data.User == null
                        || Data.User.Role != UserEntity.Role_Normal
                        || SelectedBusiness.Authority != BusinessUserEntity.Authority_Normal);
                });
                return onEditBusiness;
            }
        }

        /// <summary>
        /// ビジネス一覧情報削除ボタンのコマンド
        /// </summary>
        private RelayCommand onDeleteBusiness = null;
        public RelayCommand OnDeleteBusiness
        {
            get
            {
                onDeleteBusiness = onDeleteBusiness ?? new RelayCommand(_ =>
                {
                    string errTitle = Properties.Resources.MainWndBusiness_DeleteBusinessTitle;
                    if (MyMessage.ShowConfirmMessage(errTitle, Properties.Resources.ConfirmMainWndBusiness_DeleteBusiness, this))
                    {
                        try
                        {
                            App.Log.I(string.Format(Properties.Resources.M0010, Properties.Resources.M4003), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

                            bool isError = false;

                            // The ProgressWindow runs this action. The lambda writes isError,
                            // which is read after ShowDialog returns.
                            ProgressWindow pgWindow = new ProgressWindow(Properties.Resources.Progress_DeleteBusiness, () =>
                            {
                                try
                                {
                                    // 削除前にレコードIdリストを取得する
                                    List<int> recordIds = Data.DB.GetRecordList(SelectedBusiness.Id, null).Select(x => x.Id).ToList();
                                    Data.DB.DeleteBusiness(SelectedBusiness.Id);

                                    // 操作ログを出力する
                                    string oplogComment = Properties.Resources.OperationLog_DeleteBusiness;
                                    // formName is null, so the log shows the OperationLog_Null
                                    // text in its place.
                                    App.GetCurrent().OutputOperationLog(oplogComment, SelectedBusiness.Id, recordIds, null);
                                }
                                catch (Exception ex)
                                {
                                    isError = true;
                                    string msg = Properties.Resources.ErrMainWnd_FailedGetBusiness;

                                    // システムエラー
                                    App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                                }
                            })
                            { Owner = this };
                            pgWindow.ShowDialog();
                            // An error recorded by the progress window itself is rethrown to the
                            // outer catch, which shows ErrEditBusiness_FailedUpdateDatabase.
                            // Errors caught inside the action only set isError and show
                            // ErrMainWnd_FailedGetBusiness instead.
                            if (!pgWindow.Completed && pgWindow.Error != null)
                            {
                                throw pgWindow.Error;
                            }
                            if (isError)
                            {
                                string msg = Properties.Resources.ErrMainWnd_FailedGetBusiness;
                                MyMessage.ShowErrorMessage(errTitle + Properties.Resources.Err_Title, msg, this);
                                return;
                            }

                            App.Log.I(string.Format(Properties.Resources.M2009, SelectedBusiness.Name), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

                            // Reloading after a successful delete drops the removed business from
                            // the list.
                            LoadBusiness();

                        }
                        catch (Exception ex)
                        {
                            string msg = Properties.Resources.ErrEditBusiness_FailedUpdateDatabase;

                            // システムエラー
                            App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            MyMessage.ShowErrorMessage(errTitle + Properties.Resources.Err_Title, msg, this);
                        }
                    }
                }, _ =>
                {
                    // Normal-role users never get this command. Anyone else, including the case
                    // with no user, needs a selected business whose Status is not
                    // Status_Conducting.
                    return (Data.User != null && Data.User.Role == UserEntity.Role_Normal)
                        ? false
                        : (SelectedBusiness != null && SelectedBusiness.Status != BusinessEntity.Status_Conducting);
                });
                return onDeleteBusiness;
            }
        }

        /// <summary>
        /// 書式設定ボタンのコマンド
        /// </summary>
        private RelayCommand onSettingForm = null;
        public RelayCommand OnSettingForm
        {
            get
            {
                onSettingForm = onSettingForm ?? new RelayCommand(_ =>
                {
                    // Opens the form list for the selected business, with no authority check and
                    // no reload afterwards.
                    FormListWindow window = new FormListWindow()
                    {
                        Owner = this,
                        Business = SelectedBusiness,
                    };
                    window.ShowDialog();
                }, _ =>
                {
                    return SelectedBusiness != null;
                });
                return onSettingForm;
            }
        }

        /// <summary>
        /// 表示内容編集ボタンのコマンド
        /// </summary>
        private RelayCommand onSettingDisplay = null;
        public RelayCommand OnSettingDisplay
        {
            get
            {
                onSettingDisplay = onSettingDisplay ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    EditDisplayWindow window = new EditDisplayWindow()
                    {
                        Owner = this,
                        Business = SelectedBusiness,
                    };
                    window.ShowDialog();
                }, _ =>
                {
                    // Uses the same role and authority rule as OnEditBusiness, and also requires
                    // the business to be in Status_Starting.
                    return SelectedBusiness != null
                        && (Data.User ==null
                        || Data.User.Role != UserEntity.Role_Normal
                        || SelectedBusiness.Authority != BusinessUserEntity.Authority_Normal)
                        && SelectedBusiness.Status == BusinessEntity.Status_Starting;
                });
                return onSettingDisplay;
            }
        }

        /// <summary>
        /// 出力ファイル設定ボタンのコマンド
        /// </summary>
        private RelayCommand onSettingOutputFiles = null;
        public RelayCommand OnSettingOutputFiles
        {
            get
            {
                onSettingOutputFiles = onSettingOutputFiles ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    EditOutputFilesWindow editOutputFilesWindow = new EditOutputFilesWindow()
                    {
                        Owner = this,
                        Business = SelectedBusiness,
                    };

                    // The business list is reloaded only when the dialog did not return false.
                    bool? result = editOutputFilesWindow.ShowDialog();
                    if (result == false)
                    {
                        return;
                    }

                    // ビジネス一覧表示
                    LoadBusiness();
                }, _ =>
                {
                    return SelectedBusiness != null
                        && (Data.User == null
                        || Data.User.Role != UserEntity.Role_Normal
                        || SelectedBusiness.Authority != BusinessUserEntity.Authority_Normal)
                        && SelectedBusiness.Status == BusinessEntity.Status_Starting;
                });
                return onSettingOutputFiles;
            }
        }

        /// <summary>
        /// データ管理メニューのコマンド
        /// </summary>
        private RelayCommand onDataManage = null;
        public RelayCommand OnDataManage
        {
            get
            {
                onDataManage = onDataManage ?? new RelayCommand(_ =>
                {
                }, _ =>
                {
                    // Enabled under the same role and authority rule as OnEditBusiness, with no
                    // status condition.
                    return (SelectedBusiness != null)
                        && (Data.User == null
                        || Data.User.Role != UserEntity.Role_Normal
                        || SelectedBusiness.Authority != BusinessUserEntity.Authority_Normal);
                });
                return onDataManage;
            }
        }

        /// <summary>
        /// CSV取込みメニューのコマンド
        /// </summary>
        private RelayCommand onAddCsv = null;
        public RelayCommand OnAddCsv
        {
            get
            {
                onAddCsv = onAddCsv ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    // Add = true is passed to the import window, and the business list is not
                    // reloaded afterwards.
                    CsvImportWnd csvImportWnd = new CsvImportWnd
                    {
                        Owner = this,
                        Add = true,
                        Business = SelectedBusiness
                    };

                    csvImportWnd.ShowDialog();
                }, _ =>
                {
                    // Import is allowed for any status except Status_Finished.
                    return SelectedBusiness != null
                        && SelectedBusiness.Status != BusinessEntity.Status_Finished;
                });
                return onAddCsv;
            }
        }

        /// <summary>
        /// CSV出力メニューのコマンド
        /// </summary>
        private RelayCommand onExportCsv = null;
        public RelayCommand OnExportCsv
        {
            get
            {
                onExportCsv = onExportCsv ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    try
                    {
                        // Exceptions from building or showing the export dialog are logged and
                        // shown here instead of leaving the command.
                        ExportCsv exportCsv = new ExportCsv(SelectedBusiness)
                        {
                            Owner = this
                        };
                        exportCsv.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        string errMsg = Properties.Resources.ErrOutputCsv_FailedOutputCsv;

                        App.Log.E(errMsg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, errMsg, this);
                    }
                }, _ =>
                {
                    return SelectedBusiness != null;
                });
                return onExportCsv;
            }
        }

        /// <summary>
        /// 収録データ削除メニューのコマンド
        /// </summary>
        private RelayCommand onRemoveRecord = null;
        public RelayCommand OnRemoveRecord
        {
            get
            {
                onRemoveRecord = onRemoveRecord ?? new RelayCommand(_ =>
                {
                    if (!App.GetCurrent().CheckBusinessAuthority(this, SelectedBusiness.Id))
                    {
                        return;
                    }

                    if (MyMessage.ShowConfirmMessage(Properties.Resources.DeleteRecord_Title, Properties.Resources.ConfirmMainWndBusiness_DeleteRecord, this))
                    {
                        try
                        {
                            int recordCount = 0;
                            bool isError = false;
                            ProgressWindow pgWindow = new ProgressWindow(Properties.Resources.Progress_DeletingRecord, () =>
                            {
                                try
                                {
                                    // DeleteRecord returns the ids it removed: their count goes
                                    // into the completion log and the ids into the operation log.
                                    List<int> recordList = Data.DB.DeleteRecord(SelectedBusiness.Id);

                                    recordCount = recordList.Count;

                                    // 操作ログを出力する
                                    string oplogComment = Properties.Resources.OperationLog_RemoveRecord;
                                    App.GetCurrent().OutputOperationLog(oplogComment, SelectedBusiness.Id, recordList, null);
                                }
                                catch (Exception ex)
                                {
                                    isError = true;
                                    string msg = Properties.Resources.ErrMainWnd_FailedGetBusiness;

                                    // システムエラー
                                    App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                                }
                            })
                            { Owner = this };
                            pgWindow.ShowDialog();
                            if (!pgWindow.Completed && pgWindow.Error != null)
                            {
                                throw pgWindow.Error;
                            }
                            if (isError)
                            {
                                string msg = Properties.Resources.ErrMainWnd_FailedGetBusiness;
                                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                                return;
                            }

                            App.Log.I(string.Format(Properties.Resources.M2010, recordCount, SelectedBusiness.Name), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                        }
                        catch (Exception ex)
                        {
                            string msg = Properties.Resources.ErrImportCsvWnd_FailedDeleteRecord;

                            // システムエラー
                            App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                        }
                    }
                }, _ =>
                {
                    // Allowed only for a business in Status_Starting; the authority check is done
                    // in the action.
                    return SelectedBusiness != null && SelectedBusiness.Status == BusinessEntity.Status_Starting;
                });
                return onRemoveRecord;
            }
        }

        /// <summary>
        /// 表示内容編集メニューのコマンド
        /// </summary>
        private RelayCommand onDisplayItemEdit = null;
        public RelayCommand OnDisplayItemEdit
        {
            get
            {
                onDisplayItemEdit = onDisplayItemEdit ?? new RelayCommand(_ =>
                {
                }, _ =>
                {
                    // This CanExecute has a side effect: each time WPF queries it, it sets the
                    // visibility of the display-item submenu. It always returns true. With no user
                    // logged in, or a non-administrator with no business selected, it is hidden.
                    if (Data.User != null && Data.User.Role == UserEntity.Role_Administrator)
                    {
                        EditDisplayItem.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // IsBusinessAutority is called on every CanExecute evaluation for a
                        // non-administrator with a selected business.
                        if (Data.User != null && SelectedBusiness != null && Data.DB.IsBusinessAutority(Data.User.Id, SelectedBusiness.Id))
                        {
                            EditDisplayItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            EditDisplayItem.Visibility = Visibility.Collapsed;
                        }
                    }
                    return true;
                });
                return onDisplayItemEdit;
            }
        }

        /// <summary>
        /// 表示内容エクスポートメニューのコマンド
        /// </summary>
        private RelayCommand onExportDisplayItemCsv = null;
        public RelayCommand OnExportDisplayItemCsv
        {
            get
            {
                onExportDisplayItemCsv = onExportDisplayItemCsv ?? new RelayCommand(_ =>
                {
                    string path = null;
                    bool isError;
                    string msg = Properties.Resources.ErrOutputCsv_FailedOutputCsv;
                    string title = Properties.Resources.MainWndBusiness_ExportDisplayItemCsvTitle;

                    try
                    {
                        // The name comes from a resource format filled with the business name and
                        // then adjusted by FileUtil.GetValidFileName. An empty path from the save
                        // dialog means the user cancelled.
                        string filename = string.Format(Properties.Resources.MainWndBusiness_ExportDisplayItemCsvFileName, SelectedBusiness.Name);
                        filename = FileUtil.GetValidFileName(filename);

                        path = FileController.SaveCsvDialog(filename, title);
                        if (string.IsNullOrEmpty(path))
                        {
                            return;
                        }

                        isError = false;
                        ProgressWindow pgWindow = new ProgressWindow(Properties.Resources.Progress_ExportDisplayItemCsv, () =>
                        {
                            try
                            {
                                List<ElementEntity> elementList = Data.DB.GetElementList(SelectedBusiness.Id);

                                // SetElementData(elementList, false, true) loads the elements into
                                // the controller, and WriteFile then writes them to the chosen
                                // path.
                                CsvController csvCtrl = new CsvController();
                                //出力データセット
                                csvCtrl.SetElementData(elementList, false, true);
                                //出力処理
                                csvCtrl.WriteFile(path);
                                App.Log.I(string.Format(Properties.Resources.M2029, SelectedBusiness.Name), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                            }
                            catch (Exception ex)
                            {
                                isError = true;
                                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            }
                        })
                        { Owner = this };
                        pgWindow.ShowDialog();
                        // Both an error the progress window recorded and one caught inside the
                        // action end with the same msg shown to the user.
                        if (!pgWindow.Completed && pgWindow.Error != null)
                        {
                            throw pgWindow.Error;
                        }
                        if (isError)
                        {
                            MyMessage.ShowErrorMessage(title + Properties.Resources.Err_Title, msg, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(title + Properties.Resources.Err_Title, msg, this);
                    }
                }, _ =>
                {
                    return SelectedBusiness != null;
                });
                return onExportDisplayItemCsv;
            }
        }

        /// <summary>
        /// 表示内容インポートメニューのコマンド
        /// </summary>
        private RelayCommand onImportDisplayItemCsv = null;
        public RelayCommand OnImportDisplayItemCsv
        {
            get
            {
                onImportDisplayItemCsv = onImportDisplayItemCsv ?? new RelayCommand(_ =>
                {
                    string msg = Properties.Resources.ErrMainWnd_FailedUpdateDisplayItem;
                    string title = Properties.Resources.MainWndBusiness_ImportDisplayItemCsvTitle;

                    try
                    {
                        string path = FileController.OpenCsvDialog(title);
                        // An empty path means the open dialog was cancelled, and nothing is
                        // changed.
                        if (string.IsNullOrEmpty(path))
                        {
                            return;
                        }

                        bool isError = false;
                        // isOcrError separates a failed post-processing run from a failed import;
                        // it only changes the message shown at the end.
                        bool isOcrError = false;
                        ProgressWindow pgWindow = new ProgressWindow(Properties.Resources.Progress_ImportDisplayItemCsv, () =>
                        {
                            try
                            {
                                // CSVファイルから項目情報作成処理
                                CsvController csvCtrl = new CsvController();
                                csvCtrl.ReadFile(path);
                                // GetElementData(true) builds the element list from the file just
                                // read. The duplicate-name check that follows throws, skipping
                                // everything else and landing in the catch with isError set.
                                List<ElementEntity> csvElements = csvCtrl.GetElementData(true);

                                // 同一項目名チェック
                                CheckSameElement(csvElements);

                                // DB elements are matched to CSV elements by Id, and each match is
                                // removed from this list. Whatever remains at the end is missing
                                // from the CSV and becomes the delete list.
                                List<ElementEntity> dbElements = Data.DB.GetElementList(SelectedBusiness.Id);

                                List<ElementEntity> addList = new List<ElementEntity>();
                                List<ElementEntity> editList = new List<ElementEntity>();
                                List<ElementEntity> deleteList = new List<ElementEntity>();
                                List<ElementEntity> errList = new List<ElementEntity>();
                                List<ElementEntity> sameList = new List<ElementEntity>();
                                // Example: DB ids 1, 2, 3 and CSV rows 1 (unchanged), 2 (renamed)
                                // and -1. Row 1 goes to sameList, 2 to editList, and -1 to addList
                                // after CheckAddElement, while 3 remains for deleteList. A CSV id
                                // such as 7 with no DB match also goes through CheckAddElement,
                                // which rejects any Id of 0 or more.
                                foreach (ElementEntity csvElement in csvElements)
                                {
                                    ElementEntity dbElement = dbElements.Find(e => e.Id == csvElement.Id);
                                    if (dbElement == null)
                                    {
                                        if (CheckAddElement(csvElement))
                                        {
                                            addList.Add(csvElement);
                                        }
                                        else
                                        {
                                            errList.Add(csvElement);
                                        }
                                    }
                                    else
                                    {
                                        // Codes: -1 error, 0 unchanged, 1 changed. An unchanged
                                        // element can have its SubElements emptied by this check.
                                        int ret = CheckUpdateElement(csvElement, dbElement);
                                        if (ret == 1)
                                        {
                                            editList.Add(csvElement);
                                        }
                                        else if (ret == 0)
                                        {
                                            sameList.Add(csvElement);
                                        }
                                        else
                                        {
                                            errList.Add(csvElement);
                                        }
                                        dbElements.Remove(dbElement); // 比較済みの項目を除外

                                    }
                                }
                                deleteList = dbElements;
                                // One invalid row blocks the whole import: with any entry in
                                // errList, nothing is written to the database. Each bad row has
                                // already been logged by the check that rejected it.
                                if (0 < errList.Count)
                                {
                                    isError = true;
                                }
                                else
                                {
                                    // The record ids for the elements about to be deleted are
                                    // collected before EditElement, so the second operation log
                                    // can list them.
                                    List<int> beforeIds = Data.DB.GetRecordIds(deleteList.Select(e => e.Id).ToList());

                                    // 項目情報更新
                                    Data.DB.EditElement(SelectedBusiness.Id, addList, editList, deleteList);

                                    // 表示内容編集操作ログ
                                    string eComment = Properties.Resources.OperationLog_EditDisplayItem;
                                    // The first operation log always runs with no record ids. A
                                    // second one, carrying the ids collected above, follows only
                                    // when elements were deleted.
                                    App.GetCurrent().OutputOperationLog(eComment, SelectedBusiness.Id, null, null);

                                    if (0 < deleteList.Count)
                                    {
                                        // 項目削除操作ログ
                                        eComment = Properties.Resources.OperationLog_EditRecord;
                                        App.GetCurrent().OutputOperationLog(eComment, SelectedBusiness.Id, beforeIds, null);
                                    }
                                    App.Log.I(string.Format(Properties.Resources.M2030, SelectedBusiness.Name), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));

                                    // Post-processing runs only after the database update
                                    // succeeded. Its failure does not undo the update; it only
                                    // sets both flags.
                                    if (!ExecuteOcrCsv())
                                    {
                                        isError = isOcrError = true;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                isError = true;
                                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            }
                        })
                        { Owner = this };
                        pgWindow.ShowDialog();
                        if (!pgWindow.Completed && pgWindow.Error != null)
                        {
                            throw pgWindow.Error;
                        }
                        if (isError)
                        {
                            // The OCR-specific message replaces the generic one only when
                            // post-processing was what failed.
                            msg = isOcrError ? Properties.Resources.ErrMainWnd_FailedOcrCsv : msg;
                            MyMessage.ShowErrorMessage(title + Properties.Resources.Err_Title, msg, this);
                        }
                        else
                        {
                            MyMessage.ShowInfoMessage(title + Properties.Resources.Success_Title, Properties.Resources.MainWndBusiness_SuccessImportDisplayItem, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(title + Properties.Resources.Err_Title, msg, this);
                    }
                }, _ =>
                {
                    // Import is allowed only for a business in Status_Starting.
                    return SelectedBusiness != null && SelectedBusiness.Status == BusinessEntity.Status_Starting;
                });
                return onImportDisplayItemCsv;
            }
        }

        /// <summary>
        /// 表示項目情報の同一項目名チェックを行う
        /// 同一項目名がある場合、エラーログを出力して例外を送出する
        /// </summary>
        /// <param name="csvElements">項目情報の表示配列</param>
        private void CheckSameElement(List<ElementEntity> csvElements)
        {
            // 表示項目情報の項目名毎にチェックを行う
            foreach (var s in csvElements.Select((val, i) => { return new { val, i }; }))
            {
                // Each element is compared only with the ones after it, and the last element
                // searches an empty range, which FindIndex allows. Both names are lowercased with
                // the current culture, so "Date" and "date" collide.
                int startIndex = s.i + 1;
                string lowerName = s.val.Name.ToLower();

                int foundIndex = csvElements.FindIndex(startIndex, e => e.Name.ToLower().Equals(lowerName));
                if (0 <= foundIndex)
                {
                    string msg = Properties.Resources.M2034;
                    // Example: names Date, Name, date. At index 0 the search from 1 finds index 2,
                    // so that later duplicate is logged and the exception thrown; the first
                    // duplicate found ends the check.
                    OutputElementErrorLog(msg, csvElements[foundIndex]);
                    // This is a plain Exception carrying the resource text; the import's catch
                    // logs it again and shows its generic message.
                    throw new Exception(msg);
                }
            }
        }

        /// <summary>
        /// 追加の表示項目情報チェックを行う
        /// チェックエラーの場合、falseを返却する
        /// </summary>
        /// <param name="csvElement">CSVの表示項目情報</param>
        /// <returns>true:処理成功、false:処理失敗</returns>
        private bool CheckAddElement(ElementEntity csvElement)
        {
            // A CSV row that matched no DB element is accepted as new only when its Id is
            // negative; an Id of 0 or more fails here.
            if (0 <= csvElement.Id)
            {
                OutputElementErrorLog(Properties.Resources.M2035, csvElement); // 項目IDが数値ではありません。
                return false;
            }

            if (string.IsNullOrEmpty(csvElement.Name))
            {
                OutputElementErrorLog(Properties.Resources.M2036, csvElement); // 項目名が設定されていません。
                return false;
            }

            // 表示項目情報の型の判定
            int etype = csvElement.Type;
            // Only these five types are accepted for a new element.
            if (etype != ElementEntity.Type_FreeText
                && etype != ElementEntity.Type_OneNumeric
                && etype != ElementEntity.Type_Selection
                && etype !=ElementEntity.Type_DivideText
                && etype != ElementEntity.Type_Barcode)
            {
                OutputElementErrorLog(Properties.Resources.M2037, csvElement); // 項目型が設定されていません。
                return false;
            }

            // Names with leading or trailing whitespace also fail: "Total " has length 6 but 5
            // after Trim.
            if (MyRegex.IsUnavailableCharListForElement(csvElement.Name) || 
                csvElement.Name.Length != csvElement.Name.Trim().Length)
            {
                OutputElementErrorLog(Properties.Resources.M2055, csvElement); // 項目名に使用可能な文字では無い文字が入っています
                return false;
            }

            // Selection and DivideText both need at least one sub element; only Selection also
            // checks Min and Max.
            if (etype == ElementEntity.Type_Selection || etype == ElementEntity.Type_DivideText)
            {
                int subCount = csvElement.SubElements.Count;
                int min = csvElement.Min;
                int max = csvElement.Max;
                if (subCount <= 0)
                {
                    OutputElementErrorLog(Properties.Resources.M2038, csvElement); // バリエーションが設定されていません。
                    return false;
                }
                if(etype == ElementEntity.Type_Selection)
                {
                    // Example: with 3 sub elements, Min 1 and Max 4 fails on Max. Min 2 and Max 1
                    // passes both bound checks but then fails on max < min.
                    if (min < 0 || subCount < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2039, csvElement); // 選択する数（最小値）が正しくありません。
                        return false;
                    }
                    if (max < 0 || subCount < max)
                    {
                        OutputElementErrorLog(Properties.Resources.M2040, csvElement); // 選択する数（最大値）が正しくありません。
                        return false;
                    }
                    if (max < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2041, csvElement); // 選択する数の最大値より、最小値の方が大きく設定されています。
                        return false;
                    }
                }

                // Each sub element name must be non-empty and follow the same character and
                // whitespace rules as the element name.
                foreach (SubElementEntity sub in csvElement.SubElements)
                {
                    if (string.IsNullOrEmpty(sub.Name) || MyRegex.IsUnavailableCharListForElement(sub.Name) || sub.Name.Length != sub.Name.Trim().Length)
                    {
                        OutputElementErrorLog(Properties.Resources.M2056, csvElement); // バリエーションに使用可能な文字では無い文字が入っている
                        return false;
                    }
                }

                // This equality is exact and case-sensitive, unlike the name check in
                // CheckSameElement.
                if(0 < csvElement.SubElements.Where(s => s.Name == csvElement.Name).Count())
                {
                    OutputElementErrorLog(Properties.Resources.M2057, csvElement); // バリエーションに表示項目名と同一の名前があります。
                    return false;
                }

                // Distinct uses default string equality, so "A" and "a" count as different names,
                // while two "A" entries make the counts differ.
                if(subCount != csvElement.SubElements.Select(s => s.Name).Distinct().Count())
                {
                    OutputElementErrorLog(Properties.Resources.M2058, csvElement); // バリエーションに同一の名前がある
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// CSVの項目情報とDBに登録されている項目情報の比較チェックを行う
        /// チェックエラーの場合、-1を返却する
        /// </summary>
        /// <param name="csvElement">CSVの表示項目情報</param>
        /// <param name="dbElement">DBの表示項目情報</param>
        /// <returns>-1:エラー、0:同一、1:表示項目情報更新</returns>
        private int CheckUpdateElement(ElementEntity csvElement, ElementEntity dbElement)
        {
            // Returns -1 for invalid (already logged), 0 for the same as the DB, and 1 for
            // changed. The checks before the sub element comparison mirror CheckAddElement, except
            // that the type must equal the DB type instead of belonging to the allowed list.
            int updated = 0; // 0:同一、1:表示項目情報更新
            if (string.IsNullOrEmpty(csvElement.Name))
            {
                OutputElementErrorLog(Properties.Resources.M2036, csvElement); // 項目名が設定されていません。
                return -1;
            }

            // Changing the type of an existing element is rejected.
            if (csvElement.Type != dbElement.Type)
            {
                OutputElementErrorLog(Properties.Resources.M2042, csvElement); // 項目型が不正です。
                return -1;
            }

            if (MyRegex.IsUnavailableCharListForElement(csvElement.Name) || 
                csvElement.Name.Length != csvElement.Name.Trim().Length)
            {
                OutputElementErrorLog(Properties.Resources.M2055, csvElement); // 項目名に使用可能な文字では無い文字が入っています
                return -1;
            }

            int etype = csvElement.Type;
            if (etype == ElementEntity.Type_Selection || etype == ElementEntity.Type_DivideText)
            {
                int subCount = csvElement.SubElements.Count;
                int min = csvElement.Min;
                int max = csvElement.Max;
                if (subCount <= 0)
                {
                    OutputElementErrorLog(Properties.Resources.M2038, csvElement); // バリエーションが設定されていません。
                    return -1;
                }

                if (etype == ElementEntity.Type_Selection)
                {
                    if (min < 0 || subCount < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2039, csvElement); // 選択する数（最小値）が正しくありません。
                        return -1;
                    }
                    if (max < 0 || subCount < max)
                    {
                        OutputElementErrorLog(Properties.Resources.M2040, csvElement); // 選択する数（最大値）が正しくありません。
                        return -1;
                    }
                    if (max < min)
                    {
                        OutputElementErrorLog(Properties.Resources.M2041, csvElement); // 選択する数の最大値より、最小値の方が大きく設定されています。
                        return -1;
                    }
                }

                // バリエーション名のチェック
                foreach (SubElementEntity sub in csvElement.SubElements)
                {
                    if (string.IsNullOrEmpty(sub.Name) || MyRegex.IsUnavailableCharListForElement(sub.Name) || sub.Name.Length != sub.Name.Trim().Length)
                    {
                        OutputElementErrorLog(Properties.Resources.M2056, csvElement); // バリエーションに使用可能な文字では無い文字が入っている
                        return -1;
                    }
                }

                if (0 < csvElement.SubElements.Where(s => s.Name == csvElement.Name).Count())
                {
                    OutputElementErrorLog(Properties.Resources.M2057, csvElement); // バリエーションに表示項目名と同一の名前があります。
                    return -1;
                }

                if (subCount != csvElement.SubElements.Select(s => s.Name).Distinct().Count())
                {
                    OutputElementErrorLog(Properties.Resources.M2058, csvElement); // バリエーションに同一の名前がある
                    return -1;
                }


                //DBからバリエーション情報取得
                List<SubElementEntity> dbSubList = Data.DB.GetSubElement(dbElement.Id);

                // Example: CSV A, B against DB A, C differs at index 1, so updated becomes 1. CSV
                // A, B, C against DB A, B differs in count. The same names in a different order
                // also count as a change.
                if (csvElement.SubElements.Count == dbSubList.Count)
                {
                    for (int i = 0; i < csvElement.SubElements.Count; i++)
                    {
                        if (csvElement.SubElements[i].Name != dbSubList[i].Name)
                        {
                            updated = 1;
                            break;
                        }
                    }
                }
                else
                {
                    updated = 1;
                }

                if (updated == 1)
                {
                    // バリエーションデータにデータが入力されている場合エラー
                    List<int> subIds = dbElement.SubElements.Select(se => se.Id).ToList();
                    // A changed sub element list is refused when isElementData returns true for
                    // the ids taken from dbElement.SubElements.
                    if (Data.DB.isElementData(subIds))
                    {
                        OutputElementErrorLog(Properties.Resources.M2043, csvElement);
                        return -1;
                    }
                }
                else
                {
                    updated = 0;
                    // With unchanged sub elements the CSV list is emptied, so if other fields
                    // changed, the element goes into editList without sub elements.
                    csvElement.SubElements.Clear();
                }
            }

            // A difference in Name or Order makes it an update even when the sub elements matched.
            if (csvElement.Name != dbElement.Name || csvElement.Order != dbElement.Order)
            {
                updated = 1;
            }

            if (etype == ElementEntity.Type_Selection)
            {
                // Min and Max are compared only for Selection elements.
                if (csvElement.Min != dbElement.Min || csvElement.Max != dbElement.Max)
                {
                    updated = 1;
                }
            }

            return updated;
        }

        /// <summary>
        /// ElementEntityのチェックエラーをログに出力する
        /// </summary>
        /// <param name="msg">エラー表示用の文章</param>
        /// <param name="csvElement">エラーを出している項目</param>
        private void OutputElementErrorLog(string msg, ElementEntity csvElement)
        {
            // Rows with a negative Id are shown with the M2044 text instead of a number. The
            // message combines the check's text with the row's Order, that id and the name.
            string eid = (0 <= csvElement.Id) ? csvElement.Id.ToString() : Properties.Resources.M2044; // 新規作成
            msg = string.Format(Properties.Resources.M2033, msg, csvElement.Order, eid, csvElement.Name);
            // Frame 1 is the check method that called this, and it is used as the log component.
            StackFrame sf = new StackFrame(1);
            App.Log.E(msg, MyLogger.GetComponent(sf.GetMethod()), null);
        }

        /// <summary>
        /// CSVの標準化処理を実行する
        /// </summary>
        /// <returns>標準化処理結果</returns>
        private bool ExecuteOcrCsv()
        {
            bool ret = false;
            try
            {
                Process cmd = new Process();
                // The program path comes from Settings.Default.OcrCsvTool, resolved through
                // FileUtil.GetFullPath.
                cmd.StartInfo.FileName = FileUtil.GetFullPath(Settings.Default.OcrCsvTool);

                StringBuilder sb = new StringBuilder();
                // The command line is -b with the business id, followed by -c, -u and -h, each
                // value in double quotes. These hold this method's log component, the user id
                // passed through EscapeArgument, and the logger's client IPv4 address.
                sb.AppendFormat("-b {0}", SelectedBusiness.Id);
                sb.AppendFormat(" -c \"{0}\"", MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                sb.AppendFormat(" -u \"{0}\"", EscapeArgument(Data.User.Id));
                sb.AppendFormat(" -h \"{0}\"", App.Log.ClientHostIp);

                cmd.StartInfo.Arguments = sb.ToString();
                // With UseShellExecute false the file is started directly as a process rather than
                // through the shell.
                cmd.StartInfo.UseShellExecute = false;
                cmd.Start();
                // Blocks until the tool exits; it is called from inside the import's progress
                // action.
                cmd.WaitForExit();
                int exitCode = cmd.ExitCode;
                cmd.Close();

                if (exitCode != 0)
                {
                    // A non-zero exit becomes an exception with the code in hex, for example 255
                    // gives 0xFF. The catch below turns it into a false return instead of a throw.
                    throw new Exception(Properties.Resources.M1005 + "0x" + exitCode.ToString("X"));
                }

                ret = true;

                App.Log.I(string.Format(Properties.Resources.M2032, SelectedBusiness.Name), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
            }
            catch (Exception ex)
            {
                App.Log.E(Properties.Resources.ErrMainWnd_FailedOcrCsv, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
            }

            return ret;
        }

        /// <summary>
        /// 引用符で囲むコマンドライン引数用に文字列をエスケープする
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // Backslashes directly before a double quote are doubled, and the quote gets its own
            // backslash so the argument parser reads it as a literal: a\"b becomes a\\\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote the caller
            // adds: dir\ becomes dir\\.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        private void OnBusinessListViewLoaded(object sender, RoutedEventArgs e)
        {
            ListView view = sender as ListView;
            if (view == null)
            {
                return;
            }

            GridView gridView = view.View as GridView;
            if (gridView == null)
            {
                return;
            }

            // Walks the template: from the ListView to its first visual child, then to that
            // child's ScrollViewer and the ItemsPresenter inside, whose ActualWidth excludes the
            // vertical scrollbar. A missing step leaves the column widths unchanged.
            if (VisualTreeHelper.GetChildrenCount(view) <= 0)
            {
                return;
            }

            FrameworkElement border = VisualTreeHelper.GetChild(view, 0) as FrameworkElement;
            if (border == null)
            {
                return;
            }

            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            ItemsPresenter itemView = scrollViewer.Content as ItemsPresenter;
            double width = itemView.ActualWidth;
            // Zero or NaN also stops here, since !(0 < width) is true for both.
            if (!(0 < width))
            {
                return;
            }

            // スクロールバーを除いたリストの描画幅からカラム幅を決定する
            // 1:4:1:1
            double col_div = width / 7d;

            // Example: 700 pixels gives 100, 400, 100 and 100 for the four columns.
            gridView.Columns[0].Width = col_div * 1d;
            gridView.Columns[1].Width = col_div * 4d;
            gridView.Columns[2].Width = col_div * 1d;
            gridView.Columns[3].Width = col_div * 1d;
        }

        private RelayCommand sortBusinessColumn = null;
        public RelayCommand SortBusinessColumn
        {
            get
            {
                if (sortBusinessColumn == null)
                {
                    // The view is fetched once, when the command is first requested, and captured
                    // by the lambda; the parameter h is the name of the property to sort by.
                    ICollectionView view = CollectionViewSource.GetDefaultView(BusinessList);
                    sortBusinessColumn = sortBusinessColumn ?? new RelayCommand(h =>
                    {
                        SortDescription asc = new SortDescription(h as string, ListSortDirection.Ascending);
                        SortDescription desc = new SortDescription(h as string, ListSortDirection.Descending);

                        // The cycle works like this: with no sort yet, descending is applied. An
                        // ascending sort on this property becomes descending, and anything else,
                        // including a sort on another property, becomes ascending. Clicking one
                        // header repeatedly therefore alternates descending, ascending,
                        // descending.
                        if (view.SortDescriptions.Count <= 0)
                        {
                            view.SortDescriptions.Add(desc);
                        }
                        else if (view.SortDescriptions[0] == asc)
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(desc);
                        }
                        else
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(asc);
                        }

                        // When live sorting is available, the property is added to
                        // LiveSortingProperties so later value changes re-sort the items;
                        // otherwise the view is refreshed once.
                        ICollectionViewLiveShaping viewLive = view as ICollectionViewLiveShaping;
                        if (viewLive == null || !viewLive.CanChangeLiveSorting)
                        {
                            view.Refresh();
                            return;
                        }
                        viewLive.LiveSortingProperties.Add(h as string);
                        viewLive.IsLiveSorting = true;
                    });
                }

                return sortBusinessColumn;
            }
        }

        /// <summary>
        /// TextBox 部分的に選択されるのを防ぐ
        /// </summary>
        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null)
            {
                return;
            }

            // The first click only focuses the box and swallows the event, so the select-all from
            // OnGotFocus is not undone by caret placement; later clicks behave normally.
            if (!box.IsFocused)
            {
                box.Focus();
                e.Handled = true;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null)
            {
                return;
            }

            box.SelectAll();
        }
        #endregion

        #region ユーザー一覧

        /// <summary>
        /// ユーザー一覧情報を読み込む
        /// </summary>
        private void LoadUser()
        {
            try
            {
                // Only the role is passed to the query. As in LoadBusiness, the fetch runs before
                // Clear, so a failure keeps the old list.
                List<UserEntity> uList = Data.DB.GetUserList(Data.User.Role);
                UserList.Clear();
                uList.ForEach(u =>
                {
                    UserList.Add(u);
                });
                App.Log.D(string.Format(Properties.Resources.M2006, uList.Count), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
            }
            catch (Exception ex)
            {
                string msg = Properties.Resources.ErrUserListView_AccessDeniedUser;

                // システムエラー
                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
            }
        }

        private RelayCommand onSearchUser = null;
        public RelayCommand OnSearchUser
        {
            get
            {
                onSearchUser = onSearchUser ?? new RelayCommand(_ =>
                {
                    ICollectionView view = CollectionViewSource.GetDefaultView(UserList);
                    if (view != null)
                    {
                        // An empty search removes the filter.
                        if (string.IsNullOrEmpty(SearchText))
                        {
                            view.Filter = null;
                        }
                        else
                        {
                            view.Filter = (user) =>
                            {
                                UserEntity entity = user as UserEntity;
                                // Keeps users whose Id or Name contains SearchText.
                                // IndexOf(string) is case- and culture-sensitive, so "abc" matches
                                // "xabc" but not "ABC".
                                return (0 <= entity.Id.IndexOf(SearchText) || 0 <= entity.Name.IndexOf(SearchText));

                            };
                        }
                    }
                });
                return onSearchUser;
            }
        }

        private void OnUserListViewLoaded(object sender, RoutedEventArgs e)
        {
            ListView view = sender as ListView;
            if (view == null)
            {
                return;
            }

            GridView gridView = view.View as GridView;
            if (gridView == null)
            {
                return;
            }

            if (VisualTreeHelper.GetChildrenCount(view) <= 0)
            {
                return;
            }

            FrameworkElement border = VisualTreeHelper.GetChild(view, 0) as FrameworkElement;
            if (border == null)
            {
                return;
            }

            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            ItemsPresenter itemView = scrollViewer.Content as ItemsPresenter;
            // スクロールバーを除いたリストの描画幅からカラム幅を決定する
            double width = itemView.ActualWidth - gridView.Columns[0].ActualWidth;
            if (!(0 < width))
            {
                return;
            }

            //ユーザーID：氏名：パスワード＝2：3：2
            double col_div = width / 7d;

            gridView.Columns[1].Width = col_div * 2d;
            gridView.Columns[2].Width = col_div * 3d;
            gridView.Columns[3].Width = col_div * 2d;
        }
        /// <summary>
        /// ヘッダーチェックボックスクリック時全チェック変更処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectAllUser(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                // An indeterminate header (IsChecked null) changes nothing. Otherwise every user,
                // including those hidden by the search filter, takes the header's state.
                if (cb.IsChecked != null)
                {
                    foreach (UserEntity user in UserList)
                    {
                        user.Selected = (bool)cb.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// リスト項目のクリック処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUserListItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem lbm = sender as ListBoxItem;
            // Clicks on an already selected item fall through to normal handling.
            if (lbm == null || lbm.IsSelected)
            {
                return;
            }
            UserEntity user = lbm.Content as UserEntity;
            if (user == null)
            {
                return;
            }
            // Clicking an unselected row toggles its Selected flag instead of selecting the row,
            // because the event is marked handled below before the ListView acts on it.
            user.Selected = !user.Selected;

            e.Handled = true; // 次の処理を阻止

            // ヘッダーチェックボックス表示更新
            CheckBox cb = FindUid(UserListView, "UserCheckAll") as CheckBox;
            if (cb != null)
            {
                // The header box is only ever cleared here, when fewer than all users are ticked;
                // ticking the last user does not set it.
                if (UserList.Where(u => u.Selected).Count() < UserList.Count)
                {
                    cb.IsChecked = false;
                }
            }
        }


        private RelayCommand sortUserColumn = null;
        public RelayCommand SortUserColumn
        {
            get
            {
                if (sortUserColumn == null)
                {
                    // Uses the same toggle cycle as SortBusinessColumn, on the user list's default
                    // view.
                    ICollectionView view = CollectionViewSource.GetDefaultView(UserList);
                    sortUserColumn = sortUserColumn ?? new RelayCommand(h =>
                    {
                        SortDescription asc = new SortDescription(h as string, ListSortDirection.Ascending);
                        SortDescription desc = new SortDescription(h as string, ListSortDirection.Descending);

                        if (view.SortDescriptions.Count <= 0)
                        {
                            view.SortDescriptions.Add(desc);
                        }
                        else if (view.SortDescriptions[0] == asc)
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(desc);
                        }
                        else
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(asc);
                        }

                        ICollectionViewLiveShaping viewLive = view as ICollectionViewLiveShaping;
                        if (viewLive == null || !viewLive.CanChangeLiveSorting)
                        {
                            view.Refresh();
                            return;
                        }
                        viewLive.LiveSortingProperties.Add(h as string);
                        viewLive.IsLiveSorting = true;
                    });
                }

                return sortUserColumn;
            }
        }


        /// <summary>
        /// UidからUidのUIEelmentを取得する
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        private static UIElement FindUid(UIElement parent, string uid)
        {
            //子要素数の取得       
            int count = VisualTreeHelper.GetChildrenCount(parent);
            // A depth-first search in visual tree order that returns the first element whose Uid
            // matches; only UIElement children are followed.
            if (count == 0)
                return null;
            for (int i = 0; i < count; i++)
            {
                //子要素を取得します。
                UIElement child = VisualTreeHelper.GetChild(parent, i) as UIElement;
                if (child != null)
                {
                    if (child.Uid == uid)
                        return child;
                    child = FindUid(child, uid);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }

        private RelayCommand onCreateUser = null;
        public RelayCommand OnCreateUser
        {
            get
            {
                onCreateUser = onCreateUser ?? new RelayCommand(_ =>
                {
                    EditUserWindow editUserWindow = new EditUserWindow()
                    {
                        Owner = this,
                    };
                    bool? result = editUserWindow.ShowDialog();
                    if (result == false)
                    {
                        return;
                    }

                    // The user list is reloaded unless the dialog returned false.
                    LoadUser();
                }, _ =>
                {
                    return Data.User != null && Data.User.Role == UserEntity.Role_Administrator;
                });
                return onCreateUser;
            }
        }

        private RelayCommand onEditUser = null;
        public RelayCommand OnEditUser
        {
            get
            {
                onEditUser = onEditUser ?? new RelayCommand(_ =>
                {
                    // The enum value BusinessAuthority.ManageDB is passed as the business id;
                    // administrators pass without a lookup.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, (int)BusinessAuthority.ManageDB))
                    {
                        return;
                    }

                    // CanExecute requires exactly one ticked user, so FirstOrDefault picks that
                    // user.
                    UserEntity user = UserList.Where(u => u.Selected).FirstOrDefault();
                    EditUserWindow editUserWindow = new EditUserWindow()
                    {
                        Owner = this,
                        User = user,
                        Edit = true,
                    };
                    bool? result = editUserWindow.ShowDialog();
                    if (result == false || editUserWindow.isError)
                    {
                        return;
                    }

                    LoadUser();
                }, _ =>
                {
                    if (Data.User != null && Data.User.Role == UserEntity.Role_Normal)
                    {
                        // 編集しているユーザーが業務管理者かどうか
                        bool isBusinessManager = BusinessList.Any(i => i.Authority.Equals(BusinessUserEntity.Authority_BusinessManager));
                        if (!isBusinessManager)
                        {
                            return false;
                        }
                    }

                    // チェックされているものが1件だけの場合のみ編集可能
                    return UserList.Where(u => u.Selected).Count() == 1;
                });
                return onEditUser;
            }
        }

        private RelayCommand onDeleteUser = null;
        public RelayCommand OnDeleteUser
        {
            get
            {
                onDeleteUser = onDeleteUser ?? new RelayCommand(_ =>
                {
                    //削除
                    List<UserEntity> userEntityList = UserList.Where(u => u.Selected).ToList();

                    //表示中リスト抜き出し
                    List<UserEntity> ulvItems = new List<UserEntity>();
                    // UserListView.Items reflects the search filter, so this collects only the
                    // ticked users currently shown.
                    foreach (UserEntity ue in UserListView.Items)
                    {
                        if (ue.Selected)
                        {
                            ulvItems.Add(ue);
                        }
                    }

                    //削除対象数比較してメッセージ内容変更
                    string msg;
                    // When some ticked users are hidden by the filter, the confirmation uses the
                    // message that mentions hidden users. Every ticked user, shown or hidden, is
                    // deleted.
                    if (userEntityList.Count != ulvItems.Count)
                    {
                        msg = Properties.Resources.ConfirmMainWndUser_DeleteUserIncHide;
                    }
                    else
                    {
                        msg = Properties.Resources.ConfirmMainWndUser_DeleteUser;
                    }

                    string title = Properties.Resources.MainWndUser_DeleteUserTitle;

                    if (MyMessage.ShowConfirmMessage(title, msg, this))
                    {
                        try
                        {
                            // All users are deleted in one call; the per-user logs and the reload
                            // follow only if it did not throw.
                            Data.DB.DeleteUser(userEntityList);

                            foreach (UserEntity user in userEntityList)
                            {
                                App.Log.I(string.Format(Properties.Resources.M2015, user.Id), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
                            }
                            LoadUser();
                        }
                        catch (Exception ex)
                        {
                            msg = Properties.Resources.ErrEditUserWnd_FailedUpdateDatabase;

                            // システムエラー
                            App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                            MyMessage.ShowErrorMessage(title + Properties.Resources.Err_Title, msg, this);
                        }
                    }
                }, _ =>
                {
                    if (Data.User != null && Data.User.Role == UserEntity.Role_Normal)
                    {
                        return false;
                    }

                    // チェック数
                    int cr = UserList.Where(u => u.Selected).Count();

                    // 自分にチェックがついているか
                    UserEntity nowUser = UserList.Where(u => u.Selected && u.Id.Equals(Data.User.Id)).FirstOrDefault();

                    // リスト内容の確認
                    bool isSelected = false;
                    foreach (UserEntity i in UserListView.Items)
                    {
                        if (i.Selected == true)
                        {
                            isSelected = true;
                            break;
                        }
                    }

                    // Requires at least one ticked user, none of them the current user, and at
                    // least one ticked user visible under the filter.
                    return (nowUser == null && 0 < cr) && isSelected;
                });
                return onDeleteUser;
            }
        }
        #endregion

        #region メインメニュー

        /// <summary>
        /// ログアウトメニューのコマンド
        /// </summary>
        private RelayCommand onLogout = null;
        public RelayCommand OnLogout
        {
            get
            {
                onLogout = onLogout ?? new RelayCommand(_ =>
                {
                    if (MyMessage.ShowConfirmMessage(Properties.Resources.MainWnd_LogoutTitle, string.Format(Properties.Resources.ConfirmMainWnd_LogOut, Properties.Resources.ToolName), this))
                    {
                        // LogOut clears the user and the lists, then shows the logon dialog again.
                        LogOut();
                    }
                });
                return onLogout;
            }
        }

        /// <summary>
        /// 終了メニューのコマンド
        /// </summary>
        private RelayCommand onClose = null;
        public RelayCommand OnClose
        {
            get
            {
                onClose = onClose ?? new RelayCommand(_ =>
                {
                    // Close runs the Closing handler, which asks for confirmation while a user is
                    // logged on.
                    this.Close();
                });
                return onClose;
            }
        }

        /// <summary>
        /// バージョン情報メニューのコマンド
        /// </summary>
        private RelayCommand onVersion = null;
        public RelayCommand OnVersion
        {
            get
            {
                onVersion = onVersion ?? new RelayCommand(_ =>
                {
                    VersionWindow versionWindow = new VersionWindow()
                    {
                        Owner = this
                    };
                    versionWindow.ShowDialog();
                });
                return onVersion;
            }
        }
        #endregion
    }
}
