using System;
using System.Linq;
using Utilities;
using Xunit;

namespace CircleReaderUpdateTool.Tests
{
    public class ErrorTests
    {
        private class SmartCardError : Error
        {
            public ErrorCode From(int pcscError)
            {
                SetLastSmartCardError(pcscError);
                return LastError;
            }
        }

        [Theory]
        [InlineData(unchecked((int)0x8010000A), ErrorCode.SmartCardTimeoutOccured)]
        [InlineData(unchecked((int)0x80100009), ErrorCode.SmartCardReaderNotFound)]
        [InlineData(unchecked((int)0x8010002E), ErrorCode.SmartCardReaderNotFound)]
        [InlineData(unchecked((int)0x80100016), ErrorCode.SmartCardReaderHasProblem)]
        public void PcscCodesMapToTheErrorThatNamesThem(int pcscError, ErrorCode errorCode)
        {
            Assert.Equal(errorCode, new SmartCardError().From(pcscError));
        }

        [Fact]
        public void EveryErrorHasAMessageInBothLanguages()
        {
            try
            {
                foreach (var language in new[] { LanguageHelper.Language.Japanese, LanguageHelper.Language.English })
                {
                    LanguageHelper.SetLanguage(language);
                    var messages = Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>().Select(code => code.ToFriendlyMessage()).ToList();
                    Assert.DoesNotContain("", messages);
                }
            }
            finally
            {
                LanguageHelper.SetLanguage(LanguageHelper.Language.English);
            }
        }
    }
}
