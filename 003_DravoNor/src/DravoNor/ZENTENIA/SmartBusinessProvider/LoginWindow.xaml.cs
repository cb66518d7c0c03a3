/*
 * A logon dialog that checks a user against the database and, on success, exposes the user's ID,
 * name and role to the caller. The password is read straight from PasswordBox at the moment of
 * login. An unknown user or a wrong password gives one message, and an exception from the database
 * gives another; both leave the dialog open. Only DatabaseIp raises PropertyChanged.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// ログオン画面
    /// </summary>
    public partial class LoginWindow : Window, INotifyPropertyChanged
    {
        private string databaseIp;

        private RelayCommand onLogin;

        /// <summary>
        /// 接続先データベースのサーバー (表示のみ)
        /// </summary>
        public string DatabaseIp
        {
            get { return databaseIp; }
            set { databaseIp = value; OnPropertyChanged("DatabaseIp"); }
        }

        /// <summary>
        /// ユーザID (入力値、ログオン後は認証されたユーザのID)
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// ログオンしたユーザの名前
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// ログオンしたユーザのロール
        /// </summary>
        public int UserRole { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public LoginWindow()
        {
            InitializeComponent();

            this.DataContext = this;
        }

        /// <summary>
        /// ログオンボタンのコマンド
        /// </summary>
        public RelayCommand OnLogin
        {
            get
            {
                // Created once and cached; the second delegate keeps the button disabled until a
                // user ID and a non-empty password are entered.
                return onLogin = onLogin ?? new RelayCommand(_ =>
                {
                    try
                    {
                        // ユーザ認証
                        UserEntity user = App.GetCurrent().CurrentData.DB.Login(this.UserId, this.PasswordBox.Password);
                        // A null user means the credentials did not match; it is logged without an
                        // exception object.
                        if (user == null)
                        {
                            // ユーザIDまたはパスワードの誤り
                            string msg = Properties.Resources.ErrLoginMsg_InvalidateUserInfo;
                            App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), null);
                            MyMessage.ShowErrorMessage(Properties.Resources.LoginMsg_ErrorTitle, msg, this);
                            return;
                        }

                        // UserId is replaced by the ID the database returned before DialogResult
                        // closes the dialog, so the caller reads the authenticated values.
                        this.UserId = user.Id;
                        this.UserName = user.Name;
                        this.UserRole = user.Role;

                        // ダイアログ結果 OK
                        this.DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        // Reached when Login throws, for example on a connection failure, not when
                        // the credentials are wrong.
                        string msg = Properties.Resources.ErrLoginMsg_LoginFailed;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Properties.Resources.LoginMsg_ErrorTitle, msg, this);
                    }
                }, _ =>
                {
                    // ユーザIDとパスワードが入力されている場合のみ
                    return !string.IsNullOrEmpty(this.UserId) && this.PasswordBox.SecurePassword.Length > 0;
                });
            }
        }

        #region INotifyPropertyChanged の実装

        /// <summary>
        /// プロパティ値通知イベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ値通知の発行
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
