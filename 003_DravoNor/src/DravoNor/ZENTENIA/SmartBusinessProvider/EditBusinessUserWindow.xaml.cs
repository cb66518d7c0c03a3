/*
 * Lets the operator choose which users belong to a business and with what authority. The
 * constructor makes the window its own DataContext, creates the two lists and defers loading to
 * ContentRendered. LoadBusinessUser then fills the candidate list with normal-role users from the
 * database, and fills the selected list either from the caller's AuthorityUser (create mode) or
 * from the business's stored users (edit mode). Commands move checked candidates into the selected
 * list, remove checked rows and keep the tri-state select-all checkboxes in step. OK copies the
 * selection into AuthorityUser and, only in edit mode, writes it through UpdateBusinessUser before
 * closing. Apply writes it and leaves the window open. FormEditMode, Business and, for create
 * mode, AuthorityUser must be set before the window renders.
 */
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
    /// <summary>
    /// 業務ユーザー編集
    /// </summary>
    public partial class EditBusinessUserWindow : Window, INotifyPropertyChanged
    {
        #region 定数

        /// <summary>
        /// 新規作成実行
        /// </summary>
        public int OperationMode_Create
        {
            get
            {
                // Value 1. LoadBusinessUser compares FormEditMode with it to choose create-mode
                // behaviour: the selected list is seeded from AuthorityUser and the Apply button
                // is disabled.
                return 1;
            }
        }

        /// <summary>
        /// 編集実行
        /// </summary>
        public int OperationMode_Edit
        {
            get
            {
                // Value 2. Only OnOK tests for it directly. LoadBusinessUser treats any value
                // other than 1 as edit, so an unset FormEditMode of 0 loads from the database
                // there, yet OnOK skips the database write.
                return 2;
            }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// 画面モード
        /// </summary>
        public int FormEditMode
        {
            // Set by the caller before the window renders. Compared against OperationMode_Create
            // and OperationMode_Edit; no other value is given a meaning of its own.
            get;
            set;
        }

        /// <summary>
        /// ログインユーザID
        /// </summary>
        public string LoginUserID
        {
            // Read afresh on every access from the application's current data. Edit-mode loading
            // disables this user's own row, and the delete command never removes this user.
            get
            {
                //ログインユーザ情報
                return App.GetCurrent().CurrentData.User.Id;
            }
        }

        /// <summary>
        /// ログインユーザロール
        /// </summary>
        public int LoginUserRole
        {
            // Compared with UserEntity.Role_Normal to decide whether the selected list's
            // select-all checkbox is disabled when the login user is the only row.
            get
            {
                //ログインユーザ情報
                return App.GetCurrent().CurrentData.User.Role;
            }
        }

        /// <summary>
        /// 登録した、または編集後の業務情報
        /// </summary>
        internal BusinessEntity Business
        {
            // In edit mode, Id keys both the load and the update, and Name is written to the log
            // after a successful update.
            get;
            set;
        }

        /// <summary>
        /// 業務名
        /// </summary>
        public string BusinessName
        {
            get
            {
                // Reads and writes go straight through to Business, so Business must be non-null
                // whenever this property is accessed.
                return Business.Name;
            }
            set
            {
                Business.Name = value;
            }
        }

        /// <summary>
        /// 検索テキスト
        /// </summary>
        public string SearchText
        {
            // Has no change notification. OnSearchUser reads it only when that command executes,
            // so typing alone does not change the filter.
            get;
            set;
        }

        /// <summary>
        /// ユーザー一覧（Role:Normalのみ）
        /// </summary>
        public ObservableCollection<UserEntity> CandidateUserItems
        {
            // Created once in the constructor and never replaced, only cleared and refilled. The
            // default view that the search filter and the sort command capture therefore stays
            // attached to the same collection for the window's life.
            get;
            private set;
        }

        /// <summary>
        /// ユーザー一覧（操作ユーザーが選択したユーザー)
        /// </summary>
        public ObservableCollection<BusinessUserEntity> SelectedUserItems
        {
            // These rows are what OnOK copies into AuthorityUser and what UpdateBusinessUser
            // writes. Each row's Enabled flag decides whether the select-all checkbox may change
            // its Selected state.
            get;
            private set;
        }

        /// <summary>
        /// 権限一覧
        /// </summary>

        public List<AuthorityEntity> AuthorityList
        {
            get
            {
                // Builds a new two-entry list on every read: business manager first, then normal
                // authority, with display names taken from resources.
                return new List<AuthorityEntity>() {
                    new AuthorityEntity() { AuthorityId = BusinessUserEntity.Authority_BusinessManager, AuthorityName = Properties.Resources.EditBusinessUserWindow_BusinessManager },
                    new AuthorityEntity() { AuthorityId = BusinessUserEntity.Authority_Normal, AuthorityName = Properties.Resources.EditBusinessUserWindow_AuthorityNormal },
                };
            }
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 業務権限ユーザー
        /// </summary>
        public List<BusinessUserEntity> AuthorityUser { get; set; }

        #endregion

        #region 初期化

        /// <summary>
        /// 初期化
        /// </summary>
        public EditBusinessUserWindow()
        {
            // With the window itself as DataContext, bindings resolve against these properties.
            // The collections exist before ContentRendered fires, so LoadBusinessUser can clear
            // and refill them in place.
            InitializeComponent();

            //データコンテキスト
            this.DataContext = this;

            //検索ユーザー一覧
            CandidateUserItems = new ObservableCollection<UserEntity>();

            //選択済みユーザー一覧
            SelectedUserItems = new ObservableCollection<BusinessUserEntity>();

            //イベント初期化
            InitializeEvent();
        }

        /// <summary>
        /// 画面イベント初期化
        /// </summary>
        private void InitializeEvent()
        {
            // コンテンツに要素がレンダリングされて初めて実行される処理
            ContentRendered += (s, e) =>
            {
                // Loading waits until the content has rendered. At that point the list templates
                // are in the visual tree where FindUid searches for "UserCheckAll", and the window
                // can own any error message box.
                LoadBusinessUser();
            };
        }

        #endregion

        /// <summary>
        /// 業務ユーザー検索
        /// </summary>
        private void LoadBusinessUser()
        {
            // Any exception, from the database or a missing checkbox, is logged and shown as a
            // single error message. The lists keep whatever was added before the failure, and the
            // button states are left as they were.
            try
            {
                // データベースコントローラー
                DatabaseController ctrlDb = App.GetCurrent().CurrentData.DB;

                // Clearing first means the method starts from empty lists even if it runs more
                // than once.
                CandidateUserItems.Clear();
                SelectedUserItems.Clear();

                //ユーザー一覧取得
                List<UserEntity> cands = ctrlDb.GetUserList(UserEntity.Role_Normal);

                // ID, 名前, 作成日時の昇順
                cands = cands
                    .OrderBy(u => u.Id)
                    .ThenBy(u => u.Name)
                    .ThenBy(u => u.CreateTime).ToList();

                // Items are added into the existing collection rather than replacing it: the
                // setter is private and raises no notification, so bound lists must keep the same
                // instance.
                cands.ForEach(u => CandidateUserItems.Add(u));

                // Debug log of how many candidate users were loaded.
                App.Log.D(string.Format(Properties.Resources.M2006, cands.Count), MyLogger.GetComponent(MethodInfo.GetCurrentMethod()));

                // In create mode, nothing is read from the database for the selected list. A null
                // AuthorityUser leaves that list empty.
                if (FormEditMode == OperationMode_Create)
                {
                    if (AuthorityUser != null)
                    {

                        // 権限, ID
                        AuthorityUser = AuthorityUser
                            .OrderByDescending(u => u.Authority)
                            .ThenBy(u => u.UserId).ToList();

                        // Sorted with the larger authority value first, then by user ID. Every row
                        // is enabled here, including the login user's, so select-all can change
                        // the login user's check state in create mode.
                        foreach (BusinessUserEntity item in AuthorityUser)
                        {
                            item.Enabled = true;
                            SelectedUserItems.Add(item);
                        }
                    }
                }
                else
                {
                    //業務ユーザー取得
                    List<BusinessUserEntity> users = ctrlDb.GetBusinessAutorityList(Business.Id);

                    // Same ordering as create mode: higher authority value first, then user ID.
                    users = users
                    .OrderByDescending(u => u.Authority)
                    .ThenBy(u => u.UserId).ToList();


                    foreach (BusinessUserEntity item in users)
                    {
                        // The login user's row is disabled, so select-all leaves it untouched.
                        // Every other stored user is enabled. The row-click handler does not
                        // consult Enabled.
                        item.Enabled = item.UserId == LoginUserID ? false : true;
                        SelectedUserItems.Add(item);
                    }

                    // Debug log of how many business users were loaded in edit mode.
                    App.Log.D(string.Format(Properties.Resources.M2028, users.Count), MyLogger.GetComponent(MethodInfo.GetCurrentMethod()));
                }

                // ログインユーザーが一般ユーザーかつ、選択ユーザーが自分だけの場合、全選択のチェックボックスを無効にする
                // ※ 自分だけなので、「全選択」が不要のため。選択ユーザーが自分だけの場合は、全削除もできないため。
                if (LoginUserRole == UserEntity.Role_Normal &&
                    SelectedUserItems.Count == 1 &&
                    SelectedUserItems[0].UserId == LoginUserID)
                {
                    // A normal-role operator who is the only selected user gets the select-all
                    // checkbox disabled, since there is nothing else to select and deletion skips
                    // the login user anyway.
                    CheckBox SelectedUserList_UserCheckAll = FindUid(SelectedUserList, "UserCheckAll") as CheckBox;
                    SelectedUserList_UserCheckAll.IsEnabled = false;
                }

                // Apply writes to the database at once through UpdateBusinessUser, which uses
                // Business.Id. It is enabled only outside create mode. Submit is always enabled.
                if (FormEditMode == OperationMode_Create)
                {
                    Submit_Button.IsEnabled = true;
                    Apply_Button.IsEnabled = false;
                }
                else
                {
                    Submit_Button.IsEnabled = true;
                    Apply_Button.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                // ビジネスユーザー一覧の取得に失敗しました
                string errMsg = Properties.Resources.ErrBusinessUserListView_AccessDeniedBusinessUser;

                // The failure is logged with the exception and shown with this window as owner.
                // The window stays open with whatever was loaded.
                App.Log.E(errMsg, MyLogger.GetComponent(MethodInfo.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);

            }
        }

        /// <summary>
        /// The first click on an unfocused TextBox only focuses it and marks the event handled.
        /// This keeps the click from placing the caret and undoing the select-all done in
        /// OnGotFocus. Later clicks on the focused box pass through normally.
        /// </summary>
        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is TextBox box))
            {
                return;
            }

            if (!box.IsFocused)
            {
                box.Focus();
                e.Handled = true;
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox box))
            {
                return;
            }

            // Selecting all text on focus means typing replaces the previous search text.
            box.SelectAll();
        }

        #region 検索ユーザー

        private RelayCommand onSearchUser;
        /// <summary>
        /// 検索ユーザ
        /// </summary>
        public RelayCommand OnSearchUser
        {
            get
            {
                // Created on first read and reused afterwards. The filter only hides rows in the
                // view; their Selected flags stay as they are, which OnSelectedItem later detects.
                onSearchUser = onSearchUser ?? new RelayCommand
                (_ =>
                {
                    ICollectionView view = CollectionViewSource.GetDefaultView(CandidateUserItems);
                    if (view != null)
                    {
                        if (string.IsNullOrEmpty(SearchText))
                        {
                            // A null or empty SearchText removes the filter, so every candidate is
                            // shown again.
                            view.Filter = null;
                        }
                        else
                        {
                            // Matches a substring of either ID or name using string.IndexOf, which
                            // is case-sensitive and culture-aware. For example, "ab" matches ID
                            // "xab1" but not "XAB1". Assigning Filter refreshes the view at once.
                            view.Filter = (u) => (u as UserEntity).Id.IndexOf(SearchText) >= 0 || (u as UserEntity).Name.IndexOf(SearchText) >= 0;
                        }
                    }
                });
                return onSearchUser;
            }
        }
        #endregion

        #region 検索ユーザー_EventHandler

        /// <summary>
        /// 候補リストのユーザー全選択
        /// </summary>
        private void OnCandidateUserList_SelectAllUser(object sender, RoutedEventArgs e)
        {
            // Sets Selected on every candidate in the collection, including rows hidden by the
            // search filter. The indeterminate (null) state changes nothing.
            CheckBox cb = (sender as CheckBox);
            if (cb != null)
            {
                if (cb.IsChecked != null)
                {
                    foreach (UserEntity item in CandidateUserItems)
                    {
                        item.Selected = (bool)cb.IsChecked;
                    }
                }
            }
        }

        /// <summary>
        /// 1行選択
        /// </summary>
        private void OnCandidateUserListItemPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on a row that is not yet ListBox-selected toggles its check.
            // Already-selected rows fall through to default handling.
            ListBoxItem item = sender as ListBoxItem;
            if (item == null || item.IsSelected)
            {
                return;
            }

            if (!(item.Content is UserEntity user))
            {
                return;
            }

            user.Selected = !user.Selected;

            // Marking the event handled stops the ListBox from changing its own selection, so only
            // the Selected flag changes.
            e.Handled = true;

            // 候補リストのチェックボックス
            if (FindUid(CandidateUserList, "UserCheckAll") is CheckBox UserList_UserCheckAll)
            {
                //チェックされたユーザー
                int count = CandidateUserItems.Count(u => u.Selected);

                // Counts every candidate, including filtered-out ones. The header becomes checked,
                // unchecked or indeterminate through OperateCheckBox.
                UserList_UserCheckAll.IsChecked =
                OperateCheckBox(CandidateUserItems.Count, count);
            }
        }

        private RelayCommand onCandidateUserList_SortUserColumn;
        /// <summary>
        /// リストヘッダーを押下時の処理を行う
        /// </summary>
        public RelayCommand OnCandidateUserList_SortUserColumn
        {
            get
            {
                // The view is captured once when the command is first built. This stays correct
                // because CandidateUserItems is never replaced. The parameter h is the property
                // name to sort by.
                if (onCandidateUserList_SortUserColumn == null)
                {
                    //使用したビュー
                    ICollectionView view = CollectionViewSource.GetDefaultView(CandidateUserItems);

                    onCandidateUserList_SortUserColumn = onCandidateUserList_SortUserColumn ?? new RelayCommand(h =>
                    {
                        // SortDescription equality compares both property name and direction. Only
                        // a match on the same column in ascending order counts as the ascending
                        // case.
                        SortDescription ascCondition = new SortDescription(h as string, ListSortDirection.Ascending);
                        SortDescription descCondition = new SortDescription(h as string, ListSortDirection.Descending);

                        //Var0:条件(ascCondition・descCondition)がなにもない場合
                        if (view.SortDescriptions.Count <= 0)
                        {
                            // Click cycle: with no sort, the column sorts descending. If it is
                            // already ascending, it goes descending. Anything else, descending on
                            // this column or any sort on another column, becomes ascending. For
                            // example, clicking Name three times gives descending, ascending,
                            // descending, and then clicking Id gives ascending.
                            view.SortDescriptions.Add(descCondition);
                        }
                        //Var1:ascConditionの場合
                        else if (view.SortDescriptions[0] == ascCondition)
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(descCondition);
                        }
                        //Var2:ascCondition以外の場合
                        else
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(ascCondition);
                        }

                        //ICollectionViewLiveShapingへはキャストできない場合があるためその場合はRefresh
                        if ((view as ICollectionViewLiveShaping) != null)
                        {
                            ICollectionViewLiveShaping viewLive = view as ICollectionViewLiveShaping;
                            if (viewLive.CanChangeLiveSorting)
                            {
                                // When live sorting is available, the view also re-sorts as the
                                // named property changes on a row. Otherwise Refresh applies the
                                // new sort once.
                                viewLive.LiveSortingProperties.Add(h as string);
                                viewLive.IsLiveSorting = true;
                                return;
                            }
                        }
                        view.Refresh();
                    });
                }
                return onCandidateUserList_SortUserColumn;
            }
        }

        /// <summary>
        /// 列幅を調整する
        /// </summary>
        private void OnCandidateUserList_ViewLoaded(object sender, RoutedEventArgs e)
        {
            // On load, the list's template is walked: the first visual child, then its first child
            // as a ScrollViewer whose content is an ItemsPresenter. Any unexpected shape simply
            // leaves the widths unchanged.
            ListView listView = sender as ListView;
            if (listView == null)
            {
                return;
            }

            if (!(listView.View is GridView grid))
            {
                return;
            }

            if (VisualTreeHelper.GetChildrenCount(listView) <= 0)
            {
                return;
            }

            if (!(VisualTreeHelper.GetChild(listView, 0) is FrameworkElement header))
            {
                return;
            }

            if (!(VisualTreeHelper.GetChild(header, 0) is ScrollViewer scroll))
            {
                return;
            }


            //リストの横幅から選択ボックス列の幅を差し引いた値
            double width = (scroll.Content as ItemsPresenter).ActualWidth - grid.Columns[0].ActualWidth;
            // The width left after the checkbox column is split 2:3:2 over columns 1 to 3, so the
            // GridView needs at least four columns. For example, a presenter 730 wide with column
            // 0 at 30 leaves 700, so newWidth is 100 and the columns get 200, 300 and 200.
            if (width > 0)
            {
                //割り振られた横幅を2:3:2で配分する(1列目は選択ボックス)
                var columnsCount = 7;
                var newWidth = width / columnsCount;
                grid.Columns[1].Width = newWidth * 2;   //ユーザーID
                grid.Columns[2].Width = newWidth * 3;   //ユーザー名
                grid.Columns[3].Width = newWidth * 2;   //作成日時
            }
        }
        #endregion

        #region 選択ユーザー_EventHandler

        /// <summary>
        /// 選抜リストのユーザー全選択
        /// </summary>
        private void OnSelectedUserList_SelectAllUser(object sender, RoutedEventArgs e)
        {
            // Only enabled rows change, so the login user's disabled row keeps its state. For
            // example, with three rows and one disabled row left unchecked, checking the header
            // selects two of three, and the header is reset to indeterminate.
            CheckBox cb = (sender as CheckBox);
            if (cb != null)
            {
                if (cb.IsChecked != null)
                {
                    foreach (BusinessUserEntity item in SelectedUserItems)
                    {
                        if (item.Enabled)
                        {
                            item.Selected = (bool)cb.IsChecked;
                        }
                    }

                    // With an empty list there is nothing to count, and the header keeps the value
                    // the click gave it.
                    if (SelectedUserItems.Count > 0)
                    {
                        // チェックされた人数
                        int count = SelectedUserItems.Count(u => u.Selected);

                        cb.IsChecked = OperateCheckBox(SelectedUserItems.Count, count);
                    }

                }
            }
        }

        private RelayCommand onSelectedUserList_SortUserColumn;
        /// <summary>
        /// リストヘッダーを押下時の処理を行う
        /// </summary>
        public RelayCommand OnSelectedUserList_SortUserColumn
        {
            get
            {
                // Built once with the view captured at that moment, on the same pattern as the
                // candidate list's sort command. The difference is that the direction cycle is
                // reversed for the Authority column.
                if (onSelectedUserList_SortUserColumn == null)
                {
                    //使用したビュー
                    ICollectionView view = CollectionViewSource.GetDefaultView(SelectedUserItems);

                    onSelectedUserList_SortUserColumn = onSelectedUserList_SortUserColumn ?? new RelayCommand(h =>
                    {
                        SortDescription ascCondition = new SortDescription(h as string, ListSortDirection.Ascending);
                        SortDescription descCondition = new SortDescription(h as string, ListSortDirection.Descending);

                        // ソート対象カラムの名前が"Authority"の場合は、昇順、降順を反対にする
                        if (h.ToString() == "Authority")
                        {
                            ascCondition = new SortDescription(h as string, ListSortDirection.Descending);
                            descCondition = new SortDescription(h as string, ListSortDirection.Ascending);
                        }

                        //Var0:条件(ascCondition・descCondition)がなにもない場合
                        if (view.SortDescriptions.Count <= 0)
                        {
                            view.SortDescriptions.Add(descCondition);
                        }
                        //Var1:ascConditionの場合
                        else if (view.SortDescriptions[0] == ascCondition)
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(descCondition);
                        }
                        //Var2:ascCondition以外の場合
                        else
                        {
                            view.SortDescriptions.Clear();
                            view.SortDescriptions.Add(ascCondition);
                        }

                        //ICollectionViewLiveShapingへはキャストできない場合があるためその場合はRefresh
                        if ((view as ICollectionViewLiveShaping) != null)
                        {
                            ICollectionViewLiveShaping viewLive = view as ICollectionViewLiveShaping;
                            if (viewLive.CanChangeLiveSorting)
                            {
                                // Same live-sorting or Refresh choice as for the candidate list.
                                viewLive.LiveSortingProperties.Add(h as string);
                                viewLive.IsLiveSorting = true;
                                return;
                            }
                        }
                        view.Refresh();
                    });
                }
                return onSelectedUserList_SortUserColumn;
            }
        }

        /// <summary>
        /// 列幅を調整する
        /// </summary>
        private void OnSelectedUserList_ViewLoaded(object sender, RoutedEventArgs e)
        {
            // Same template walk and 2:3:2 width split as for the candidate list, applied to the
            // selected list.
            ListView listView = sender as ListView;
            if (listView == null)
            {
                return;
            }

            if (!(listView.View is GridView grid))
            {
                return;
            }

            if (VisualTreeHelper.GetChildrenCount(listView) <= 0)
            {
                return;
            }

            if (!(VisualTreeHelper.GetChild(listView, 0) is FrameworkElement header))
            {
                return;
            }

            if (!(VisualTreeHelper.GetChild(header, 0) is ScrollViewer scroll))
            {
                return;
            }


            //リストの横幅から選択ボックス列の幅を差し引いた値
            double width = (scroll.Content as ItemsPresenter).ActualWidth - grid.Columns[0].ActualWidth;
            if (width > 0)
            {
                //割り振られた横幅を2:3:2で配分する(1列目は選択ボックス)
                var columnsCount = 7;
                var newWidth = width / columnsCount;
                grid.Columns[1].Width = newWidth * 2;   //ユーザーID
                grid.Columns[2].Width = newWidth * 3;   //ユーザー名
                grid.Columns[3].Width = newWidth * 2;
            }
        }

        /// <summary>
        /// 1行選択
        /// </summary>
        private void OnSelectedUserList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked checkbox or text block carries the row's user ID in its Tag. Any other
            // sender is ignored.
            string objName = null;
            if (sender is CheckBox)
            {
                CheckBox cb = sender as CheckBox;
                objName = cb.Tag.ToString();
                if (objName == null)
                {
                    return;
                }
            }
            else if (sender is TextBlock)
            {
                TextBlock tb = sender as TextBlock;
                objName = tb.Tag.ToString();
                if (objName == null)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            BusinessUserEntity user = new BusinessUserEntity();
            // The loop does not stop at a match, so with duplicate IDs the last match is toggled.
            // OnSelectedItem never adds an ID twice. With no match, a fresh throwaway entity is
            // toggled and the list is unaffected.
            foreach (BusinessUserEntity item in SelectedUserItems)
            {
                if (objName == item.UserId.ToString())
                {
                    user = item;
                }
            }

            // Enabled is not checked here, so a click toggles even rows that select-all leaves
            // alone.
            user.Selected = !user.Selected;

            e.Handled = true;

            // 選択リストのチェックボックス
            CheckBox itemChecked = FindUid(SelectedUserList, "UserCheckAll") as CheckBox;
            if (itemChecked != null)
            {
                // チェックされた人数
                int count = SelectedUserItems.Count(u => u.Selected);

                itemChecked.IsChecked = OperateCheckBox(SelectedUserItems.Count, count);
            }
        }
        #endregion

        #region コントロール個別詳細
        /// <summary>
        /// 子孫要素からUidが一致する要素を検索して取得する
        /// </summary>
        private static UIElement FindUid(UIElement parent, string uid)
        {
            // Depth-first search in child order that returns the first descendant whose Uid
            // matches, or null when none does. The parent itself is never tested.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            if (count == 0)
            {
                return null;
            }

            for (int i = 0; i < count; i++)
            {
                UIElement child = VisualTreeHelper.GetChild(parent, i) as UIElement;
                if (child != null)
                {
                    if (child.Uid == uid)
                    {
                        return child;
                    }
                    else
                    {
                        child = EditBusinessUserWindow.FindUid(child, uid);
                        if (child != null)
                        {
                            return child;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region プロパティ変更

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. With no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region チェックボックス選択状態管理
        /// <summary>
        /// チェックボックスの状態を返す
        /// </summary>
        /// <param name="allNum">リストに存在する行数</param>
        /// <param name="checkNum">チェックされている行数</param>
        private Boolean? OperateCheckBox(int allNum, int checkNum)
        {
            // Maps counts to a tri-state value. For example, (5,0) gives false, (5,5) gives true
            // and (5,2) gives null. (0,0) gives false because zero is tested first, and a checkNum
            // above allNum also stays false.
            Boolean? result = false;

            if (checkNum == 0)
            {
                result = false;
            }
            else if (checkNum == allNum)
            {
                result = true;
            }
            else if (checkNum < allNum)
            {
                result = null;
            }

            return result;
        }
        #endregion

        #region 選択した条件で追加する

        private RelayCommand onSelectedItem;
        /// <summary>
        /// 選択した条件で追加
        /// </summary>
        public RelayCommand OnSelectedItem
        {
            get
            {
                onSelectedItem = onSelectedItem ?? new RelayCommand
                (_ =>
                {
                    // AllItems holds every checked candidate, including those hidden by the search
                    // filter. SelectedItems walks CandidateUserList.Items, which holds only the
                    // rows visible through the filtered view.
                    List<UserEntity> AllItems = CandidateUserItems.Where(i => i.Selected).ToList();

                    //DataGrid上のユーザー
                    var SelectedItems = new List<UserEntity>();

                    foreach (UserEntity item in CandidateUserList.Items)
                    {
                        if (item.Selected)
                        {
                            SelectedItems.Add(item);
                        }
                    }

                    //件数が異なる場合表示内容から追加
                    string msg = AllItems.Count != SelectedItems.Count ?
                        Properties.Resources.ConfirmEditBusinessUser_AddUserIncHide :
                        Properties.Resources.ConfirmEditBusinessUser_AddUser;

                    //追加確認メッセージ
                    if (!MyMessage.ShowConfirmMessage(Properties.Resources.EditBusinessUserWindow_Title, msg, this))
                    {
                        return;
                    }

                    // Every checked candidate is added, including hidden ones, unless its ID is
                    // already present. New rows get normal authority and are enabled. Each
                    // candidate is unchecked whether it was added or not.
                    foreach (UserEntity item in AllItems)
                    {
                        if (!SelectedUserItems.Any(i => i.UserId.Equals(item.Id)))
                        {
                            SelectedUserItems.Add(new BusinessUserEntity()
                            {
                                UserId = item.Id,
                                UserName = item.Name,
                                Authority = BusinessUserEntity.Authority_Normal,
                                Enabled = true,
                            });
                        }

                        item.Selected = false;
                    }

                    //ユーザー一覧リストの全選択チェックボックスを外す
                    CheckBox UserList_UserCheckAll = FindUid(CandidateUserList, "UserCheckAll") as CheckBox;
                    // All candidates were just unchecked, so the candidate header is cleared to
                    // match.
                    UserList_UserCheckAll.IsChecked = false;

                    // 選択リストのチェックボックス
                    CheckBox itemChecked = FindUid(SelectedUserList, "UserCheckAll") as CheckBox;

                    // チェックされた人数
                    int count = SelectedUserItems.Count(u => u.Selected);

                    // The header is recomputed and re-enabled, then disabled again only in the
                    // case of a normal-role operator who is the sole selected user.
                    itemChecked.IsChecked = OperateCheckBox(SelectedUserItems.Count, count);
                    itemChecked.IsEnabled = true;

                    //ログインユーザーが一般ユーザーかつチェック選択ユーザーが自分だけの場合
                    if (LoginUserRole == UserEntity.Role_Normal &&
                        SelectedUserItems.Count == 1 &&
                        SelectedUserItems[0].UserId == LoginUserID)
                    {
                        //全選択チェックボックスを無効化
                        itemChecked.IsEnabled = false;
                    }
                },
                 _ =>
                 {
                     //検索ユーザーに選択済みのものがあるか
                     bool searchUserChecked = false;

                     // The add command can run only when at least one visible candidate is
                     // checked. Checked users hidden by the filter do not enable it on their own.
                     foreach (UserEntity item in CandidateUserList.Items)
                     {
                         if (item.Selected)
                         {
                             searchUserChecked = true;
                             break;
                         }
                     }

                     //条件を満たした場合
                     return searchUserChecked;

                 });

                return onSelectedItem;
            }
        }

        #endregion

        #region 選択ユーザー削除

        private RelayCommand onDeleteSelectedItem;
        /// <summary>
        /// 選択ユーザーを削除する
        /// </summary>
        public RelayCommand OnDeleteSelectedItem
        {
            get
            {
                onDeleteSelectedItem = onDeleteSelectedItem ?? new RelayCommand
                (_ =>
                {
                    // ToList takes a snapshot, so removing from the collection does not disturb
                    // the loop. The login user is kept even when checked.
                    foreach (BusinessUserEntity item in SelectedUserItems.Where(i => i.Selected).OrderBy(o => o.UserId).ToList())
                    {
                        //ログインユーザー自身は削除しない
                        if (LoginUserID != item.UserId)
                        {
                            SelectedUserItems.Remove(item);
                        }
                    }

                    // 選択リストのチェックボックス
                    CheckBox itemChecked = FindUid(SelectedUserList, "UserCheckAll") as CheckBox;

                    // 選択リストチェックボックスのチェック数
                    int count = SelectedUserItems.Count(u => u.Selected);

                    // A checked login-user row survives deletion, so the header can end up checked
                    // or indeterminate rather than cleared.
                    itemChecked.IsChecked = OperateCheckBox(SelectedUserItems.Count, count);
                    itemChecked.IsEnabled = true;

                    //ログインユーザーが一般ユーザーかつチェック選択ユーザーが自分だけの場合
                    if (LoginUserRole == UserEntity.Role_Normal &&
                        SelectedUserItems.Count == 1 &&
                        SelectedUserItems[0].UserId == LoginUserID)
                    {
                        //全選択チェックボックスを無効化
                        itemChecked.IsEnabled = false;
                    }
                });
                return onDeleteSelectedItem;
            }
        }



        #endregion

        #region OK(閉じる)ボタンを押したとき

        private RelayCommand onOK = null;
        /// <summary>
        /// 完了ボタン
        /// </summary>
        public RelayCommand OnOK
        {
            get
            {
                // Each row is copied into a new entity carrying only UserId, UserName and
                // Authority, so Selected and Enabled are not passed on to the caller.
                onOK = onOK ?? new RelayCommand(_ =>
                {
                    AuthorityUser = new List<BusinessUserEntity>();
                    foreach (BusinessUserEntity item in SelectedUserItems)
                    {
                        BusinessUserEntity user = new BusinessUserEntity();
                        user.UserId = item.UserId;
                        user.UserName = item.UserName;
                        user.Authority = item.Authority;
                        AuthorityUser.Add(user);
                    }

                    // Only edit mode writes to the database. If the write fails, the window stays
                    // open. In create mode the caller receives AuthorityUser instead.
                    if (FormEditMode == OperationMode_Edit)
                    {
                        if (!UpdateBusinessUser())
                        {
                            return;
                        }
                    }
                    // Setting DialogResult closes the dialog, and ShowDialog returns true.
                    DialogResult = true;
                });

                return onOK;
            }
        }

        #endregion

        #region 適用ボタンを押したとき

        private RelayCommand onApply = null;
        /// <summary>
        /// 適用ボタン
        /// </summary>
        public RelayCommand OnApply
        {
            get
            {
                onApply = onApply ?? new RelayCommand(_ =>
                {
                    // The result is ignored and the window stays open either way. On failure,
                    // UpdateBusinessUser has already logged and shown the error.
                    UpdateBusinessUser();
                });

                return onApply;
            }
        }

        #endregion
        /// <summary>
        /// Runs the authority check first and returns false without writing when it fails.
        /// Otherwise it writes the selected rows inside a modal progress window, and it returns
        /// true only when no error surfaced.
        /// </summary>
        private bool UpdateBusinessUser()
        {
            // 認可チェックを行い、更新出来ない場合はfalseを返却し、ダイアログは閉じない
            if (!App.GetCurrent().CheckBusinessAuthority(this, Business.Id))
            {
                return false;
            }

            try
            {
                // データベースコントローラー
                DatabaseController ctrlDb = App.GetCurrent().CurrentData.DB;

                ProgressWindow progWin = new ProgressWindow(Properties.Resources.Progress_AddRecord,
                () =>
                {
                    // ToList runs when the progress window executes this action, so the rows
                    // written are those present at that moment.
                    ctrlDb.UpdateBusinessUser(Business.Id, SelectedUserItems.ToList());
                })
                {
                    Owner = this,
                };
                // ShowDialog blocks until the progress window closes, so the checks below see the
                // finished outcome.
                progWin.ShowDialog();

                // エラーチェック
                if (!progWin.Completed && progWin.Error != null)
                {
                    throw progWin.Error;
                }
            }
            catch (Exception ex)
            {
                //ビジネスユーザーの編集に失敗しました
                string errMsg = Properties.Resources.ErrEditBusinessUser_FailedUpdateRecord;

                App.Log.E(errMsg, MyLogger.GetComponent(MethodInfo.GetCurrentMethod()), ex);
                MyMessage.ShowErrorMessage(this.Title + Properties.Resources.Err_Title, errMsg, this);

                return false;
            }

            //業務ユーザー更新のログ出力
            App.Log.I(string.Format(Properties.Resources.M2027, Business.Name), MyLogger.GetComponent(MethodInfo.GetCurrentMethod()));
            return true;
        }
    }
}
