/*
 * Reads a printer list file into a list with one printer name per line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DravoNor.ZENTENIA.Util
{
    /// <summary>
    /// 印刷履歴印刷結果連携ファイルで使用するプリンタリストファイルのアクセスユーティリティ
    /// </summary>
	class PrinterListUtil
	{
		/// <summary>
		/// プリンタリストファイルから、プリンタ名を行単位に読み込み、リストにして返す
		/// </summary>
		/// <param name="path">読み込みファイル名</param>
		/// <returns>プリンタ名リスト</returns>
		public static List<string> GetPrinterlist( string path)
		{
			var printerList = new List<string>();

			// A null, empty or nonexistent path gives an empty list instead of an exception.
			if( string.IsNullOrEmpty(path) || ( false == File.Exists( path) ) )
			{
				// 引数のパスを確認する
				return printerList;
			}

			// The file is decoded as UTF-8 and each line becomes one entry as read, blank lines
			// included.
			printerList = File.ReadAllLines( path, Encoding.UTF8).ToList();

			return printerList;
		}
	}
}
