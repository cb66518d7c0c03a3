using System.Windows.Forms;

namespace DravoNor.Utility
{
    /// <summary>
    /// インストールの進捗を表示するプログレスバー
    /// </summary>
    public class CustomProgressBar : ProgressBar
    {
    }
}
