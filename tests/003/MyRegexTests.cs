/*
 * Checks each MyRegex test, whose result is true when the text contains a character that is not
 * allowed in that field.
 */
using DravoNor.ZENTENIA.SmartBusinessProvider.Util;
using Xunit;

namespace DravoNor.Tests.SmartBusinessProvider
{
    public class MyRegexTests
    {
        [Fact]
        public void ElementNamesRefuseFileNameSymbolsAndBrackets()
        {
            // Spaces, round brackets and underscores are allowed in element names, unlike slashes,
            // square brackets and question marks.
            Assert.False(MyRegex.IsUnavailableCharListForElement("氏名 (カナ)_1"));
            Assert.True(MyRegex.IsUnavailableCharListForElement("日付/時刻"));
            Assert.True(MyRegex.IsUnavailableCharListForElement("金額[円]"));
            Assert.True(MyRegex.IsUnavailableCharListForElement("備考?"));
        }

        [Fact]
        public void InputRefusesControlCharactersAndCharactersOutsideTheBasicPlane()
        {
            // A circled digit is allowed, while the tab control character is refused.
            Assert.False(MyRegex.IsUnavailableCharsetForInput("請求書 2024年度 ①"));
            Assert.True(MyRegex.IsUnavailableCharsetForInput("業務\t名"));
            // This emoji lies outside the Basic Multilingual Plane and is stored as a surrogate
            // pair, which is refused.
            Assert.True(MyRegex.IsUnavailableCharsetForInput("業務\U0001F600"));
        }

        [Fact]
        public void SystemIdAcceptsHalfWidthAlphanumericsAndFewSymbolsOnly()
        {
            // Dots, hyphens, underscores and @ are allowed, while spaces and full-width katakana
            // are refused.
            Assert.False(MyRegex.IsUnavailableCharsetForSystemID("user.01-a_b@example"));
            Assert.True(MyRegex.IsUnavailableCharsetForSystemID("user 01"));
            Assert.True(MyRegex.IsUnavailableCharsetForSystemID("ユーザー"));
        }

        [Fact]
        public void PasswordAcceptsPrintableAsciiWithoutSpaces()
        {
            // Printable ASCII symbols are allowed, while a space or Japanese characters are
            // refused.
            Assert.False(MyRegex.IsUnavailableCharsetForSystemPW("Pa$$w0rd!~"));
            Assert.True(MyRegex.IsUnavailableCharsetForSystemPW("pass word"));
            Assert.True(MyRegex.IsUnavailableCharsetForSystemPW("パスワード"));
        }
    }
}
