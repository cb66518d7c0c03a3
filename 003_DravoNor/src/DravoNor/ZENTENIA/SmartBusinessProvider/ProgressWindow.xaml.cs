using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
	/// <summary>
	/// 進捗状態を表示するウインドウ
	/// </summary>
	public partial class ProgressWindow : Window, IDisposable
	{
		/// <summary>
		/// Workerから実行されるActionです(インプリメントクラス内で使用)
		/// </summary>
		protected Action Action;

		/// <summary>
		/// 完了フラグ
		/// </summary>
		public Boolean Completed { get; private set; }

		/// <summary>
		/// 完了(エラー含む、同期用)フラグ
		/// </summary>
		public Boolean Finished { get; private set; }

		/// <summary>
		/// エラー
		/// </summary>
		public Exception Error { get; private set; }

		/// <summary>
		/// キャンセル
		/// </summary>
		public Action CancelAction { get; set; }

		/// <summary>
		/// 内部Worker
		/// </summary>
		protected BackgroundWorker Worker = new BackgroundWorker();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="message">表示メッセージ</param>
		/// <param name="action">動作アクション</param>
		public ProgressWindow(String message, Action action)
		{
			InitializeComponent();

			// 各状態をセット
			DataContext = message;
			Action = action;
			Completed = false;
			Finished = false;

			Worker.DoWork += DoWork;
			Worker.RunWorkerCompleted += RunWorkerCompleted;
			Worker.WorkerSupportsCancellation = true;
			// Work starts in the constructor, before the window is shown. Action runs on a worker
			// thread, so it must not touch controls directly.
			Worker.RunWorkerAsync();
		}

		/// <summary>
		/// BackGroundWorker.DoWork
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		public void DoWork(object sender, DoWorkEventArgs e)
		{
			// actionが設定されていた場合、処理させる
			if (Action != null)
			{
				Action();
			}
		}

		/// <summary>
		/// BackGroundWorker.RunWorkerCompleted
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		public void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// キャンセル
			if (e.Cancelled)
			{
				Completed = false;
				Finished = true;
			}
			// エラー
			else if (e.Error != null)
			{
				Completed = false;
				Finished = true;
				// Error is kept so the caller can inspect it after the window closes.
				this.Error = e.Error;
			}
			// 完了
			else
			{
				Completed = true;
				Finished = true;
			}

			// ウインドウを終了へ
			Close();
		}

		/// <summary>
		/// 終了時の動作(強制終了されないように制御)
		/// </summary>
		/// <param name="e">e</param>
		protected override void OnClosing(CancelEventArgs e)
		{
			// Until the worker ends, every close request is refused, including the user's.
			if (!Finished)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// KeyDown
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			// CancelAsync only raises a request that DoWork never reads. Stopping the running
			// Action is left to CancelAction.
			if (Worker != null && e.Key == Key.Escape)
			{
				// キャンセルアクション(ユーザー定義関数実行）
				if (CancelAction != null)
				{
					CancelAction();
				}

				// 仕事を止める
				Worker.CancelAsync();
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// 終了(オーバーライド)
		/// </summary>
		/// <param name="disposing">disposing</param>
		protected virtual void Dispose(Boolean disposing)
		{
			// Worker becomes null after the first call, so later calls do nothing.
			if (disposing && Worker != null)
			{
				try
				{
					Worker.CancelAsync();
					Worker.Dispose();
				}
				catch
				{
					// 無条件無視
				}

				// 開放
				Worker = null;
			}
		}
	}
}
