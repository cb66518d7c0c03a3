/*
 * Model of an m_output_setting row together with its output file settings. The copy constructor
 * makes a deep copy, so an edit can work on it and be thrown away without touching the original.
 */
using System.Collections.Generic;
using System.Linq;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Model
{
    /// <summary>
    /// 出力設定 (m_output_setting)
    /// </summary>
    public class OutputSettingEntity
    {
        /// <summary>
        /// Flag values, 0 for off and 1 for on, for OutputConfirming and OutputRecordDelete.
        /// </summary>
        public const int OutputConfirming_No = 0;
        public const int OutputConfirming_Yes = 1;
        public const int OutputRecordDelete_No = 0;
        public const int OutputRecordDelete_Yes = 1;

        /// <summary>出力ID</summary>
        public int Id { get; set; }
        public int BusinessId { get; set; }
        public int OutputConfirming { get; set; }
        public int OutputRecordDelete { get; set; }
        /// <summary>
        /// Starts empty. After the copy constructor it is null if src held a null list.
        /// </summary>
        public List<OutputFilesSettingEntity> OutputFileSetting { get; set; } = new List<OutputFilesSettingEntity>();
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public string Ext { get; set; }

        public OutputSettingEntity()
        {
        }

        /// <summary>
        /// コピーコンストラクタ (null は空の設定)
        /// </summary>
        public OutputSettingEntity(OutputSettingEntity src)
        {
            // A null src yields an empty setting: ints 0, strings null and an empty file list.
            if (src == null) return;
            Id = src.Id;
            BusinessId = src.BusinessId;
            OutputConfirming = src.OutputConfirming;
            OutputRecordDelete = src.OutputRecordDelete;
            // Each file setting goes through its own copy constructor, so the copy gets new
            // objects. A null list stays null, and a null entry becomes an empty
            // OutputFilesSettingEntity.
            OutputFileSetting = src.OutputFileSetting?.Select(s => new OutputFilesSettingEntity(s)).ToList();
            SettingName = src.SettingName;
            SettingValue = src.SettingValue;
            Ext = src.Ext;
        }
    }
}
