/*
 * Reads forms, sub-elements and output settings for a business. Each public method passes a lambda
 * to InvokeAndDispose and queries through p.Ctx inside it, then turns the rows into entity objects
 * before returning. LoadSubElementsByForm calls LoadSubElements once per element.
 * GetOutputSettings runs one query for the output settings and then one more per setting for its
 * file settings. It copies each row into an entity and detaches the row from the context once it
 * has been copied.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Dalvoria.Util;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model.EF;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// フォーム・出力設定関連のDBコントローラ
    /// </summary>
    internal partial class DatabaseController : DatabaseControl
    {
        #region 要素マスタ関連

        /// <summary>
        /// 子要素情報の取得
        /// </summary>
        /// <param name="elementId">要素ID</param>
        public List<SubElementEntity> LoadSubElements(int elementId)
        {
            // Rows come back ordered by sub_element_order, and an element with no sub-element rows
            // yields an empty list rather than null.
            return InvokeAndDispose(
                p =>
                {
                    return
                        (from se in p.Ctx.m_sub_element
                         where se.element_id == elementId
                         orderby se.sub_element_order
                         select new SubElementEntity
                         {
                             Id = se.sub_element_id,
                             Name = se.sub_element_name,
                             Order = se.sub_element_order,
                             ElementId = se.element_id,
                         }).ToList();
                });
        }

        /// <summary>
        /// フォームに含まれる要素の子要素情報を取得する
        /// </summary>
        /// <param name="form">フォーム</param>
        public void LoadSubElementsByForm(FormEntity form, int businessId)
        {
            // Each element gets its own LoadSubElements call, so a form with 3 elements runs 3
            // separate queries; each element's SubElements is replaced, not merged.
            form.Elements.ForEach(e =>
            {
                e.SubElements = LoadSubElements(e.Id);
            });
        }

        #endregion

        #region フォーム・出力設定管理関連

        /// <summary>
        /// 出力確認画面で表示するオリジナルフォームを有しているかどうか調べる
        /// </summary>
        /// <param name="businessId">業務ID</param>
        /// <returns>出力確認画面で表示するフォーム有無</returns>
        public bool HasOriginalOutputForm(int businessId)
        {
            // The method returns exactly the boolean produced by the lambda.
            if (InvokeAndDispose(
                p =>
                {
                    // The join keeps only forms that have a matching m_original_form row. For
                    // example, if a business has forms 1 and 2 and only form 2 has an
                    // original-form row, the list holds form 2 and the result is true. A form with
                    // several original-form rows appears several times, which still only matters
                    // as a count above zero.
                    var catchList =
                        (from f in p.Ctx.m_form
                         join o in p.Ctx.m_original_form.DefaultIfEmpty() on f.form_id equals o.form_id
                         where f.business_id == businessId
                         where o != null
                         select f).ToList();

                    return catchList != null && catchList.Count > 0;

                }) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 印刷物の出力画面で表示するオリジナルフォームを有しているかどうか調べる
        /// </summary>
        /// <param name="businessId">業務ID</param>
        /// <returns>印刷物の出力画面で表示するフォーム有無</returns>
        public bool HasOriginalInsertPrintForm(int businessId)
        {
            if (InvokeAndDispose(
                p =>
                {
                    // Same join as HasOriginalOutputForm plus a filter on FormType_InsertPrint. A
                    // business whose original forms are all of another type gets true there but
                    // false here.
                    var catchList =
                        (from f in p.Ctx.m_form
                         join o in p.Ctx.m_original_form.DefaultIfEmpty() on f.form_id equals o.form_id
                         where f.business_id == businessId
                         where o != null
                         where o.form_type == OriginalFormEntity.FormType_InsertPrint
                         select f).ToList();

                    return catchList != null && catchList.Count > 0;

                }) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region 出力設定(過渡期対処)

        /// <summary>
        /// 出力設定の取得
        /// </summary>
        /// <param name="outputId">出力ID
        /// 0より大きい値が指定された場合はその出力IDを持つ出力設定のみが取得対象になる</param>
        /// <param name="businessId">業務ID</param>
        /// <returns>出力設定情報</returns>
        /// <remarks>
        /// SBP-GetOutputSetting-00001
        /// </remarks>
        public List<OutputSettingEntity> GetOutputSettings(int outputId, int businessId)
        {
            // The filter is applied only when outputId is above zero, so 0 and negative values
            // such as -1 both return every setting of the business, ordered by output_id.
            return InvokeAndDispose(
                p =>
                {
                    // 出力IDで指定された出力設定を取得する
                    // ※出力IDを指定しない場合は業務の出力設定すべてを取得する

                    var os_query = 0 < outputId ?
                        (from os in p.Ctx.m_output_setting
                         where os.business_id == businessId
                         where os.output_id == outputId
                         orderby os.output_id
                         select os).ToList() :
                        (from os in p.Ctx.m_output_setting
                         where os.business_id == businessId
                         orderby os.output_id
                         select os).ToList();

                    // The capacity is preset to the row count because each row becomes exactly one
                    // entity.
                    var outputSettingList = new List<OutputSettingEntity>(os_query.Count);

                    // File settings are matched on both output_id and business_id, so rows that
                    // share an output_id in another business are not attached. They are added in
                    // output_order.
                    foreach (var os in os_query)
                    {
                        //出力確定、出力レコード削除、出力ファイル上書きモード情報を取得する
                        var outputSetting = new OutputSettingEntity(null)
                        {
                            Id = os.output_id,
                            BusinessId = os.business_id,
                            OutputConfirming = os.output_confirming,
                            OutputRecordDelete = os.output_record_delete,
                            OutputFileSetting =  new List<OutputFilesSettingEntity>(),
                        };

                        // 出力IDに紐づく出力ファイル設定を取得する
                        foreach (var ofs in
                            (from ofs in p.Ctx.m_output_files_setting
                             where ofs.output_id == os.output_id
                             where ofs.business_id == os.business_id
                             orderby ofs.output_order
                             select ofs).ToList())
                        {

                            // Every column is copied before the row is detached, so the entity
                            // keeps its values after the context stops tracking the row.
                            outputSetting.OutputFileSetting.Add(new OutputFilesSettingEntity(null)
                            {
                                Id = ofs.output_files_id,
                                OutputId = ofs.output_id,
                                BusinessId = ofs.business_id,
                                OutputFilesName = ofs.output_files_name,
                                OutputFilesExt = ofs.output_files_ext,
                                OutputFilesPath = ofs.output_files_path,
                                OutputFilesFormat = ofs.output_files_format,
                                OutputFilesEncoding = ofs.output_files_encoding,
                                OutputFilesEscape = ofs.output_files_escape,
                                OutputFilesCustomFormat = ofs.output_files_customformat,
                                OutputFilesMode = ofs.output_files_mode,
                                OutputOrder = ofs.output_order,
                            });

                            ((IObjectContextAdapter)p.Ctx).ObjectContext.Detach(ofs);
                        }

                        // A setting is added only after all of its file settings have been
                        // collected; one with no file rows still appears with an empty
                        // OutputFileSetting list.
                        outputSettingList.Add(outputSetting);

                        ((IObjectContextAdapter)p.Ctx).ObjectContext.Detach(os);
                    }

                    // An empty list is returned when nothing matches.
                    return outputSettingList;

                });
        }

        #endregion
    }

    /// <summary>
    /// DB関連の例外
    /// </summary>
    [Serializable]
    public class DatabaseExceptionWrapper : Exception
    {
        /// <summary>
        /// The constructors follow the usual exception pattern: empty, message, and message with
        /// inner exception.
        /// </summary>
        public DatabaseExceptionWrapper()
        {
        }

        public DatabaseExceptionWrapper(string message) : base(message)
        {
        }

        /// <summary>
        /// The protected serialization constructor restores the base exception data when a
        /// [Serializable] instance is deserialized.
        /// </summary>
        protected DatabaseExceptionWrapper(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public DatabaseExceptionWrapper(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
