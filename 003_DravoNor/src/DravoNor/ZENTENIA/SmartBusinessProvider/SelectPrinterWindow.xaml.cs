using Dalvoria.Util;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using System.Windows.Data;
using DravoNor.ZENTENIA.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
	/// <summary>
	/// プリンタ選択ウィンドウ
	/// </summary>
	public partial class SelectPrinterWindow : Window, INotifyPropertyChanged
	{
		#region メンバ変数

		private FormEntity form;

		private PrinterInfo selectedPrinter;

		private RelayCommand onPrint;

		private RelayCommand sortPrintColumn;

		#endregion

		/// <summary>
		///  印刷部数のデフォルト値
		/// </summary>
		static internal int PrintCount_Default { get { return 1; } }

		/// <summary>
		///  印刷部数の最小値
		/// </summary>
		static internal int PrintCount_Min { get { return 1; } }

		/// <summary>
		///  印刷部数の最大値
		/// </summary>
		static internal int PrintCount_Max { get { return 999; } }

		/// <summary>
		/// カラーモード "モノカラー"
		/// </summary>
		static internal int ColorMode_Mono { get { return 0; } }

		/// <summary>
		/// カラーモード "自動"
		/// </summary>
		static internal int ColorMode_Auto { get { return 1; } }

		/// <summary>
		/// 片面スキャンモード
		/// </summary>
		static internal int SidePrintMode_OneSide { get { return 0; } }

		/// <summary>
		/// 両面スキャンモード(短辺印刷)
		/// </summary>
		static internal int SidePrintMode_BothShortSide { get { return 1; } }

		/// <summary>
		/// 両面スキャンモード(長辺印刷)
		/// </summary>
		static internal int SidePrintMode_BothLongSide { get { return 2; } }

		/// <summary>
		/// 集約モード 無し
		/// </summary>
		static internal int NupMode_None { get { return 0; } }

		/// <summary>
		///  集約モード 2in1
		/// </summary>
		static internal int NupMode_2Up { get { return 1; } }

		/// <summary>
		///  集約モード 4in1
		/// </summary>
		static internal int NupMode_4Up { get { return 2; } }


		#region プロパティ

		/// <summary>
		/// 業務詳細データ
		/// </summary>
		public BusinessEntity Business { private get; set; }

		/// <summary>
		/// 帳票情報（clone）
		/// </summary>
		public FormEntity Form
		{
			get => form;
			// Keeps a new FormEntity built from the assigned value, not the caller's instance.
			set => form = new FormEntity(value);
		}

		/// <summary>
		/// 印刷用両面パラメータ
		/// </summary>
		public int SidePrintMode { get; set; }

		/// <summary>
		/// 印刷用集約パラメータ
		/// </summary>
		public int NupMode { get; set; }

		/// <summary>
		/// 印刷用カラーモードパラメータ
		/// </summary>
		public int ColorMode { get; set; }

		/// <summary>
		/// 印刷用印刷部数パラメータ
		/// </summary>
		public string PrintCount { get; set; }

		/// <summary>
		/// 印刷用手差しトレイ使用パラメータ
		/// </summary>
		public bool ManualFeedTray { get; set; }

		/// <summary>
		/// 印刷可能プリンタ情報リスト
		/// </summary>
		public ObservableCollection<PrinterInfo> PrinterInfoList { get; private set; }

		/// <summary>
		/// 選択中のプリンタ情報
		/// </summary>
		public PrinterInfo SelectedPrinter
		{
			get { return this.selectedPrinter; }
			set
			{
				this.selectedPrinter = value;
				this.OnPropertyChanged(nameof(SelectedPrinter));
			}
		}

		#endregion


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SelectPrinterWindow()
		{
			InitializeComponent();

			// These properties raise no change notification, so defaults must be set before the
			// bindings read them. PrinterInfoList is afterwards only cleared and refilled, never
			// replaced, since bindings and the sort view hold this instance.
			this.InitializeParameter(); // 画面表示用パラメータ初期化

			this.DataContext = this; // バインド有効化

			// Runs after the content first renders, so the window is visible before the printer
			// list file is read.
			this.ContentRendered += (s, e) =>
			{
				// 初期表示直後の処理
				this.LoadPrinterList(); // プリンタ一覧情報読込	
			}; 
		}

		/// <summary>
		/// 印刷用パラメータを初期化する
		/// </summary>
		private void InitializeParameter()
		{
			ColorMode = ColorMode_Mono; // デフォルトはモノカラー
			SidePrintMode = SidePrintMode_BothLongSide; // デフォルトは両面印刷(長辺印刷)
			NupMode = NupMode_None; // デフォルトは集約無し
			ManualFeedTray = false;　// デフォルトは非使用
			PrintCount = PrintCount_Default.ToString(); // デフォルトは 1 部

			PrinterInfoList = new ObservableCollection<PrinterInfo>(); // プリンタ一覧初期化
		}

		/// <summary>
		/// プリンタ一覧情報読込
		/// </summary>
		private void LoadPrinterList()
		{
			// Clearing first keeps a repeated load from duplicating entries.
			PrinterInfoList.Clear();

			foreach (var p in PrinterListUtil.GetPrinterlist(Properties.Settings.Default.PrinterListFile))
			{
				PrinterInfo printer = new PrinterInfo() { Name = p };
				PrinterInfoList.Add(printer);
				// The first printer read becomes the selection; an empty list leaves
				// SelectedPrinter null, which keeps printing disabled.
				if(PrinterInfoList.Count == 1)
				{
					this.SelectedPrinter = printer;
				}
			}
		}

		/// <summary>
		/// 印刷処理(印刷ボタン押下時)
		/// </summary>
		public RelayCommand OnPrint
		{
			get
			{
				// Built once and cached, so every binding gets the same command.
				return onPrint = onPrint ?? new RelayCommand(_ =>
				{
					// 業務権限チェック
					if (!App.GetCurrent().CheckBusinessAuthority(this, this.Business.Id)) 
					{
						return;
					}

					// 入力エラーチェック
					if (!ValidatePrintParameter())
					{
						return;
					}

					// 印刷設定の表示文を作成
					string sidePrintMode = Properties.Resources.EditFormWnd_OneSideScanMode;
					// Any value other than the two duplex modes is shown as one-sided; the nup
					// text below likewise falls back to no-up.
					if (this.SidePrintMode == SelectPrinterWindow.SidePrintMode_BothShortSide)
					{
						sidePrintMode = Properties.Resources.EditFormWnd_BothShortSideScanMode;
					}
					else if(this.SidePrintMode == SelectPrinterWindow.SidePrintMode_BothLongSide)
					{
						sidePrintMode = Properties.Resources.EditFormWnd_BothLongSideScanMode;
					}

					string nupMode = Properties.Resources.SelectPrinterWnd_NoUp;
					if(this.NupMode == SelectPrinterWindow.NupMode_2Up)
					{
						nupMode = Properties.Resources.SelectPrinterWnd_2Up;
					}
					else if (this.NupMode == SelectPrinterWindow.NupMode_4Up)
					{
						nupMode = Properties.Resources.SelectPrinterWnd_4Up;
					}

					string manualFeedTrayMode = (this.ManualFeedTray)
						? Properties.Resources.SelectPrinterWnd_ManualFeedTrayUse
						: Properties.Resources.SelectPrinterWnd_ManualFeedTrayNoUse;

					// 印刷確認メッセージを表示
					string msg = string.Format(Properties.Resources.ConfirmSelectPrinterWnd_SubmitPrint,
						sidePrintMode, nupMode, manualFeedTrayMode, this.PrintCount);
					// Setting DialogResult closes the dialog with true; declining leaves the
					// window open.
					if(MyMessage.ShowConfirmMessage(this.Title, msg, this))
					{
						this.DialogResult = true;
					}
				}, _ =>
				{
					// プリンタが選択されている場合のみ印刷可能
					return this.SelectedPrinter != null; 
				});
			}
		}

		/// <summary>
		/// 印刷に必要な選択情報入力値 検証
		/// </summary>
		private bool ValidatePrintParameter()
		{
			// 印刷部数必須チェック
			string errMsg = string.Format(Properties.Resources.ErrSelectPrinterWnd_OutOfPrintCount, 
				PrintCount_Min, PrintCount_Max);
			try
			{
				// A null string converts to 0 and fails the range check; non-numeric or
				// overflowing text throws into the catch, giving the same message. "999" passes,
				// "0" and "1000" fail.
				var count = Convert.ToInt32(this.PrintCount);// 型チェック

				// 値範囲チェック
				if(count < PrintCount_Min || count > PrintCount_Max)
				{
					MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
					return false;
				}
			}
			catch
			{
				MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);
				return false;
			}

			return true;
		}

		/// <summary>
		/// プリンタ情報リスト アイテム ソート
		/// </summary>
		/// <param name="columnName">ソート対象カラム名</param>
		public RelayCommand SortPrintColumn
		{
			get
			{
				if (sortPrintColumn == null)
				{
					// Fetched once from the list present at first use.
					ICollectionView view = CollectionViewSource.GetDefaultView(PrinterInfoList);  // LiveShaping の使用確認
					sortPrintColumn = new RelayCommand(h =>
					{
						var ascDescription = new SortDescription(h as string, ListSortDirection.Ascending);
						var descDescription = new SortDescription(h as string, ListSortDirection.Descending);

						// The very first sort is descending, an ascending column flips to
						// descending, anything else becomes ascending. Clicking Name three times
						// gives descending, ascending, descending.
						if (view.SortDescriptions.Count <= 0)
						{
							view.SortDescriptions.Add(descDescription);
						}
						else if (view.SortDescriptions[0] == ascDescription)
						{
							view.SortDescriptions.Clear();
							view.SortDescriptions.Add(descDescription);
						}
						else
						{
							view.SortDescriptions.Clear();
							view.SortDescriptions.Add(ascDescription);
						}

						// With live sorting the view re-sorts when an item's column value changes;
						// otherwise Refresh applies the new order once.
						ICollectionViewLiveShaping liveShaping = view as ICollectionViewLiveShaping;
						if (liveShaping != null && liveShaping.CanChangeLiveSorting)
						{
							liveShaping.LiveSortingProperties.Add(h as string);
							liveShaping.IsLiveSorting = true;
						}
						else
						{
							view.Refresh();
						}
					});
				}
				return sortPrintColumn;
			}
		}

		#region INotifyプロパティの実装

		/// <summary>
		/// プロパティ変更通知
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// プロパティ変更イベントを発行
		/// </summary>
		protected virtual void OnPropertyChanged(string name)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}
}
