// 002 FdemScenario の使用例: シナリオ一覧を取得し、1件をエクスポートして戻りコードを表示する
// 使い方: FdemScenarioExample.exe [シナリオID] [エクスポート先の絶対パス]
using System;
using System.Collections.Generic;
using System.IO;
using Fdem = DravoNor.FdemScenario.FdemScenario;

namespace FdemScenarioExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var fdem = new Fdem();

            List<Fdem.ScenarioInfo> list = null;
            var code = fdem.FDEM_GetScenarioList(ref list);
            Console.WriteLine("FDEM_GetScenarioList: {0} ({1})", (int)code, code);
            foreach (var info in list)
            {
                Console.WriteLine("  {0}  {1}  status={2}  registered={3:yyyy-MM-dd HH:mm:ss}  forms={4}  input={5}  output={6}",
                    info.ScenarioId, info.ScenarioName, info.Status, info.Registered,
                    string.Join(",", info.FormIdList), info.InputFolder, string.Join(",", info.OutputFolderList));
            }

            // The ID comes from the first argument if there is one. Otherwise it is the first
            // listed scenario's ID, or an empty string when the list has no entries.
            var id = args.Length > 0 ? args[0] : (list.Count > 0 ? list[0].ScenarioId : "");
            // With no second argument, the export goes to the temp folder as `<id>.export`. For
            // example, ID `S01` gives `<temp>\S01.export`.
            var path = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), id + ".export");
            code = fdem.FDEM_ExportScenario(id, path);
            Console.WriteLine("FDEM_ExportScenario({0}, {1}): {2} ({3})", id, path, (int)code, code);
        }
    }
}
