/*
 * Holds the state the whole program shares: the startup directory, the logged-on user and database
 * access in CurrentData, and a static logger built in the constructor so windows created later can
 * log at once. Windows reach this state through GetCurrent. They call CheckBusinessAuthority
 * before a protected action and OutputOperationLog to record one under the current user's name.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using Dalvoria.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// アプリケーション起動時のカレントディレクトリパス
		/// </summary>
		public static string StartupCurrent { get; private set; }

		/// <summary>
		/// アプリケーションと利用者の情報
		/// </summary>
		internal ApplicationData CurrentData
		{
			get;
			set;
		}

		/// <summary>
		/// アプリケーションのロガー
		/// </summary>
		public static MyLogger Log
		{
			get;
			set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public App()
		{
			// This is the directory of the full path in the first command-line argument, the
			// program path, so it does not follow later changes of the working directory.
			StartupCurrent = Path.GetDirectoryName(Path.GetFullPath(Environment.GetCommandLineArgs()[0]));

			// アプリケーションデータの初期化
			this.CurrentData = new ApplicationData();

			// ロガーの初期化
			App.Log = new MyLogger()
			{
				OutputLevel = MyLogger.Level.All,				
				ClientHostIp = App.GetIpAddressV4() // IPv4アドレスを取得する
				
			};
		}

		/// <summary>
		/// 業務権限を持っているかを検証する
		/// </summary>
		public bool CheckBusinessAuthority(Window window, int businessId = 0)
		{
			// Administrators pass without a lookup; anyone else is checked by IsBusinessAutority
			// for the given id, which defaults to 0. CurrentData.User is read without a null
			// check, so a user must be logged on.
			string userId = CurrentData.User.Id;
			// 管理者以外で権限が無い場合エラーを投出 
			if (CurrentData.User.Role != UserEntity.Role_Administrator &&
				!CurrentData.DB.IsBusinessAutority(userId, businessId)) 
			{
				string errMsg = DravoNor.ZENTENIA.SmartBusinessProvider.Properties.Resources.ErrCheckAuthority_NotSetting;
				// Frame 1 is the caller, so the error is logged under the method that asked for
				// the check rather than under this one.
				StackFrame callStackFrame = new StackFrame(1);
				App.Log.E(errMsg, MyLogger.GetComponent(callStackFrame.GetMethod()), null);

				MyMessage.ShowErrorMessage(window.Title + DravoNor.ZENTENIA.SmartBusinessProvider.Properties.Resources.Err_Title, errMsg, window);
				return false;
			}

			return true;
		}

		/// <summary>
		/// 業務/帳票の操作ログ機能(INFO)
		/// </summary>
		public void OutputOperationLog(string msg, int? businessId, List<int> recordIds, string formName)
		{
			string nullMsg = DravoNor.ZENTENIA.SmartBusinessProvider.Properties.Resources.OperationLog_Null;
			// Each missing part becomes the OperationLog_Null text. For example, businessId 12,
			// recordIds [3,5,8] and formName null give "12", "3,5,8" and that text; an empty
			// record list also gives that text.
			string businessIdMsg = businessId.HasValue ? businessId.ToString() : nullMsg;
			string formNameMsg = formName ?? nullMsg;
			string recordsIdMsg = nullMsg;

			if (recordIds != null && 0 < recordIds.Count) 	// 処理対象帳票IDが存在する場合にカンマ区切り
			{
				recordsIdMsg = string.Join(",", recordIds);
			}

			StackFrame callStackFrame = new StackFrame(1);
			string operationLog = string.Format(DravoNor.ZENTENIA.SmartBusinessProvider.Properties.Resources.M2031, this.CurrentData.User.Name, msg, businessIdMsg, recordsIdMsg, formNameMsg);
			App.Log.I(operationLog, MyLogger.GetComponent(callStackFrame.GetMethod()));
		}

		/// <summary>
		/// アプリケーションを取得する
		/// </summary>
		public static App GetCurrent()
		{
			// Returns null when Application.Current is not this App type.
			return App.Current as App;
		}

		/// <summary>
		/// IPv4アドレスを取得する
		/// </summary>
		public static string GetIpAddressV4()
		{
			// Returns the first IPv4 address DNS gives for the local host name. With none, or on
			// any exception, it returns the empty string.
			string result = string.Empty;

			try
			{
				var hostaddress = Dns.GetHostEntry(Dns.GetHostName());
				foreach (IPAddress ip in hostaddress.AddressList)
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						return ip.ToString();
					}
				}
			}
			catch { /* エラー時は空白を返す */ }

			return result;
		}
	}
}
