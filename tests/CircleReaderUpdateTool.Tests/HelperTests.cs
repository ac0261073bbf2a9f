/*
 * Checks the hex, wildcard and reader-name helpers of Utilities.Helper with fixed inputs. Most
 * checks pair an accepted case with a rejected one, so the edge of each rule is pinned down.
 */
using Utilities;
using Xunit;

namespace CircleReaderUpdateTool.Tests
{
    public class HelperTests
    {
        [Fact]
        public void HexStringsConvertOnlyWithAnEvenNumberOfDigits()
        {
            Assert.Equal(new byte[] { 0xFF, 0x00, 0xA1 }, Helper.HexStringToByteArray(" FF00a1 "));
            // Three digits cannot form whole bytes, so the conversion returns null rather than a
            // padded or cut array.
            Assert.Null(Helper.HexStringToByteArray("0A1"));
            Assert.Equal("0A FF", Helper.ByteArrayToHexString(new byte[] { 0x0A, 0xFF }, true));
            // The second argument lets X stand for a nibble, so "9000XX" is valid only with it.
            Assert.True(Helper.IsValidHexString("9000XX", true));
            Assert.False(Helper.IsValidHexString("9000XX"));
        }

        [Fact]
        public void ExpectedResponsesMatchWithNibbleWildcardsAndExactLength()
        {
            // X matches any high nibble: 0x31 has low nibble 1, so X1 matches and X2 does not. A
            // response that is shorter or longer than the pattern fails even when its start
            // matches.
            Assert.True(Helper.IsHexStringEqual("0A X1", new byte[] { 0x0A, 0x31 }));
            Assert.False(Helper.IsHexStringEqual("0A X2", new byte[] { 0x0A, 0x31 }));
            Assert.False(Helper.IsHexStringEqual("0A X1", new byte[] { 0x0A }));
            Assert.False(Helper.IsHexStringEqual("9000", new byte[] { 0x90, 0x00, 0x00 }));
        }

        [Fact]
        public void WildcardsArePrefixMatchesOtherwiseExact()
        {
            // A trailing * or .* matches any continuation of the text before it. Without one, the
            // whole string must match, so a single extra digit fails.
            Assert.True("2.5*".WildCardIsEqual("2.56"));
            Assert.False("2.5*".WildCardIsEqual("2.60"));
            Assert.True("CIR315.*".WildCardIsEqual("CIR315ABC"));
            Assert.False("CIR315.*".WildCardIsEqual("CIR415"));
            Assert.True("MX0001".WildCardIsEqual("MX0001"));
            Assert.False("MX0001".WildCardIsEqual("MX00012"));
        }

        [Theory]
        [InlineData("CIR315 PICC 0", false, "CIR315")]
        [InlineData("CIR315 PICC 0", true, "CIR315 PICC")]
        [InlineData("CIR415 ICC 1", false, "CIR415")]
        [InlineData("CIR415 SAM 0", false, "CIR415")]
        [InlineData("CIR315 DFU 0", false, "CIR315 DFU")]
        public void ModelNameDropsTheNumberAndSlotSuffix(string readerName, bool keepSlotSuffix, string modelName)
        {
            // The trailing slot number is always dropped, and the interface word (PICC, ICC, SAM)
            // is dropped too unless it is kept. DFU stays in every case shown.
            Assert.Equal(modelName, Helper.GetPCSCReaderModelName(readerName, keepSlotSuffix));
        }
    }
}
