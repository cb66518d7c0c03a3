using System.Windows;
using System.Windows.Controls;

namespace DravoNor.ZENTENIA.SmartBusinessProvider
{
}
