/*
 * Holds one user's authority over a business, as shown in an editable list. Authority, Enabled and
 * Selected raise PropertyChanged, so bound list controls follow their changes. BusinessID, UserId
 * and UserName do not raise it, so changes to them after binding are not shown.
 */
using System.ComponentModel;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 業務利用者 (t_business_authority)
    /// </summary>
    public class BusinessUserEntity : INotifyPropertyChanged
    {
        /// <summary>一般</summary>
        public const int Authority_Normal = 0;
        /// <summary>業務管理者</summary>
        public const int Authority_BusinessManager = 1;

        public event PropertyChangedEventHandler PropertyChanged;

        public int BusinessID { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }

        private int authority;
        public int Authority
        {
            get { return authority; }
            set { authority = value; OnPropertyChanged("Authority"); }
        }

        /// <summary>
        /// Starts as true, so each row can be operated unless code sets it otherwise.
        /// </summary>
        private bool enabled = true;
        /// <summary>一覧で操作可能か</summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; OnPropertyChanged("Enabled"); }
        }

        private bool selected;
        /// <summary>一覧のチェック状態</summary>
        public bool Selected
        {
            get { return selected; }
            set { selected = value; OnPropertyChanged("Selected"); }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
