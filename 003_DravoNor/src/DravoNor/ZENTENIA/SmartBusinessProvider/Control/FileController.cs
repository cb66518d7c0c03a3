using Microsoft.Win32;
using DravoNor.ZENTENIA.SmartBusinessProvider;
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;

namespace DravoNor.ZENTENIA.SmartBusinessProvider.Control
{
	/// <summary>
	/// The dialog helpers return the chosen path, or string.Empty when the user cancels; callers
	/// test for empty rather than null.
	/// </summary>
	public class FileController
	{
        /// <summary> Record LinkファイルのExt定義 </summary>
        private const string ExtCsv = ".dat";//Extensionは拡張子

        /// <summary> Record LinkファイルのImport filter定義 </summary>
        private const string ImportFilter = "Record Link CSVファイル(*.dat,*.csv)|*.dat;*.csv|すべてのファイル(*.*)|*.*";
		
        /// <summary> Record LinkファイルのExport filter定義 </summary>
        private const string ExportFilter = "Record Link CSVファイル(*.dat)|*.dat";

		
        /// <summary> XPSファイルのExt定義 </summary>
        private const string ExtXps = ".xps";

        /// <summary> XPSファイルのfilter定義 </summary>
        private const string FilterXps = "XPSファイル (*.xps)|*.xps";

        /// <summary>
        /// NodeData Record Link用 OpenFileDialog
        /// </summary>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string OpenCsvDialog(string title)
        {
            // The import filter accepts both .dat and .csv plus all files, while saving offers
            // only .dat.
            return OpenDialog(ExtCsv, ImportFilter, title);
        }

        /// <summary>
        /// NodeData Save用 SaveFileDialog
        /// </summary>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string SaveCsvDialog(string fileName, string title)
        {
            // DefaultExt .dat is appended when the user types a name without an extension.
            return SaveDialog(ExtCsv, ExportFilter, fileName, title);
        }

        /// <summary>
        /// XPSファイル用 OpenFileDialog
        /// </summary>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string OpenXpsDialog(string title)
        {
            return OpenDialog(ExtXps, FilterXps, title);
        }

        /// <summary>
        /// XPSファイル用 SaveFileDialog
        /// </summary>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string SaveXpsDialog(string fileName, string title)
        {
            return SaveDialog(ExtXps, FilterXps, fileName, title);
        }

        /// <summary>
        /// OpenFileDialog
        /// </summary>
        /// <param name="filter">拡張子のフィルタ</param>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string OpenDialog(string ext, string filter, string title)
        {
            OpenFileDialog fileDialog = new OpenFileDialog()
            {
                DefaultExt = ext,
                Filter = filter,
                CheckFileExists = true,
                CheckPathExists = true,
                Title = title
            };

            // ShowDialog returns bool?; "!= false" treats null like true, so only an explicit
            // cancel gives empty.
            if (fileDialog.ShowDialog() != false)
            {
                return fileDialog.FileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// SaveFileDialog
        /// </summary>
        /// <param name="filter">拡張子のフィルタ</param>
        /// <param name="fileName">デフォルト入力ファイル名</param>
        /// <param name="title">ダイアログのタイトル</param>
        /// <returns>ファイルパス</returns>
        public static string SaveDialog(string ext, string filter, string fileName, string title)
        {
            SaveFileDialog fileDialog = new SaveFileDialog()
            {
                DefaultExt = ext,
                Filter = filter,
                CheckFileExists = false,
                FileName = fileName,
                Title = title
            };

            if (fileDialog.ShowDialog() != false)
            {
                return fileDialog.FileName;
            }
            return string.Empty;
        }
	}
}
