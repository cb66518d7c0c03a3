using System.Windows;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
	/// <summary>
	/// VersionWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class VersionWindow : Window
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VersionWindow()
		{
			// Only loads the XAML; this window has no other logic.
			InitializeComponent();
		}
	}
}
