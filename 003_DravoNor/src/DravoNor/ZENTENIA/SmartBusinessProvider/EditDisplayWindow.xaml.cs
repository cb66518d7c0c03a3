/*
 * Lets the user choose which of a business's items are shown and in what order, using a shown list
 * and a candidate list. Both lists are filled on `Loaded` from the database. The move buttons only
 * edit the in-memory collections and set `changed`. OK renumbers the shown items and marks the
 * candidates hidden. It then refuses to save if the stored item set has changed since loading, and
 * otherwise saves and writes an operation log. Closing without a successful OK asks before
 * discarding edits.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// EditDisplayWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EditDisplayWindow : Window
    {
        /// <summary>
        /// 業務情報
        /// </summary>
        public BusinessEntity Business { get; set; }

        /// <summary>
        /// 表示する項目 (表示順)
        /// </summary>
        public ObservableCollection<DisplayItemEntity> DisplayItems { get; private set; } = new ObservableCollection<DisplayItemEntity>();

        /// <summary>
        /// 候補の項目 (表示しない項目、選択順)
        /// </summary>
        public ObservableCollection<DisplayItemEntity> SuggestedItems { get; private set; } = new ObservableCollection<DisplayItemEntity>();

        /// <summary>
        /// 変更有無
        /// </summary>
        private bool changed = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditDisplayWindow()
        {
            InitializeComponent();
            DataContext = this;

            this.Loaded += (s, e) =>
            {
                LoadDisplayItem();
            };
            // This also runs when the window closes itself with false after a load error.
            // `changed` is still false then, so no question is asked.
            this.Closing += (s, e) =>
            {
                // 保存せずに閉じるときは、変更があれば破棄を確認する
                if ((!DialogResult.HasValue || !DialogResult.Value) && changed)
                {
                    // Answering No cancels the close and keeps the edits.
                    e.Cancel = !MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditDisplay_Cancel, this);
                }
            };
        }

        /// <summary>
        /// 表示項目の読み込み
        /// </summary>
        private void LoadDisplayItem()
        {
            List<DisplayItemEntity> items;
            try
            {
                // `Business` must already be set, because this runs on `Loaded`.
                items = App.GetCurrent().CurrentData.DB.GetDisplayItem(Business.Id);
            }
            catch (Exception ex)
            {
                string msg = Properties.Resources.ErrGetDisplayItem;
                App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                DialogResult = false;
                return;
            }

            // GetDisplayItem は表示順に並んでいる。候補は選択順に並べる
            foreach (DisplayItemEntity item in items.Where(i => i.DisplayOrder != DisplayItemEntity.DisplayOrder_NoDisplay))
            {
                // Items with any order other than "no display" go to the shown list, keeping the
                // order the query returned.
                DisplayItems.Add(item);
            }
            // Candidates are sorted by `SelectOrder`, which is the key `OnToSuggested` uses to
            // insert an item back into its place.
            foreach (DisplayItemEntity item in items.Where(i => i.DisplayOrder == DisplayItemEntity.DisplayOrder_NoDisplay).OrderBy(i => i.SelectOrder))
            {
                SuggestedItems.Add(item);
            }
        }

        #region ボタンハンドラ

        /// <summary>
        /// ボタン「表示へ」: 選択した候補を表示する項目の末尾へ移す
        /// </summary>
        private RelayCommand onToDisplay;
        public RelayCommand OnToDisplay
        {
            get
            {
                onToDisplay = onToDisplay ?? new RelayCommand(_ =>
                {
                    // `ToList` takes a snapshot, because removing items from the collection while
                    // enumerating it would throw. Moved items keep their candidate order at the
                    // end of the shown list.
                    foreach (DisplayItemEntity item in SuggestedItems.Where(i => i.Selected).ToList())
                    {
                        SuggestedItems.Remove(item);
                        // `Selected` is cleared so moved items don't arrive already selected in
                        // the other list.
                        item.Selected = false;
                        DisplayItems.Add(item);
                    }
                    changed = true;
                }, _ => SuggestedItems.Any(i => i.Selected));
                return onToDisplay;
            }
        }

        /// <summary>
        /// ボタン「候補へ」: 選択した表示項目を候補へ戻す (候補は選択順)
        /// </summary>
        private RelayCommand onToSuggested;
        public RelayCommand OnToSuggested
        {
            get
            {
                onToSuggested = onToSuggested ?? new RelayCommand(_ =>
                {
                    foreach (DisplayItemEntity item in DisplayItems.Where(i => i.Selected).ToList())
                    {
                        DisplayItems.Remove(item);
                        item.Selected = false;
                        // The insert position is the count of leading candidates with a smaller
                        // `SelectOrder`. For candidates `[1,3,7]`, an item with 5 goes to index 2,
                        // giving `[1,3,5,7]`, which keeps the list sorted.
                        int index = SuggestedItems.TakeWhile(i => i.SelectOrder < item.SelectOrder).Count();
                        SuggestedItems.Insert(index, item);
                    }
                    changed = true;
                }, _ => DisplayItems.Any(i => i.Selected));
                return onToSuggested;
            }
        }

        /// <summary>
        /// ボタン「上へ」
        /// </summary>
        private RelayCommand onToUp;
        /// <summary>
        /// The predicate enables the button only when something is selected and the first item is
        /// not. So `MoveSelected(-1)` never targets index -1, and `First()` is reached only on a
        /// non-empty list.
        /// </summary>
        public RelayCommand OnToUp
        {
            get
            {
                // 先頭が選択されていないときだけ、選択した項目をまとめて 1 つ上へ
                onToUp = onToUp ?? new RelayCommand(_ => MoveSelected(-1),
                    _ => DisplayItems.Any(i => i.Selected) && !DisplayItems.First().Selected);
                return onToUp;
            }
        }

        /// <summary>
        /// ボタン「下へ」
        /// </summary>
        private RelayCommand onToDown;
        /// <summary>
        /// This mirrors `OnToUp`: it is disabled when the last item is selected, so no move targets
        /// an index past the end.
        /// </summary>
        public RelayCommand OnToDown
        {
            get
            {
                onToDown = onToDown ?? new RelayCommand(_ => MoveSelected(1),
                    _ => DisplayItems.Any(i => i.Selected) && !DisplayItems.Last().Selected);
                return onToDown;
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
                    // A failed check returns with nothing changed and the window open.
                    if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
                    {
                        return;
                    }
                    if (!MyMessage.ShowConfirmMessage(Title, Properties.Resources.ConfirmEditDisplay_UpdateDisplayItem, this))
                    {
                        return;
                    }

                    // 表示する項目は並びの順に表示順を振り、候補は非表示にする
                    int order = DisplayItemEntity.DisplayOrder_StartOrder;
                    // Items are numbered consecutively from `DisplayOrder_StartOrder` in their
                    // current on-screen order.
                    foreach (DisplayItemEntity item in DisplayItems)
                    {
                        item.DisplayOrder = order++;
                    }
                    foreach (DisplayItemEntity item in SuggestedItems)
                    {
                        item.DisplayOrder = DisplayItemEntity.DisplayOrder_NoDisplay;
                    }
                    // Shown items come first, then candidates. Their `DisplayOrder` values are
                    // already changed in memory even if saving is refused below.
                    List<DisplayItemEntity> list = DisplayItems.Concat(SuggestedItems).ToList();

                    try
                    {
                        DatabaseController db = App.GetCurrent().CurrentData.DB;
                        // 読み込んだ後に表示項目が増減していれば保存しない
                        if (db.DiffDisplayItems(Business.Id, list))
                        {
                            // Nothing is written and the window stays open.
                            MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, Properties.Resources.ErrEditDisplayWnd_DifferenceDisplayItem, this);
                            return;
                        }
                        db.UpdateDisplayItem(list);

                        // 操作ログを出力する
                        App.GetCurrent().OutputOperationLog(Properties.Resources.OperationLog_EditDisplayItem, Business.Id, null, null);
                    }
                    catch (Exception ex)
                    {
                        string msg = Properties.Resources.ErrEditDisplayWnd_FailedUpdateDatabase;
                        App.Log.E(msg, MyLogger.GetComponent(MethodBase.GetCurrentMethod()), ex);
                        MyMessage.ShowErrorMessage(Title + Properties.Resources.Err_Title, msg, this);
                        // After a save failure the window stays open.
                        return;
                    }
                    // Closing with true skips the discard prompt in `Closing`.
                    DialogResult = true;
                });
                return onOK;
            }
        }

        #endregion

        /// <summary>
        /// 選択した表示項目を 1 つ上 (-1) または下 (1) へ移す
        /// </summary>
        private void MoveSelected(int step)
        {
            // 移す先に近い項目から順に動かすと、続けて選択した項目はまとまって動く
            List<int> indexes = DisplayItems.Select((item, i) => new { item, i }).Where(x => x.item.Selected).Select(x => x.i).ToList();
            // Example: with `[a,b,c,d,e]` and `c` and `d` selected, moving down without the
            // reversal would give `Move(2,3)` then `Move(3,4)`, leaving `[a,b,d,e,c]`. Reversed,
            // `Move(3,4)` then `Move(2,3)` gives `[a,b,e,c,d]`.
            if (step > 0)
            {
                indexes.Reverse();
            }
            foreach (int i in indexes)
            {
                DisplayItems.Move(i, i + step);
            }
            changed = true;
        }
    }
}
