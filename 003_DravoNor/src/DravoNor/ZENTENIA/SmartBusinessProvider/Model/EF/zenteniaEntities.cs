/*
 * Entity Framework 6 DbContext for the database-first model, which lives in embedded .csdl, .ssdl
 * and .msl resources. The constructor hands an EntityClient connection string straight to
 * DbContext. That string must therefore name the embedded metadata and the Npgsql provider; a
 * plain PostgreSQL connection string would not locate the model. Each DbSet property exposes one
 * table. Its name has to match an entity set in the embedded model, or mapping fails when the
 * context first touches that set.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System.Data.Entity;

    /// <summary>
    /// データベースファーストのコンテキスト。モデルは Database.csdl/.ssdl/.msl (埋め込みリソース) にある
    /// </summary>
    public partial class zenteniaEntities : DbContext
    {
        /// <summary>
        /// EntityClient 接続文字列 (metadata=…;provider=Npgsql;provider connection string=…) から作成する
        /// </summary>
        public zenteniaEntities(string entityConnectionString)
            : base(entityConnectionString)
        {
        }

        /// <summary>
        /// The sets are virtual so they can be overridden, for example by a test double. DbContext
        /// assigns them through the public setters when the context is constructed, so they are not
        /// null afterwards.
        /// </summary>
        public virtual DbSet<m_user> m_user { get; set; }
        public virtual DbSet<m_business> m_business { get; set; }
        public virtual DbSet<m_element> m_element { get; set; }
        public virtual DbSet<m_sub_element> m_sub_element { get; set; }
        public virtual DbSet<m_conversion> m_conversion { get; set; }
        public virtual DbSet<m_display_item> m_display_item { get; set; }
        public virtual DbSet<m_display_item_type> m_display_item_type { get; set; }
        public virtual DbSet<m_environment> m_environment { get; set; }
        public virtual DbSet<m_form> m_form { get; set; }
        public virtual DbSet<m_original_form> m_original_form { get; set; }
        public virtual DbSet<m_form_page> m_form_page { get; set; }
        public virtual DbSet<m_link> m_link { get; set; }
        public virtual DbSet<m_sub_link> m_sub_link { get; set; }
        public virtual DbSet<m_insert_link> m_insert_link { get; set; }
        public virtual DbSet<m_output_setting> m_output_setting { get; set; }
        public virtual DbSet<m_output_files_setting> m_output_files_setting { get; set; }
        public virtual DbSet<t_business_action_log> t_business_action_log { get; set; }
        public virtual DbSet<t_business_authority> t_business_authority { get; set; }
        public virtual DbSet<t_business_record> t_business_record { get; set; }
        public virtual DbSet<t_defect_notice> t_defect_notice { get; set; }
        public virtual DbSet<t_element_data> t_element_data { get; set; }
        public virtual DbSet<t_print_setting> t_print_setting { get; set; }
        public virtual DbSet<t_unknown_form> t_unknown_form { get; set; }
    }
}
