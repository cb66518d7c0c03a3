/*
 * Builds the CSV from elements and records through SetElementData and SetRecordData, then checks
 * the rows produced, the element ids read back and a full write-then-read round trip. Every test
 * uses the same two elements: a free-text name, and a selection with two options that allows from
 * zero to two choices. Record builds one record that holds one datum per sub-element, with each
 * option's SelectStatus set from a flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    // The CSV that ExportCsv writes (SetElementData then SetRecordData) and CsvImportWnd reads back.
    public class CsvExportTests
    {
        /// <summary>
        /// The ids are fixed (elements 1 and 2, sub-elements 11, 21 and 22) so that the records
        /// built below can refer to them.
        /// </summary>
        private static List<ElementEntity> Elements() => new List<ElementEntity>
        {
            new ElementEntity { Id = 1, Name = "氏名", Type = ElementEntity.Type_FreeText, Order = 1,
                SubElements = { new SubElementEntity { Id = 11, ElementId = 1, Name = "氏名", Order = 1 } } },
            new ElementEntity { Id = 2, Name = "性別", Type = ElementEntity.Type_Selection, Order = 2, Min = 0, Max = 2,
                SubElements = { new SubElementEntity { Id = 21, ElementId = 2, Name = "男", Order = 1 },
                                new SubElementEntity { Id = 22, ElementId = 2, Name = "女", Order = 2 } } },
        };

        private static RecordEntity Record(int id, string name, bool first, bool second) => new RecordEntity
        {
            Id = id,
            Datas =
            {
                new ElementDataEntity { ElementId = 1, SubElementId = 11, Data = name },
                new ElementDataEntity { ElementId = 2, SubElementId = 21, Data = "男", SelectStatus = first ? ElementDataEntity.SelectStatus_On : ElementDataEntity.SelectStatus_Off },
                new ElementDataEntity { ElementId = 2, SubElementId = 22, Data = "女", SelectStatus = second ? ElementDataEntity.SelectStatus_On : ElementDataEntity.SelectStatus_Off },
            }
        };

        [Fact]
        public void TwoRecordsFollowTheElementRowsOneColumnPerElementWithTheEolMarkOnTheLastRow()
        {
            var csv = new CsvController();
            var elements = Elements();
            csv.SetElementData(elements, true, false);
            // Remembering this count lets the test skip the element rows and look only at the
            // record rows added after them.
            int elementRows = csv.Lines.Count;

            csv.SetRecordData(elements, new List<RecordEntity> { Record(7, "山田", true, false), Record(8, "佐藤", true, true) }, true);

            var rows = csv.Lines.Skip(elementRows).Select(r => string.Join("|", r)).ToList();
            // tag | 氏名 | 性別 (選んだ選択肢の順) | レコードID | EOL
            Assert.Equal(new[] { "Data|山田|1|7|1", "|佐藤|1|8|0", "||2||1" }, rows);
        }

        [Fact]
        public void WithElementIdsTheRecordNumberColumnReadsBackAsANewFreeTextElement()
        {
            var csv = new CsvController();
            csv.SetElementData(Elements(), true, true);

            var read = csv.GetElementData(true);

            // When element ids are written, a third column for the record number appears, and it
            // reads back as a free-text element with the negative id -3.
            Assert.Equal(new[] { 1, 2, -3 }, read.Select(e => e.Id));
            Assert.Equal(ElementEntity.Type_FreeText, read[2].Type);
        }

        [Fact]
        public void AnExportedFileReadsBackAsTheSameRecords()
        {
            var elements = Elements();
            var csv = new CsvController();
            // Neither call writes ids here, so the file has the same shape as the business CSV
            // that ReadFile parses.
            csv.SetElementData(elements, false, false);
            csv.SetRecordData(elements, new List<RecordEntity> { Record(7, "山田", false, true), Record(8, "佐藤", true, true) }, false);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                csv.WriteFile(path);

                var reader = new CsvController();
                reader.ReadFile(path);
                var readElements = reader.GetElementData(false);
                var records = reader.GetRecordData(readElements);

                Assert.Equal(new[] { "氏名", "性別" }, readElements.Select(e => e.Name));
                Assert.Equal(new[] { "山田", "佐藤" }, records.Select(r => r.Datas[0].Data));
                // Skip(1) passes over the free-text datum and leaves the two options' statuses in
                // option order.
                Assert.Equal(new[] { ElementDataEntity.SelectStatus_Off, ElementDataEntity.SelectStatus_On }, records[0].Datas.Skip(1).Select(d => d.SelectStatus));
                Assert.Equal(new[] { ElementDataEntity.SelectStatus_On, ElementDataEntity.SelectStatus_On }, records[1].Datas.Skip(1).Select(d => d.SelectStatus));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
