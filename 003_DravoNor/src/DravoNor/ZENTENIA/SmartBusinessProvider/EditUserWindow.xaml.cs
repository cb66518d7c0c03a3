/*
 * Shows a modal dialog that creates a new user or edits an existing one. The caller picks the mode
 * by setting Edit, together with User, before the window loads. The Loaded handler sets the title
 * and confirmation texts. In edit mode it also fills both password boxes from the database and
 * keeps secure copies as a baseline. The OnOk command checks authority, runs ValidateInputData,
 * asks for confirmation, then RegisterData writes to the database and DialogResult is set to
 * close. The Closing handler compares the input with the baseline, asks before discarding changes,
 * then releases the saved passwords.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using Dalvoria.Util;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
	/// <summary>
	/// ユーザ情報編集画面
	/// </summary>
	public partial class EditUserWindow : Window, INotifyPropertyChanged
	{
		/// <summary>処理前のデータ保持用</summary>
		private UserEntity original;

		/// <summary>編集されるデータ</summary>
		private UserEntity user;

		/// <summary>初期化中にエラーが発生したかどうか</summary>
		public bool isError = false;

		/// <summary>編集前のPassword保持用</summary>
		private SecureString originalPassword;

		/// <summary>編集前の確認用Password保持用</summary>
		private SecureString originalConfirm;

		/// <summary>Okボタン</summary>
		private RelayCommand onOk;

		#region プロパティ定義

		/// <summary>対象データ</summary>
		internal UserEntity User
		{
			get { return user; }
			set
			{
				// The passed entity is kept as the baseline that Closing and RegisterData compare
				// against. Bindings edit the separate instance built from it, so cancelling leaves
				// the caller's object untouched.
				original = value;
				user = new UserEntity(original);
			}
		}

		/// <summary>ユーザID</summary>
		public string UserId
		{
			// Reads and writes go through User, the working instance, never the baseline. The
			// setter raises PropertyChanged so the bound box refreshes, for example after
			// RegisterData trims the ID.
			get { return User.Id; }

			set
			{
				User.Id = value;
				OnPropertyChanged("UserId");
			}
		}

		/// <summary>ユーザ名</summary>
		public string UserName
		{
			get { return User.Name; }

			set
			{
				User.Name = value;
				OnPropertyChanged("UserName");
			}
		}
		#endregion

		/// <summary>
		/// 編集モード使用フラグ
		/// </summary>
		internal Boolean Edit { get; set; }

		/// <summary>Edit時の確認メッセージ</summary>
		private string confirmSubmitMsg { get; set; }

		/// <summary>Cancel時の確認メッセージ</summary>
		private string confirmCancelMsg { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public EditUserWindow()
		{
			InitializeComponent();

			//----------------
			// 初期化
			//----------------
			User = new UserEntity();
			// Loaded reads Edit, so a caller that wants edit mode must set it after construction
			// and before the window is shown.
			Edit = false;

			//----------------------
			// Window初期化発火時
			//----------------------
			this.DataContext = this;
			this.Loaded += new RoutedEventHandler((s, e) =>
			{
				// Edit mode locks the ID box, so the ID cannot change, and ValidateInputData skips
				// the duplicate-ID check for it.
				if (this.Edit)
				{
					// 編集モード
					this.Title = Properties.Resources.EditUserWnd_EditTitle;
					this.confirmSubmitMsg = Properties.Resources.ConfirmEditUser_UpdateUser;
					this.confirmCancelMsg = Properties.Resources.ConfirmEditUser_CancelUpdate;

					//ID項目を編集不可に
					this.IdBox.IsEnabled = false;

					//----------------
					// Passwordを設定
					//----------------
					DatabaseController db = App.GetCurrent().CurrentData.DB;
					// If reading the password fails, the window reports access denied, sets
					// isError and closes itself with DialogResult true, so the Closing handler
					// skips its discard prompt.
					try
					{
						// Passwordを取得
						SecureString originalTmp = db.GetUserPassword(this.UserId);
						String secureOriginal = SecureUtil.GetSecureString(originalTmp);

						// Passwordを入力欄へ設定
						this.PasswordBox.Password = secureOriginal;
						this.ConfirmBox.Password = secureOriginal;

						// 編集前のPasswordを保持
						this.originalPassword = originalTmp.Copy();
						this.originalConfirm = originalTmp.Copy();

						// 後始末
						secureOriginal = String.Empty;
						originalTmp.Clear();
					}
					catch (Exception ex)
					{
						//-----------------------
						// エラーメッセージ表示
						//-----------------------
						String message = Properties.Resources.ErrUserListView_AccessDeniedUser;
						App.Log.E(message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
						MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, message, this);

						// 画面終了フラグ
						this.DialogResult = true;
						// エラープロパティ
						isError = true;

						// 画面クローズ
						this.Close();
					}
				}
				else
				{
					// 新規登録モード
					this.Title = Properties.Resources.EditUserWnd_CreateTitle;
					this.confirmSubmitMsg = Properties.Resources.ConfirmEditUser_CreateUser;
					this.confirmCancelMsg = Properties.Resources.ConfirmEditUser_CancelCreate;
				}
			});

			//--------------------------
			// 画面終了時の確認メッセージ
			//--------------------------
			this.Closing += new CancelEventHandler((s, e) =>
			{
				// 終了時に異常発生していた場合はスルー
				// isErrorがTrue == Edit時にしかありえないので、ここはそのままでOK。
				if (this.DialogResult == true)
				{
					// This is reached after a save or a failed password load, and it skips the
					// discard prompt. The saved passwords are disposed here (null after a failed load).
					originalPassword?.Dispose();
					originalConfirm?.Dispose();
					return;
				}

				// ----------------------------------
				// 入力欄をExcel等へコピペorいじる
				// その後Escで終了された場合の対応
				// ----------------------------------
				bool IsInputChange = false;
				// Both boxes are read as plain strings because the change test below compares them
				// with the saved values by string equality.
				String inputPassword = SecureUtil.GetSecureString(this.PasswordBox.SecurePassword);
				String inputConfirm = SecureUtil.GetSecureString(this.ConfirmBox.SecurePassword);

				if (Edit == true)
				{
					String originalPW = SecureUtil.GetSecureString(originalPassword);
					String originalCF = SecureUtil.GetSecureString(originalConfirm);

					// In edit mode a change is any difference from the baseline. For example,
					// renaming "A" to "B" or typing a different password makes this true and
					// triggers the discard prompt.
					IsInputChange = this.original.Id != this.UserId
								 || this.original.Name != this.UserName
								 || originalPW != inputPassword
								 || originalCF != inputConfirm;
				}
				else
				{
					// In create mode there is no baseline, so any non-empty field counts as
					// unsaved input.
					IsInputChange = (!String.IsNullOrEmpty(this.UserId)
								 || !String.IsNullOrEmpty(this.UserName)
								 || !String.IsNullOrEmpty(inputPassword)
								 || !String.IsNullOrEmpty(inputConfirm));
				}


				if (IsInputChange)
				{
					// キャンセル
					if (!MyMessage.ShowConfirmMessage(this.Title, confirmCancelMsg, this))
					{
						// Answering no cancels the close and keeps the input on screen.
						e.Cancel = true;
					}
				}

				// ----------------
				// 後始末
				// ----------------
				if (!e.Cancel)
				{
					// Saved passwords exist only in edit mode, so only then are they cleared and
					// released; in create mode they stay null.
					if (this.Edit)
					{
						// 入力前のパスワードを初期化
						originalPassword.Clear();
						originalPassword.Dispose();
						originalPassword = null;

						// 確認用のパスワード
						originalConfirm.Clear();
						originalConfirm.Dispose();
						originalConfirm = null;
					}
				}
			});
		}

		/// <summary>
		/// SaveButton.Commandに入るコマンド
		/// </summary>
		public RelayCommand OnOk
		{
			get
			{
				// The command is created once and cached. Its can-execute test enables the button
				// only when all four boxes hold at least one character. The execute steps stop at
				// the first failure among authority, validation, confirmation and the database
				// write, and the window stays open.
				return onOk = onOk ?? new RelayCommand(
				// 実行処理
				p => 
				{
					// 権限なしの場合処理を行わない
					if (!App.GetCurrent().CheckBusinessAuthority(this, (int)BusinessAuthority.ManageDB))
					{
						return;
					}
					// 入力値チェック
					if (!ValidateInputData())
					{
						return;
					}

					// 入力値登録確認メッセージ
					if (MyMessage.ShowConfirmMessage(Title, this.confirmSubmitMsg, this) == false)
					{
						return;
					}

					// データ更新
					if (RegisterData() == false)
					{
						return;
					}
					
					// ログ用にデータを退避
					User.Copy(ref original);

					// ロガー出力
					if (Edit)
					{
						// On success the working entity has been copied into the baseline before
						// this point. The log text is the edit or create message, formatted with
						// the ID and name.
						App.Log.I(string.Format(Properties.Resources.M2014, this.UserId, this.UserName), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
					}
					else
					{
						App.Log.I(string.Format(Properties.Resources.M2013, this.UserId, this.UserName), MyLogger.GetComponent(MethodBase.GetCurrentMethod()));
					}
					
					// 画面終了フラグ
					this.DialogResult = true;
					},
				// 判定処理
				p =>
				{
					// 初期化
					bool retb = false;

					// Idが入力されている
					retb = this.IdBox.Text.Length > 0;
					// UserNameが入力されている
					retb &= this.NameBox.Text.Length > 0;
					// Passwordが入力されている
					retb &= this.PasswordBox.SecurePassword.Length > 0;
					// Confirmが入力されている
					retb &= this.ConfirmBox.SecurePassword.Length > 0;

					// 判定結果
					return retb;
				}
				);
			}
		}

		/// <summary>
		/// 入力値チェック
		/// </summary>
		/// <returns>入力値が正しい場合true</returns>
		private bool ValidateInputData()
		{
			// Checks run in a fixed order, and the first failure picks the single message shown;
			// an empty message means every check passed. The ID is trimmed before checking, so an
			// ID of only spaces counts as missing.
			try
			{
				// ユーザIDを取得
				String id = UserId.Trim();

				// DBインスタンスを取り出す
				var db = App.GetCurrent().CurrentData.DB;

				// エラー表示文言初期化
				String title = Title + Properties.Resources.Err_Title;
				String message = String.Empty;

				// ---------------------
				// IDが未入力
				// ---------------------
				if (String.IsNullOrEmpty(id) == true)
				{
					message = Properties.Resources.ErrEditUserWnd_NoID;
				}
				// ---------------------
				// 名前が未入力
				// ---------------------
				else if (String.IsNullOrEmpty(this.UserName) == true)
				{
					message = Properties.Resources.ErrEditUserWnd_NoName;
				}
				// ---------------------
				// 名前に利用不可文字
				// ---------------------
				else if (MyRegex.IsUnavailableCharsetForInput(this.UserName) == true)
				{
					message = Properties.Resources.ErrEditUserWnd_InvalidateUseCharsetForName;
				}
				// ---------------------
				// IDに利用不可文字
				// ---------------------
				else if (MyRegex.IsUnavailableCharsetForSystemID(id) == true)
				{
					message = Properties.Resources.ErrEditUserWnd_InvalidateUseCharsetForID;
				}
				else
				{
					// ------------------
					// Passwordの確認
					// ------------------
					String password = SecureUtil.GetSecureString(PasswordBox.SecurePassword);
					// Passwords are turned into strings only after the ID and name pass. They are
					// compared with ordinal Equals, so "abc" and "abC" count as a mismatch.
					String confirm = SecureUtil.GetSecureString(ConfirmBox.SecurePassword);

					// ---------------------
					// Passwordが未入力
					// ---------------------
					if (String.IsNullOrEmpty(password))
					{
						message = Properties.Resources.ErrEditUserWnd_NoPassword;
					}
					// ---------------------
					// 確認用Passwordが未入力
					// ---------------------
					else if (String.IsNullOrEmpty(confirm))
					{
						message = Properties.Resources.ErrEditUserWnd_NoConfirmPassword;
					}
					// ------------------------------
					// それぞれのパスワードが不一致
					// ------------------------------
					else if (!password.Equals(confirm))
					{
						message = Properties.Resources.ErrEditUserWnd_UnmatchPassword;
					}
					// ------------------------------
					// Passwordに利用不可文字
					// ------------------------------
					else if (MyRegex.IsUnavailableCharsetForSystemPW(password) == true)
					{
						message = Properties.Resources.ErrEditUserWnd_InvalidateUseCharsetForPassword;
					}
					// ---------------------------------------
					// 新規作成時、既に使用しているIDの利用
					// ---------------------------------------
					else if (!Edit && db.ExistUserId(id))
					{
						// The duplicate check runs only for new users, since an edited user's ID
						// is locked and already exists.
						message = Properties.Resources.ErrEditUserWnd_SameID;
					}
					// ---------------
					// 後始末
					// --------------
					password = string.Empty;
					confirm = string.Empty;
				}
				//----------------------------------
				// エラーメッセージ表示して終了
				//----------------------------------
				if (!string.IsNullOrEmpty(message))
				{
					MyMessage.ShowErrorMessage(title, message, this);
					return false;
				}
			}
			catch (Exception e)
			{
				// Any exception during validation, including a failed database lookup, is reported
				// as a failed registration and blocks saving.
				String message = Properties.Resources.ErrEditUserWnd_FailedRegistUser;
				App.Log.E(message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), e);

				// エラーメッセージ表示して終了
				MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, message, this);
				return false;
			}

			return true;
		}

		/// <summary>
		/// データ更新
		/// </summary>
		/// <returns>更新に成功した場合true</returns>
		private bool RegisterData()
		{
			//-------------
			// Password取得
			//--------------
			String password = SecureUtil.GetSecureString(PasswordBox.SecurePassword);

			//-------------
			// モデル内更新
			//--------------
			try
			{
				// データの保存（ユーザID=前後空白除去でDBへ格納）
				UserId = UserId.Trim();

				//-----------------
				// DB登録or更新
				//-----------------
				var db = App.GetCurrent().CurrentData.DB;
				// Edit updates the existing user. Create stamps CreateTime with local time and
				// adds a new user. The ID was trimmed just before, so the trimmed form is what
				// gets stored.
				if (this.Edit)
				{
					// ユーザー情報を更新
					db.UpdateUser(User, password);
					// ユーザー名を変更した場合は操作ログを出力する
					if (original.Name != User.Name)
					{
						// An operation log entry is written only when the name differs from the
						// baseline. An unchanged name, or a change to the password alone, writes
						// none.
						var operation = Properties.Resources.OperationLog_EditUser;
						App.GetCurrent().OutputOperationLog(operation, null, null, null);
					}
				}
				else
				{
					// 新規ユーザー情報を登録
					User.CreateTime = DateTime.Now;
					db.AddUser(User, password);
				}
			}
			catch (Exception e)
			{
				// On a database error the message is shown and false is returned. OnOk then
				// neither updates the baseline nor sets DialogResult, so the window stays open.
				String message = Properties.Resources.ErrEditUserWnd_FailedUpdateDatabase;
				App.Log.E(message, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), e);

				// エラーメッセージ
				MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, message, this);

				// パスワード初期化
				password = String.Empty;

				return false;
			}

			// パスワード初期化
			password = String.Empty;

			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(String name)
		{
			// Raises PropertyChanged only when a handler is attached; with none attached, the call
			// does nothing.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
