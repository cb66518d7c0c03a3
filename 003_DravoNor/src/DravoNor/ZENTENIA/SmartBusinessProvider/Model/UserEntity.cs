/*
 * User model for lists that can be bound. Role takes Role_Normal (0) or Role_Administrator (1),
 * and Selected carries a list's check state. Copying goes through one private Copy, which both the
 * copy constructor and the public Copy use.
 */
using System;
using System.ComponentModel;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// ユーザ情報 (m_user)
    /// </summary>
    public class UserEntity : INotifyPropertyChanged
    {
        /// <summary>一般ユーザ</summary>
        public const int Role_Normal = 0;
        /// <summary>管理者</summary>
        public const int Role_Administrator = 1;

        /// <summary>
        /// Only the Selected setter raises this event. Changes to Id, Name, Role or CreateTime are
        /// not announced, so a bound view will not refresh for them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string Name { get; set; }
        public int Role { get; set; }
        public DateTime CreateTime { get; set; }

        private bool selected;
        /// <summary>一覧のチェック状態</summary>
        public bool Selected
        {
            get { return selected; }
            // Raised on every assignment, even when the value does not change.
            set { selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Selected")); }
        }

        public UserEntity()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        public UserEntity(UserEntity src)
        {
            // Fills this new object from src by calling the private Copy; a null src throws
            // NullReferenceException.
            src.Copy(this);
        }

        /// <summary>
        /// 自身の値を dest へコピーする
        /// </summary>
        public void Copy(ref UserEntity dest)
        {
            // dest is filled in place and never replaced, so the caller's variable still points to
            // the same object afterwards.
            Copy(dest);
        }

        private void Copy(UserEntity dest)
        {
            dest.Id = Id;
            dest.Name = Name;
            dest.Role = Role;
            dest.CreateTime = CreateTime;
            // Assigning through the property raises dest's PropertyChanged, so a view bound to
            // dest updates its check state.
            dest.Selected = Selected;
        }
    }
}
