/*
 * Entity Framework row type for m_user, including the stored password column. UserEntity has no
 * password field, so that value stays on this type.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// ユーザ (m_user)
    /// </summary>
    public partial class m_user
    {
        public string user_id { get; set; }
        public string user_name { get; set; }
        public int role { get; set; }
        public string password { get; set; }
        public DateTime create_date { get; set; }
    }
}
