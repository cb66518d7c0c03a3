/*
 * Converts between a transposed CSV layout and lists of ElementEntity and RecordEntity objects. In
 * that layout each row starts with a tag in its first cell, matched ignoring case, and each later
 * column describes one element. Reading runs ReadFile, then GetElementData, which sets Eol, then
 * GetRecordData, which needs that Eol and the returned elements to find each record's end flag and
 * to map columns to elements. Writing runs SetElementData, which replaces Lines with the
 * definition rows, then SetRecordData, which appends one block of rows per record, then WriteFile.
 * Lines and Eol are the only state the methods share, and the ids generated here for new items are
 * negative and count down from -1.
 */
using DravoNor.ZENTENIA.RLShared;
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl
{
    /// <summary>
    /// Lines holds the file row by row, with each row's tag in cell 0. After GetElementData, Eol is
    /// the number of element columns in the tag-stripped Element row, and it is also the index of
    /// the record-end flag in every tag-stripped row of the data area. After SetElementData without
    /// ids, Eol instead counts the columns built before the EOL column, header column included.
    /// </summary>
    class CsvController
    {
        /// <summary>
        /// エレメントデータを識別するタグ
        /// </summary>
        private const string TagId = "ID";

        /// <summary>
        /// エレメントデータを識別するタグ
        /// </summary>
        private const string TagElement = "Element";

        /// <summary>
        /// エレメント種別を識別するタグ
        /// </summary>
        private const string TagType = "Type";

        /// <summary>
        /// サブエレメント名を識別するタグ
        /// </summary>
        private const string TagSub = "Sub";

        /// <summary>
        /// サブエレメント名の終端を識別するタグ
        /// </summary>
        private const string TagSubEnd = "SubEnd";

        /// <summary>
        /// 選択可能な最小数を識別するタグ
        /// </summary>
        private const string TagSelectMin = "SelectMin";

        /// <summary>
        /// 選択可能な最大数を識別するタグ
        /// </summary>
        private const string TagSelectMax = "SelectMax";

        /// <summary>
        /// レコードデータを識別するタグ
        /// </summary>
        private const string TagData = "Data";

        /// <summary>
        /// EOL定義を識別するタグ
        /// </summary>
        private const string TagEOL = "EOL";

        /// <summary>
        /// レコードデータ用逆アサインラインで使用する文言
        /// </summary>
        private const string RecordNo = "レコード番号";

        /// <summary>
        /// レコードが終わっていないことを示す値。
        /// </summary>
        private static string EOL_NOEND { get { return "0"; } }

        /// <summary>
        /// レコードの終わりを示す値。
        /// </summary>
        private static string EOL_END { get { return "1"; } }

        /// <summary>
        /// CSVファイルの内容
        /// </summary>
        internal List<List<string>> Lines { get; set; }

        /// <summary>
        /// Eol=[index] （エレメント記述の終わり）
        /// </summary>
        internal int Eol { get; set; }

        /// <summary>
        /// CSVファイル読み込み
        /// </summary>
        /// <param name="path"></param>
        internal void ReadFile(string path)
        {
            //CSV読み込み
            Lines = CsvUtil.ReadCsv(path);
            // A null result is swapped for an empty list, so the Get methods report a missing
            // Element tag, or return no records, rather than throwing InvalidOperationException.
            if (Lines == null)
            {
                Lines = new List<List<string>>();
            }
        }

        /// <summary>
        /// エレメントデータ取得
        /// </summary>
        /// <param name="elementIdFlag"></param>
        /// <returns></returns>
        internal List<ElementEntity> GetElementData(bool elementIdFlag = false)
        {
            // Lines is set only by ReadFile or SetElementData, so calling this before either of
            // them fails here.
            if (Lines == null)
            {
                throw new InvalidOperationException();
            }

            List<ElementEntity> rtn = new List<ElementEntity>();
            //Elementタグを探す
            string tag = TagElement.ToLower();
            // Every row whose first cell is "element" in any case is collected with its tag cell
            // dropped, so index 0 of the result is the first element's name; exactly one such row
            // is accepted.
            List<List<string>> lst = Lines.Where(r => r.Count > 0 && r[0].ToLower().Equals(tag))
                                          .Select(r => r.GetRange(1, r.Count - 1)).ToList();
            List<string> targetLst = null;
            if (lst == null || lst.Count() == 0)
            {
                //Elementタグが存在しなければException
                throw new Exception(Resources.ErrCsv_NoDefinedElement);
            }
            else if (lst.Count() != 1)
            {
                //Elementタグが重複していればException
                throw new Exception(Resources.ErrCsv_DuplicateDefinedElement);
            }
            targetLst = lst[0];

            //エレメント定義終了位置決定
            Eol = elementIdFlag ? targetLst.Count() : -1;
            // Without element ids, Eol stays -1 unless an EOL cell is found, and the check after
            // the loop then throws. With ids, the whole row length counts as elements unless an
            // EOL cell appears earlier. Example: the stripped row [Name, Age, EOL] gives Eol 2 and
            // two elements.
            var eolString = TagEOL.ToLower();
            var idTag = TagId.ToLower();
            foreach (var val in targetLst.Select((val, i) => new { val, i }))
            {
                // The EOL cell itself is not added as an element and later cells are ignored, so
                // rtn.Count equals Eol whenever the marker is found.
                if (val.val.ToLower().Equals(eolString))
                {
                    Eol = val.i;
                    break;
                }
                // Elements without a file id get -1, -2 and so on by column, which keeps them
                // apart from file ids, since negative file ids are rejected below.
                var id = -(val.i + 1); //最小値を-1として-1の上限無しで-3-2-1と-1ずつ減っていく
                if (elementIdFlag)
                {
                    // The ID row is searched again for each element, and cell val.i + 1 is taken
                    // because that row still has its tag in cell 0 while targetLst does not.
                    var idLst = Lines.Where(r => r.Count > 0 && r[0].ToLower().Equals(idTag)).Select(r => r[val.i + 1]).ToList();
                    var idString = string.Empty;


                    if (idLst == null || idLst.Count() == 0)
                    {
                        //Element IDタグがユーザー定義的に存在していなければ例外
                        //定義チェッカーで引っ掛けるので存在した場合はエラーを返却する。
                        throw new Exception(Resources.ErrCsv_NoDefinedID);
                    }
                    else if (idLst.Count() != 1)
                    {
                        //元データ仕様変更で二か所定義されていた場合は例外
                        throw new Exception(Resources.ErrCsv_DuplicateDefinedID);
                    }
                    idString = idLst[0];
                    // An empty ID cell keeps the negative default and marks the element as new.
                    // Otherwise int.Parse throws on text that is not a number, and a negative
                    // number is rejected.
                    if (idString != string.Empty)
                    {
                        try
                        {
                            id = int.Parse(idString);
                            if (id < 0)
                            {
                                //マイナスIDを許容すると新規登録分のIDを上書きして不正なデータで
                                //既存データが書き変わるので、エラーとする。
                                throw new Exception(Resources.ErrCsv_MinusID);
                            }
                        }
                        catch (Exception)
                        {
                            // The catch only rethrows, so both the parse error and the negative-id
                            // error reach the caller unchanged.
                            throw;
                        }
                    }
                }

                //エレメント定義のサブエレメント数だけ用意しておく
                rtn.Add(new ElementEntity
                {
                    Id = id,
                    Name = val.val,
                    Order = val.i + 1,
                    SubElements = new List<SubElementEntity>()
                });
            }
            // Zero fails as well, so a file whose first element cell is the EOL marker, or whose
            // Element row is empty in id mode, is rejected.
            if (Eol <= 0)
            {
                //EOLタグが無いと有効行数を判定できない
                throw new Exception(Resources.ErrCsv_NoDefinedEOL);
            }

            //Typeタグを探す
            tag = TagType.ToLower();
            // The Type row follows the same single-row rule as the Element row, and its cells are
            // matched to elements by the same column position.
            lst = Lines.Where(r => r.Count > 0 && r[0].ToLower().Equals(tag))
                       .Select(r => r.GetRange(1, r.Count - 1)).ToList();
            if (lst == null || lst.Count() == 0)
            {
                //Typeタグが不要だとしてもなんらかの書くべきなのでTypeタグが存在しなければException
                throw new Exception(Resources.ErrCsv_NoDefinedType);
            }
            else if (lst.Count() != 1)
            {
                //２重存在したらどっちを判定したらいいか分からずException
                throw new Exception(Resources.ErrCsv_DuplicateDefinedType);
            }
            targetLst = lst[0];

            //Type設定
            foreach (var val in targetLst.Select((val, i) => new { val, i }))
            {
                // Only cells before Eol are read, so a type under the EOL column or beyond it is
                // ignored. Convert.ToInt32 throws on empty or non-numeric text, so every element
                // column needs a type.
                if (val.i < Eol)
                {
                    if (rtn.Count <= val.i)
                    {
                        break;
                    }
                    try
                    {
                        //0以上の整数値でないとException
                        rtn[val.i].Type = Convert.ToInt32(val.val);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
            }

            //サブエレメントに関するタグ
            //Subタグ実体があるので、Subタグ位置～SubEndタグ位置以下の値で追加していく
            tag = TagSub.ToLower();
            // Only the positions of the Sub and SubEnd rows matter. Every row from Sub through
            // SubEnd, both included, holds sub-element names, whatever its own first cell says.
            int indexSub = Lines.FindIndex(r => r.Count > 0 && r[0].ToLower().Equals(tag));
            int lastindexSub = Lines.FindLastIndex(r => r.Count > 0 && r[0].ToLower().Equals(tag));
            tag = TagSubEnd.ToLower();
            int indexSubEnd = Lines.FindIndex(r => r.Count > 0 && r[0].ToLower().Equals(tag));
            int lastindexSubEnd = Lines.FindLastIndex(r => r.Count > 0 && r[0].ToLower().Equals(tag));

            if (indexSub < 0 || indexSubEnd < 0)
            {
                //サブエレメントは最低1個は必須仕様。
                throw new Exception(Resources.ErrCsv_NoDefinedSubElement);
            }
            //Subタグは1個しか無い仕様とする
            if (indexSub != lastindexSub)
            {
                //Subタグは1個しか無い仕様とする
                throw new Exception(Resources.ErrCsv_DuplicateDefinedSub);
            }
            //SubEndタグは1個しか無い仕様とする
            if (indexSubEnd != lastindexSubEnd)
            {
                //SubEndタグは1個しか無い仕様とする
                throw new Exception(Resources.ErrCsv_DuplicateDefinedSubEnd);
            }

            //Subタグ位置～SubEnd直前までに入力されているサブエレメントの値を入れていく
            //エレメント数はEndタグ位置までで確定しているので入りきらないサブエレメント定義は無視する
            lst = Lines.GetRange(indexSub, indexSubEnd - indexSub + 1).Select(r => r.GetRange(1, r.Count - 1)).ToList();
            if (lst == null || lst.Count() <= 0)
            {
                //上記チェックをしているので、ここに来ることは無いはずだが念の為。
                throw new Exception(Resources.ErrCsv_NoDefinedSubElement);
            }

            //受け取ったサブエレメントデータから列ごとに成形する
            var formSub = new List<List<string>>();
            // Transposes the Sub..SubEnd rows into one list per element column, top to bottom.
            // Example: the stripped rows [A, X], [B, Y] and [C, ""] give formSub[0] = [A, B, C]
            // and formSub[1] = [X, Y, ""]. Columns at or past Eol are dropped, and a short row
            // adds nothing to the columns it lacks.
            foreach (var val in lst.Select((val, i) => new { val, i }))
            {
                foreach (var innerVal in val.val.Select((val, i) => new { val, i }))
                {
                    if (innerVal.i < Eol)
                    {
                        if (formSub.Count <= innerVal.i)
                        {
                            formSub.Add(new List<string>());
                        }
                        formSub[innerVal.i].Add(innerVal.val);
                    }
                }
            }

            //Element配下のSubElementを登録していく。
            int sid = -1;
            // formSub can hold fewer lists than rtn when the rows are short, and the trailing
            // elements then get no sub-elements. Sub-element ids come from one counter shared by
            // all elements.
            foreach (var element in formSub.Select((val, i) => new { val, i }))
            {
                // Selection and DivideText elements get one sub-element per cell position up to
                // the last filled cell. Every other type gets exactly one, named by its first
                // cell, or by the element name when that cell is empty, with Order Start_Order.
                if (rtn[element.i].Type == ElementEntity.Type_Selection || rtn[element.i].Type == ElementEntity.Type_DivideText)
                {
                    //SubElement定義数
                    int subElmCount = element.val.Count;
                    // Only trailing empty cells are trimmed; empty cells between names stay as
                    // sub-elements. Example: [Yes, "", No, "", ""] gives subElmCount 3 and the
                    // sub-elements Yes, "" and No with orders 1, 2 and 3. An all-empty column
                    // yields none.
                    for (int i = element.val.Count - 1; i >= 0; i--)
                    {
                        if (!String.IsNullOrEmpty(element.val[i]))
                        {
                            //末尾に何かしら入力が見つかったらOK
                            break;
                        }
                        //入力が見つからなかったらSubElement定義数を一個減らす
                        subElmCount--;
                    }
                    foreach (var subElement in element.val.Select((val, i) => new { val, i }))
                    {
                        if (subElement.i >= subElmCount)
                        {
                            //定義数を超えたらSubElement登録無し
                            break;
                        }
                        //Subタグで定義した数だけのSubElementを追加していく。
                        rtn[element.i].SubElements.Add(new SubElementEntity
                        {
                            Id = sid--,
                            ElementId = rtn[element.i].Id,
                            Name = subElement.val,
                            Order = subElement.i + 1
                        });
                    }
                }
                else
                {
                    //選択肢以外は先頭要素のすべてのSubを1つのSubElementとして登録する
                    rtn[element.i].SubElements.Add(new SubElementEntity
                    {
                        Id = sid--,
                        ElementId = rtn[element.i].Id,
                        Name = string.IsNullOrEmpty(element.val[0]) ? rtn[element.i].Name : element.val[0],
                        Order = SubElementEntity.Start_Order
                    });
                }
            }

            //SelectMinタグを探す
            tag = TagSelectMin.ToLower();
            // SelectMin and SelectMax must each appear in exactly one row even when no element is
            // a Selection.
            lst = Lines.Where(r => r.Count > 0 && r[0].ToLower().Equals(tag))
                       .Select(r => r.GetRange(1, r.Count - 1)).ToList();
            targetLst = new List<string>();
            if (lst == null || lst.Count() == 0)
            {
                //SelectMinタグが無ければException
                throw new Exception(Resources.ErrCsv_NoDefinedMin);
            }
            else if (lst.Count() != 1)
            {
                //定義チェッカーで引っ掛けるので存在した場合はエラーを返却する。
                throw new Exception(Resources.ErrCsv_DuplicateDefinedSelectMin);
            }
            targetLst = lst[0];

            //SelectMin設定
            foreach (var val in targetLst.Select((val, i) => new { val, i }))
            {
                //定義タグの数だけ設定していく
                if (val.i < Eol && rtn[val.i].Type == ElementEntity.Type_Selection)
                {
                    // Only Selection columns are parsed. For them an empty or non-numeric cell
                    // throws, while the cells of other types may hold anything.
                    int min = Convert.ToInt32(val.val);
                    rtn[val.i].Min = min;
                }
            }

            //SelectMaxタグから取得に行く
            tag = TagSelectMax.ToLower();
            lst = Lines.Where(r => r.Count > 0 && r[0].ToLower().Equals(tag))
                       .Select(r => r.GetRange(1, r.Count - 1)).ToList();
            targetLst = new List<string>();
            if (lst == null || lst.Count() == 0)
            {
                //SelectMaxタグが無ければException
                throw new Exception(Resources.ErrCsv_NoDefinedMax);
            }
            else if (lst.Count() != 1)
            {
                //定義チェッカーで引っ掛けるので存在した場合はエラーを返却する。
                throw new Exception(Resources.ErrCsv_DuplicateDefinedSelectMax);
            }
            targetLst = lst[0];

            //SelectMax追加
            if (targetLst == null || targetLst.Count() <= 0)
            {
                //上記チェックをしているので、ここに来ることは無いはずだが念の為。
                throw new Exception(Resources.ErrCsv_NoDefinedMax);
            }
            // Max follows the same rule as Min: read only for Selection columns before Eol.
            foreach (var val in targetLst.Select((val, i) => new { val, i }))
            {
                //定義タグの数だけ設定していく
                if (val.i < Eol && rtn[val.i].Type == ElementEntity.Type_Selection)
                {
                    int max = Convert.ToInt32(val.val);
                    rtn[val.i].Max = max;
                }
            }

            // The elements come back in column order, each with Order set to its 1-based column
            // position.
            return rtn;
        }

        /// <summary>
        /// レコードデータ取得
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        internal List<RecordEntity> GetRecordData(List<ElementEntity> elements)
        {
            if (Lines == null)
            {
                throw new InvalidOperationException();
            }

            List<RecordEntity> rtn = new List<RecordEntity>();

            string tag = TagData.ToLower();
            // Only the first Data row is located. It and every row below it, whatever their tag,
            // are read as record data.
            int index = Lines.FindIndex(r => r.Count > 0 && r[0].ToLower().Equals(tag));
            // Without a Data row the file holds only definitions, and an empty list is returned.
            if (index == -1)
            {
                //レコード未登録は初期値登録
                return rtn;
            }

            //読み込んだCSVの行数を取得
            var lnLst = new Dictionary<object, int>();
            // objs holds each finished block of rows. lnLst maps each block to the 1-based line
            // where it starts, for error messages; its keys are the lists themselves, compared by
            // reference because List does not override Equals.
            List<List<List<String>>> objs = new List<List<List<String>>>();
            List<List<string>> temp = new List<List<string>>();

            // index is zero-based, so index + 1 is the Data row's 1-based line number.
            var line = index + 1;
            foreach (var val in Lines.GetRange(index, Lines.Count - index)
                                     .Select((v, i) => new { val = v.GetRange(1, v.Count - 1), i }))
            {
                temp.Add(val.val);
                // Cell Eol of each tag-stripped row is the record-end flag. Rows are gathered
                // until one holds exactly "1", and that group becomes one record. Rows after the
                // last "1" never reach objs.
                if (val.val[Eol].Equals(EOL_END))
                {
                    //レコード区切りを検知したら登録番号をつけていく
                    lnLst.Add(temp, line);
                    objs.Add(temp);
                    temp = new List<List<string>>();
                    line = index + 1 + (val.i + 1);
                }
            }

            // Record ids and element-data ids each count down from -1. eid is not reset between
            // records, so element-data ids stay distinct across the whole result.
            int rid = -1;
            int eid = -1;
            foreach (var o in objs)
            {
                List<List<string>> outTemp = new List<List<string>>();
                //再度Object.Valの値を１列ごとに成形し直す
                foreach (var val in o.Select((val, i) => new { val, i }))
                {
                    // Transposes the block as for sub-elements, dropping the flag column and
                    // everything past it, so outTemp[c] holds element c's cells within this record
                    // from top to bottom.
                    foreach (var innerVal in val.val.Select((val, i) => new { val, i }))
                    {
                        if (innerVal.i < Eol)
                        {
                            if (outTemp.Count <= innerVal.i)
                            {
                                outTemp.Add(new List<string>());
                            }
                            outTemp[innerVal.i].Add(innerVal.val);
                        }
                    }
                }
                //CSVのレコード記載値を1レコードの単位にまとめあげる
                RecordEntity r = new RecordEntity
                {
                    Id = rid--,
                    Datas = new List<ElementDataEntity>()
                };

                //CSVのレコード記載値を1レコードの単位で登録していく
                foreach (var val in outTemp.Select((val, c) => new { val, c }))
                {
                    // elements[c] must line up with column c, which holds when elements came from
                    // GetElementData on the same Lines.
                    if (elements[val.c].Type == ElementEntity.Type_Selection)
                    {
                        // Selection cells hold the 1-based positions of checked sub-elements.
                        // Empty cells are skipped, and non-numeric text throws; the catch below
                        // wraps it with the block's starting line.
                        try
                        {
                            //チェックボックスのON位置を抽出する
                            List<int> lstChkNum = val.val.Where(c => !string.IsNullOrEmpty(c)).Select(c => Convert.ToInt32(c)).OrderBy(c => c).ToList();
                            //選択肢はサブエレメントをすべて登録する。選択値は、レコードのサブエレメント毎
                            //の値をチェックボックスのON値判定をして、その並び順を参照する
                            foreach (var subElement in elements[val.c].SubElements.Select((val, i) => new { val, i }))
                            {
                                // Every sub-element yields one entry, on or off, whether or not a
                                // cell names it. The position subElement.i + 1 is compared rather
                                // than Order; the two agree because GetElementData numbers Order
                                // by position. Example: the cells [1, 3, ""] with sub-elements A,
                                // B and C give A on, B off and C on.
                                ElementDataEntity d = new ElementDataEntity
                                {
                                    Id = eid--,
                                    ElementId = elements[val.c].Id,
                                    SubElementId = subElement.val.Id,
                                    Data = subElement.val.Name,
                                    SelectStatus = lstChkNum.Contains(subElement.i + 1)
                                                 ? ElementDataEntity.SelectStatus_On
                                                 : ElementDataEntity.SelectStatus_Off
                                };
                                r.Datas.Add(d);
                            }
                            // continue skips the per-cell loop below, which serves every other
                            // type.
                            continue;
                        }
                        catch (Exception excp)
                        {
                            throw new CsvImportExceptionWrapper(string.Format(Resources.ErrImportCsvWnd_InvalidateCsvFormat, lnLst[o]),excp);
                        }
                    }
                    // Other types take one cell per sub-element in row order, and empty cells are
                    // kept as data. Cells beyond the sub-element count are dropped by the break
                    // below. Example: a FreeText column with one sub-element in a three-row record
                    // keeps only the first row's cell.
                    foreach (var subElement in val.val.Select((val, i) => new { val, i }))
                    {
                        //選択肢以外
                        try
                        {
                            ElementDataEntity d = new ElementDataEntity
                            {
                                Id = eid--,
                                ElementId = elements[val.c].Id,
                                SubElementId = elements[val.c].SubElements[subElement.i].Id
                            };
                            //選択肢じゃないレコード類はData部分に単一データを入力
                            d.Data = subElement.val;
                            r.Datas.Add(d);
                            if (subElement.i >= elements[val.c].SubElements.Count - 1)
                            {
                                //また余るサブエレメントが出てきたら以降省く
                                break;
                            }
                        }
                        catch (Exception excp)
                        {
                            // An element with no sub-elements fails on its first cell. The error
                            // reports the zero-based column index and the row index within the
                            // record.
                            throw new Exception(string.Format(Resources.ErrCsv_InvalidateData, val.c, subElement.i),excp);
                        }
                    }
                }
                rtn.Add(r);
            }

            return rtn;
        }

        /// <summary>
        /// 保持しているデータをCSVファイルに出力
        /// </summary>
        /// <param name="path"></param>
        internal void WriteFile(string path)
        {
            // Nothing is written while Lines is null, so this call writes no file before ReadFile
            // or SetElementData.
            if (Lines != null)
            {
                CsvUtil.WriteCsv(path, Lines, true);
            }
        }

        /// <summary>
        /// エレメント情報CSV形式にパースして保持する
        /// 渡されたエレメント情報が別のCSVファイルで保持していた情報と上書きされない
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="recordIdFlag"></param>
        /// <param name="elementIdFlag"></param>
        /// <returns></returns>
        internal void SetElementData(List<ElementEntity> elements, bool recordIdFlag = false, bool elementIdFlag = false)
        {
            //サブエレメントの列数を求める
            var subElmCount = 0;
            // The widest sub-element list sets how many Sub rows every element column gets, and
            // narrower columns are padded with empty cells.
            foreach (var ele in elements)
            {
                subElmCount = Math.Max(subElmCount, ele.SubElements.Count);
            }
            
            // The header column always has Sub and SubEnd on separate rows, which is two sub rows,
            // so a width of 1 is raised to 2 to keep element columns aligned with the header.
            if (subElmCount == 1)
            {
                //読み迷わないように選択肢判定の時点で配列を追加しておく
                subElmCount++;
            }
            // 指定ヘッダ名＋TypeとSubの間の空白配列数＋SelectMin/SelectMax
            var colCount = subElmCount + 4;
            // formedLines is built column by column, one inner list per CSV column, and is
            // transposed into rows at the end.
            var formedLines = new List<List<string>>(elements.Count + 2);

            //エレメントヘッダを作る。最後の2列のみ他の列と設定値が異なることに注意する
            var eleHeader = new List<string>(colCount){ TagElement, TagType, TagSub, TagSubEnd, TagSelectMin, TagSelectMax };
            var eleHeaderInsertValue = 3;//最後SelectMin/SelectMaxタグの挿入位置
            // The blanks inserted at index 3 push SubEnd down so that Sub..SubEnd spans
            // subElmCount rows. Example: subElmCount 3 gives colCount 7 and the header Element,
            // Type, Sub, "", SubEnd, SelectMin, SelectMax.
            int dif = colCount - eleHeader.Count;
            for (int i = 0; i < dif; i++)
            {
                //SubとSubEndの間に列数分だけ空文字を挿入する
                eleHeader.Insert(eleHeaderInsertValue, string.Empty);
            }
            int eol = 0;
            // With ids, an ID row goes on top, and colCount grows so each element column has room
            // for its id cell. eol is the row index of the Element tag, where the EOL marker
            // belongs.
            if (elementIdFlag)
            {
                //先頭にIDタグ追加
                eleHeader.Insert(0, TagId);
                colCount++;
                eol = 1;
            }
            formedLines.Add(eleHeader);

            foreach (var element in elements)
            {
                //それぞれのエレメントの値を作る
                var eleBody = new List<string>(colCount);
                if (elementIdFlag)
                {
                    //先頭にIDタグ追加
                    eleBody.Add(element.Id.ToString());
                }

                //基本のエレメント値
                eleBody.Add(element.Name);
                eleBody.Add(element.Type.ToString());
                // Sub-element names are written sorted by Order and then padded, so GetElementData
                // reads them back with orders 1..n in that sequence. Other types leave every Sub
                // cell empty, and that reads back as one sub-element named after the element.
                if (element.Type == ElementEntity.Type_Selection || element.Type == ElementEntity.Type_DivideText)
                {
                    //選択肢、テキスト分割のみ複数SubElementを値設定する
                    //サブエレメントがレコードに1個以上定義されていることは保証されている
                    int sEleCount = 0;
                    foreach (var sEle in element.SubElements.OrderBy(s => s.Order))
                    {
                        //並び順に登録していく
                        eleBody.Add(sEle.Name);
                        sEleCount++;
                    }
                    //値設定しきれないサブエレメントの余りの列を作る
                    for (var i = sEleCount; i < subElmCount; i++)
                    {
                        eleBody.Add(string.Empty);
                    }
                }
                else
                {
                    //1サブエレメントで完結する型なので、複数列分の空文字を登録しておく。
                    for (var i = 0; i < subElmCount; i++)
                    {
                        eleBody.Add(string.Empty);
                    }
                }

                //選択肢専用の値。
                if (element.Type == ElementEntity.Type_Selection)
                {
                    // Min and Max fill the last two rows only for Selection. Other types get
                    // blanks, which GetElementData never parses.
                    eleBody.Add(element.Min.ToString());
                    eleBody.Add(element.Max.ToString());
                }
                else
                {
                    //選択肢以外は余白を設定しておく
                    eleBody.Add(string.Empty);
                    eleBody.Add(string.Empty);
                }

                formedLines.Add(eleBody);
            }

            //レコードの値。IDだけ書いてあるのでレコード値無し新規登録時は空欄しか書かれない。
            if (recordIdFlag)
            {
                // With record ids, one more FreeText column named RecordNo follows the elements.
                // Read back, it becomes an element in the same position as the id column that
                // SetRecordData appends after the element columns when given the same elements.
                var recordBody = new List<string>(colCount){RecordNo, ElementEntity.Type_FreeText.ToString()};
                if (elementIdFlag)
                {
                    //IDタグの列は空欄 (新規扱い) にする
                    recordBody.Insert(0, string.Empty);
                }
                //最初の2列 (ID列があれば3列) しか書かない。
                var bodyInputedCount = recordBody.Count();
                for (var i = 0; i < colCount - bodyInputedCount; i++)
                {
                    recordBody.Add(string.Empty);
                }
                formedLines.Add(recordBody);
            }

            // Only without ids is an EOL column written. Its one non-empty cell lands in the
            // Element row and gives GetElementData its element count. With ids, GetElementData
            // uses the Element row's length instead.
            if (!elementIdFlag)
            {
                //EOL行数登録
                Eol = formedLines.Count();
                //EOLタグはタグ名とEOLタグ値までしか書かない
                var eolBodyNonIdFlag = Enumerable.Repeat(string.Empty, colCount).ToList();
                eolBodyNonIdFlag[eol] = TagEOL;
                formedLines.Add(eolBodyNonIdFlag);
            }

            //各列を行に成形するための処理
            var formatedLines = new List<List<string>>();
            // Transposes columns into rows: formatedLines[r] collects cell r of every column, so
            // the header column's tags become cell 0 of each row.
            foreach (var line in formedLines.Select((val, i) => new { val, i }))
            {
                //登録の有無に合わせて成形済み行をずらしていく
                foreach (var val in line.val.Select((val, i) => new { val, i }))
                {
                    if (formatedLines.Count <= val.i)
                    {
                        formatedLines.Add(new List<string>());
                    }
                    //成形済み行じゃない行でForeachしているので、
                    //行列関係なく、成形済み行を編集すると処理の都合上処理が面倒になる。
                    //なのでlstFormattedの行数に合わせて、それぞれの行に要素を登録していく
                    //なお、ご察しの通りこの処理内では、配列の添え字が行・列で逆転する。
                    formatedLines[val.i].Add(val.val);
                }
            }

            // Any earlier content is discarded, and record rows are appended afterwards by
            // SetRecordData.
            if (Lines == null)
            {
                Lines = new List<List<string>>();
            }
            else
            {
                Lines.Clear();
            }
            Lines.AddRange(formatedLines);
        }

        /// <summary>
        /// レコード情報をCSV形式にパースして保持する
        /// 渡されたレコード情報が別のCSVファイルで保持していた情報と上書きされない
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="records"></param>
        /// <param name="recordIdFlag"></param>
        internal void SetRecordData(List<ElementEntity> elements, List<RecordEntity> records, bool recordIdFlag)
        {
            // Only the first record's block carries the Data tag. Later blocks have an empty first
            // cell, because GetRecordData separates records by the end flag and not by tags.
            var dataHeaderFlag = true;//初回に書くData行だけを特別な書き方をする
            //レコードデータ作成
            foreach (var r in records)
            {
                //書き出しパース済みデータの0列目
                var dataValue = new List<List<string>>();
                //dataタグ行を作る
                if (dataHeaderFlag)
                {
                    //初回行だけタグ記述が必要
                    dataValue.Add(new List<string>() { TagData });
                    dataHeaderFlag = false;
                }
                else
                {
                    //2行目以降は空白行を作る。つまり実質列データの行から必要なので
                    //空の配列で作る。
                    dataValue.Add(new List<string>());
                }
                // colCnt becomes the record's row count: the longest element column, but at least
                // 1, so a record with no values still takes one row.
                int colCnt = 1;//EOL+Eol=”1”以外で最大の何行目にあるかが判明する項目を探すための最大行数
                foreach (var e in elements)
                {
                    //定義のあるエレメントそれぞれで記述する
                    var ele = new List<string>();
                    // Selection columns list the Order of each sub-element whose data is on,
                    // DivideText lists every sub-element that has data, and other types write
                    // their first sub-element's data. Missing data leaves a column shorter, and it
                    // is padded later. Example: orders 1 and 3 on gives the cells 1 and 3.
                    if (e.Type == ElementEntity.Type_Selection)
                    {
                        //各Subエレメントを値として書き出していく
                        foreach (var sub in e.SubElements)
                        {
                            //対象のSubのデータ
                            var dat = r.Datas.Where(d => d.SubElementId == sub.Id).FirstOrDefault();
                            if (dat != null && dat.SelectStatus == ElementDataEntity.SelectStatus_On)
                            {
                                //ONのSubに関して書いていく
                                ele.Add(sub.Order.ToString());
                            }
                        }
                    }
                    else if (e.Type == ElementEntity.Type_DivideText)
                    {
                        //各Subエレメントを値として書き出していく
                        foreach (var sub in e.SubElements)
                        {
                            //対象のSubのデータ
                            var dat = r.Datas.Where(d => d.SubElementId == sub.Id).FirstOrDefault();
                            if (dat != null)
                            {
                                //データのあるSubに関して書いていく
                                ele.Add(dat.Data);
                            }
                        }
                    }
                    else
                    {
                        //1対1で記述していくエレメント定義
                        var dat = r.Datas.Where(d => d.SubElementId == e.SubElements[0].Id).FirstOrDefault();
                        if (dat != null)
                        {
                            ele.Add(dat.Data);
                        }
                    }
                    // The longest column in this record so far sets the height to which all
                    // columns are padded.
                    colCnt = Math.Max(colCnt, ele.Count);

                    //データを１列分記述完了
                    dataValue.Add(ele);
                }

                //データの数が同じにならないといけないので、指定の行まで空データを挿入していく
                foreach (var value in dataValue)
                {
                    // Padding every column to colCnt keeps the transposed block rectangular, so
                    // each row has its flag cell at the same index.
                    for (int i = value.Count; i < colCnt; i++)
                    {
                        value.Add(string.Empty);
                    }
                }

                // The id column sits after the element columns, where the RecordNo column from
                // SetElementData expects it.
                if (recordIdFlag)
                {
                    //レコードIDを記述する
                    var rid = new List<string>(colCnt){r.Id.ToString()};
                    var ridInputedCount = rid.Count();
                    for (var i = 0; i < colCnt - ridInputedCount; i++)
                    {
                        rid.Add(string.Empty);
                    }
                    dataValue.Add(rid);
                }

                //EOLタグ付記
                var eols = new List<string>(colCnt);
                // The flag column is "0" in every row but the last.
                for (var i = 0; i < colCnt; i++)
                {
                    eols.Add(EOL_NOEND);
                }
                // Only the record's last row gets "1", which is where GetRecordData ends the
                // record. Example: colCnt 3 gives 0, 0, 1.
                eols[colCnt - 1] = EOL_END;
                dataValue.Add(eols);

                //各要素の成形を通常データと同じように成形しなおす。
                //詳しくは似たようなコードの記述をしたエレメントParse箇所のコメントを参照
                var formatedLines = new List<List<string>>();
                // Transposes the block as SetElementData does, giving colCnt rows that start with
                // the Data tag or an empty cell. The rows are then appended to Lines, so
                // SetElementData or ReadFile must have filled Lines first.
                foreach (var line in dataValue.Select((val, i) => new { val, i }))
                {
                    foreach (var val in line.val.Select((val, i) => new { val, i }))
                    {
                        if (formatedLines.Count <= val.i)
                        {
                            formatedLines.Add(new List<string>());
                        }
                        formatedLines[val.i].Add(val.val);
                    }
                }
                //最後に登録済みの行に成形済みのデータを追加する
                Lines.AddRange(formatedLines);
            }
        }
    }
}
