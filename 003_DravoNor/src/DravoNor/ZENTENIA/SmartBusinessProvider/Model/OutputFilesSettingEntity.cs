/*
 * Model of one m_output_files_setting row, describing one output file of an output setting. Its
 * int fields take the constant groups declared here: Format is Default, Custom or Image; Escape is
 * No, Csv or Xml; Mode is Error, OverWrite or Append. Encoding has both an int position and a
 * saved string name. The copy constructor lets OutputSettingEntity copy its file list deeply.
 */
namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 出力ファイル設定 (m_output_files_setting)
    /// </summary>
    public class OutputFilesSettingEntity
    {
        /// <summary>
        /// Values for OutputFilesFormat: 0 default, 1 custom, 2 image.
        /// </summary>
        public const int OutputFilesFormat_Default = 0;
        public const int OutputFilesFormat_Custom = 1;
        public const int OutputFilesFormat_Image = 2;
        /// <summary>文字コード選択の位置</summary>
        public const int OutputFilesEncoding_Utf8 = 0;
        /// <summary>
        /// Shift_JIS is the second choice (index 1); the matching saved name is
        /// OutputFilesEncodingStr_Shiftjis.
        /// </summary>
        public const int OutputFilesEncoding_Shiftjis = 1;
        /// <summary>保存する文字コード名</summary>
        public const string OutputFilesEncodingStr_Utf8 = "UTF-8";
        public const string OutputFilesEncodingStr_Shiftjis = "Shift_JIS";
        /// <summary>
        /// Values for OutputFilesEscape: 0 none, 1 CSV-style, 2 XML-style.
        /// </summary>
        public const int OutputFilesEscape_No = 0;
        public const int OutputFilesEscape_Csv = 1;
        public const int OutputFilesEscape_Xml = 2;
        /// <summary>既存ファイルがあればエラー</summary>
        public const int OutputFilesMode_Error = 0;
        /// <summary>
        /// Values for OutputFilesMode after Error (0): 1 overwrites and 2 appends.
        /// </summary>
        public const int OutputFilesMode_OverWrite = 1;
        public const int OutputFilesMode_Append = 2;

        public int Id { get; set; }
        public int OutputId { get; set; }
        public int BusinessId { get; set; }
        public string OutputFilesName { get; set; }
        public string OutputFilesExt { get; set; }
        public string OutputFilesPath { get; set; }
        public int OutputFilesFormat { get; set; }
        /// <summary>
        /// Holds the saved name, such as "UTF-8" or "Shift_JIS", not the int position used by the
        /// selection.
        /// </summary>
        public string OutputFilesEncoding { get; set; }
        public int OutputFilesEscape { get; set; }
        public string OutputFilesCustomFormat { get; set; }
        public int OutputFilesMode { get; set; }
        public int OutputOrder { get; set; }

        public OutputFilesSettingEntity()
        {
        }

        /// <summary>
        /// コピーコンストラクタ (null は空の設定)
        /// </summary>
        public OutputFilesSettingEntity(OutputFilesSettingEntity src)
        {
            // A null src leaves every field at its default (ints 0, strings null), so the result
            // is an empty setting instead of an exception.
            if (src == null) return;
            // Every field is an int or an immutable string, so this field-by-field copy shares
            // nothing mutable with src.
            Id = src.Id;
            OutputId = src.OutputId;
            BusinessId = src.BusinessId;
            OutputFilesName = src.OutputFilesName;
            OutputFilesExt = src.OutputFilesExt;
            OutputFilesPath = src.OutputFilesPath;
            OutputFilesFormat = src.OutputFilesFormat;
            OutputFilesEncoding = src.OutputFilesEncoding;
            OutputFilesEscape = src.OutputFilesEscape;
            OutputFilesCustomFormat = src.OutputFilesCustomFormat;
            OutputFilesMode = src.OutputFilesMode;
            OutputOrder = src.OutputOrder;
        }
    }
}
