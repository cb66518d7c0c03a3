// Stand-in for the printer, a device these machines lack. SmartBusinessProvider's original-form print
// hands its job here. Nothing is printed: the document and the settings it was given are recorded in
// the folder named by the environment variable DRAVONOR_PRINTER_DIR (default $TMPDIR/dravonor-printer),
// per job <number>.xps (the document as given) and <number>.txt (printer, job name, settings as key=value lines).
using System;
using System.IO;
using System.Text;

namespace DravoNor.Stubs.Printing
{
    /// <summary>
    /// プリンタ (代替)
    /// </summary>
    public static class Printer
    {
        /// <summary>
        /// 印刷ジョブを記録するフォルダ
        /// </summary>
        public static string JobFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("DRAVONOR_PRINTER_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "dravonor-printer") : dir;
            }
        }

        /// <summary>
        /// 文書を印刷する (記録する)
        /// </summary>
        /// <returns>記録した文書のパス</returns>
        public static string Print(string printerName, string jobName, byte[] document,
            int sidePrintMode, int nupMode, int colorMode, int copies, bool manualFeedTray)
        {
            if (string.IsNullOrEmpty(printerName)) throw new ArgumentException("printer name", nameof(printerName));
            if (document == null || document.Length == 0) throw new ArgumentException("empty document", nameof(document));

            Directory.CreateDirectory(JobFolder);
            string basePath = Path.Combine(JobFolder, (Directory.GetFiles(JobFolder, "*.txt").Length + 1).ToString("D4"));
            File.WriteAllBytes(basePath + ".xps", document);
            File.WriteAllText(basePath + ".txt",
                "Printer=" + printerName + "\n" +
                "Job=" + jobName + "\n" +
                "SidePrintMode=" + sidePrintMode + "\n" +
                "NupMode=" + nupMode + "\n" +
                "ColorMode=" + colorMode + "\n" +
                "Copies=" + copies + "\n" +
                "ManualFeedTray=" + manualFeedTray + "\n", Encoding.UTF8);
            return basePath + ".xps";
        }
    }
}
