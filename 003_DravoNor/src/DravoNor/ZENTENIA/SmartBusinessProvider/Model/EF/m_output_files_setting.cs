/*
 * Entity for one m_output_files_setting row of a business. The file name, extension, path,
 * encoding name and custom format are strings, while the format, escape, mode and order are plain
 * integers; output_files_id and output_id are separate integer IDs.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF
{
    using System;

    /// <summary>
    /// 出力ファイル設定 (m_output_files_setting)
    /// </summary>
    public partial class m_output_files_setting
    {
        public int output_files_id { get; set; }
        public int output_id { get; set; }
        public int business_id { get; set; }
        public string output_files_name { get; set; }
        public string output_files_ext { get; set; }
        public string output_files_path { get; set; }
        public int output_files_format { get; set; }
        public string output_files_encoding { get; set; }
        public int output_files_escape { get; set; }
        public string output_files_customformat { get; set; }
        public int output_files_mode { get; set; }
        public int output_order { get; set; }
    }
}
