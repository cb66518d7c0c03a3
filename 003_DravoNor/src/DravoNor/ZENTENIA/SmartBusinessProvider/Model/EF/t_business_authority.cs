/*
 * Entity Framework row type for t_business_authority, which pairs a business with a user id and an
 * authority value.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 業務権限 (t_business_authority)
    /// </summary>
    public partial class t_business_authority
    {
        public int business_id { get; set; }
        public string user_id { get; set; }
        public int authority { get; set; }
        public DateTime authorization_date { get; set; }
    }
}
