/*
 * Checks that GetValidFileName turns each character Windows refuses in file names into an
 * underscore, including the tab, while spaces, Japanese text and underscores pass through
 * unchanged.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    public class FileUtilTests
    {
        [Fact]
        public void GetValidFileNameReplacesCharactersWindowsRefusesInFileNames()
        {
            Assert.Equal("A_B_C_D_E_F_G_H_I_J_.csv", FileUtil.GetValidFileName("A\\B/C:D*E?F\"G<H>I|J\t.csv"));
            Assert.Equal("業務 1_表示内容.csv", FileUtil.GetValidFileName("業務 1_表示内容.csv"));
        }
    }
}
