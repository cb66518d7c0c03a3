/*
 * Reads the business CSV through CsvController and checks both the elements and records it yields
 * and each definition error it refuses. Every test writes its lines to one temporary file, with
 * CRLF endings, through Read, and Dispose deletes that file. Without and With build broken
 * variants of the valid layout by dropping a tagged row or adding a second one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DravoNor.ZENTENIA.SmartBusinessProvider.Ctrl;
using DravoNor.ZENTENIA.SmartBusinessProvider.Model;
using DravoNor.ZENTENIA.SmartBusinessProvider.Properties;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    // The business CSV that CreateBusinessWindow reads (ReadFile, GetElementData(false), GetRecordData).
    public class CsvControllerTests : IDisposable
    {
        private readonly string path = Path.Combine(Path.GetTempPath(), "biz-" + Guid.NewGuid().ToString("N") + ".csv");

        /// <summary>
        /// The first column tags each row. Element lists the names and ends with the EOL mark, and
        /// Type gives 0 for free text and 2 for selection. Sub and SubEnd give the first and last
        /// option, and SelectMin and SelectMax give the selection limits. Data rows follow, and in
        /// them a selection cell holds the option's position, so "2" picks 女 and "1" picks 男. The
        /// quoted name keeps its comma inside one cell.
        /// </summary>
        private static readonly string[] Valid =
        {
            "Element,氏名,性別,EOL",
            "Type,0,2,",
            "Sub,,男,",
            "SubEnd,,女,",
            "SelectMin,,1,",
            "SelectMax,,1,",
            "Data,\"山田, 太郎\",2,1",
            ",佐藤,1,1",
        };

        public void Dispose() => File.Delete(path);

        private CsvController Read(IEnumerable<string> lines)
        {
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            var csv = new CsvController();
            csv.ReadFile(path);
            return csv;
        }

        /// <summary>
        /// The comma in the prefix matters: Without("Sub") drops only the Sub row and leaves
        /// SubEnd, because "SubEnd," does not start with "Sub,".
        /// </summary>
        private static string[] Without(string tag) => Valid.Where(l => !l.StartsWith(tag + ",")).ToArray();

        /// <summary>
        /// Appending a row whose tag already appears defines it a second time.
        /// </summary>
        private static string[] With(string line) => Valid.Concat(new[] { line }).ToArray();

        [Fact]
        public void BusinessCsvGivesElementsAndRecords()
        {
            var csv = Read(Valid);
            var elements = csv.GetElementData(false);
            var records = csv.GetRecordData(elements);

            Assert.Equal(new[] { "氏名", "性別" }, elements.Select(e => e.Name));
            Assert.Equal(new[] { ElementEntity.Type_FreeText, ElementEntity.Type_Selection }, elements.Select(e => e.Type));
            // A free-text element gets a single sub-element that carries the element's own name.
            Assert.Equal(new[] { "氏名" }, elements[0].SubElements.Select(s => s.Name));
            Assert.Equal(new[] { "男", "女" }, elements[1].SubElements.Select(s => s.Name));
            Assert.Equal(1, elements[1].Min);
            Assert.Equal(1, elements[1].Max);

            Assert.Equal(2, records.Count);
            var first = records[0].Datas;
            Assert.Equal("山田, 太郎", first.Single(d => d.SubElementId == elements[0].SubElements[0].Id).Data);
            Assert.Equal(ElementDataEntity.SelectStatus_On, first.Single(d => d.Data == "女").SelectStatus);
            Assert.Equal(ElementDataEntity.SelectStatus_Off, first.Single(d => d.Data == "男").SelectStatus);
            Assert.Equal(ElementDataEntity.SelectStatus_On, records[1].Datas.Single(d => d.Data == "男").SelectStatus);
            // AddRecord matches data to elements on ElementId and SubElementId
            foreach (var e in elements)
            {
                Assert.All(e.SubElements, s => Assert.Equal(e.Id, first.Single(d => d.SubElementId == s.Id).ElementId));
            }
        }

        [Theory]
        [InlineData("Element", nameof(Resources.ErrCsv_NoDefinedElement))]
        [InlineData("Type", nameof(Resources.ErrCsv_NoDefinedType))]
        [InlineData("Sub", nameof(Resources.ErrCsv_NoDefinedSubElement))]
        [InlineData("SelectMin", nameof(Resources.ErrCsv_NoDefinedMin))]
        [InlineData("SelectMax", nameof(Resources.ErrCsv_NoDefinedMax))]
        public void MissingDefinitionIsRefused(string tag, string message)
        {
            // Assert.Throws matches the exact type, so these failures must be thrown as Exception
            // itself and not as a subclass.
            var ex = Assert.Throws<Exception>(() => Read(Without(tag)).GetElementData(false));
            // The message is compared with the resource text looked up by the name passed in the
            // InlineData.
            Assert.Equal(Resources.ResourceManager.GetString(message), ex.Message);
        }

        [Theory]
        [InlineData("Element,a,b,EOL", nameof(Resources.ErrCsv_DuplicateDefinedElement))]
        [InlineData("Type,0,0,", nameof(Resources.ErrCsv_DuplicateDefinedType))]
        [InlineData("Sub,,x,", nameof(Resources.ErrCsv_DuplicateDefinedSub))]
        [InlineData("SubEnd,,x,", nameof(Resources.ErrCsv_DuplicateDefinedSubEnd))]
        [InlineData("SelectMin,,0,", nameof(Resources.ErrCsv_DuplicateDefinedSelectMin))]
        [InlineData("SelectMax,,0,", nameof(Resources.ErrCsv_DuplicateDefinedSelectMax))]
        public void DuplicateDefinitionIsRefused(string line, string message)
        {
            var ex = Assert.Throws<Exception>(() => Read(With(line)).GetElementData(false));
            Assert.Equal(Resources.ResourceManager.GetString(message), ex.Message);
        }

        [Fact]
        public void ElementRowWithoutEolIsRefused()
        {
            // The element row keeps its names but loses the EOL mark in its last cell.
            var lines = Valid.Select(l => l.StartsWith("Element,") ? "Element,氏名,性別," : l);
            var ex = Assert.Throws<Exception>(() => Read(lines).GetElementData(false));
            Assert.Equal(Resources.ErrCsv_NoDefinedEOL, ex.Message);
        }

        [Fact]
        public void ElementIdsAreReadAndNegativeIdsRefused()
        {
            var csv = Read(new[] { "ID,7,,EOL" }.Concat(Valid));
            // The ID row gives 7 to the first element, and the second element, whose ID cell is
            // empty, comes back as -2.
            Assert.Equal(new[] { 7, -2 }, csv.GetElementData(true).Select(e => e.Id));

            var ex = Assert.Throws<Exception>(() => Read(new[] { "ID,-7,,EOL" }.Concat(Valid)).GetElementData(true));
            Assert.Equal(Resources.ErrCsv_MinusID, ex.Message);
            // Asking for ids when the file has no ID row is an error of its own.
            ex = Assert.Throws<Exception>(() => Read(Valid).GetElementData(true));
            Assert.Equal(Resources.ErrCsv_NoDefinedID, ex.Message);
        }

        [Fact]
        public void NonNumericSelectionInDataNamesTheRecordLine()
        {
            var csv = Read(Valid.Select(l => l.StartsWith(",佐藤") ? ",佐藤,x,1" : l));
            var elements = csv.GetElementData(false);
            var ex = Assert.Throws<CsvImportExceptionWrapper>(() => csv.GetRecordData(elements));
            Assert.Equal(string.Format(Resources.ErrImportCsvWnd_InvalidateCsvFormat, 8), ex.Message);
        }
    }
}
