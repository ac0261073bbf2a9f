using System.IO;
using Firmware;
using Xunit;
using static CircleReaderUpdateTool.Tests.TestHelper;

namespace CircleReaderUpdateTool.Tests
{
    public class FirmwarePackageTests
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Fact]
        public void PackageTakesModelFromTheHexNameAndReaderNameFromPathIni()
        {
            string path = WritePackage(_folder, "X_CIR315_CHN-K_V2.56_.hex", "2.56", "rdn=CIR315 PICC\ncmd=FF 00 B0 00 00,90XX,comment\n",
                "cmd=FF 00 B1 00 00,9000\n");

            var package = new FirmwarePackage(path);

            Assert.True(package.PackageOK);
            Assert.Equal("CIR315", package.ReaderModelName);
            Assert.Equal("CIR315", package.ReaderName);
            Assert.Equal("2.56", package.FirmwareVersion);
            Assert.Equal("CIR315_FW2.56", package.PackageName);
            Assert.Equal("90XX", package.ConfigIni.Commands[0].Response);
            Assert.Equal("comment", package.ConfigIni.Commands[0].Comment);
            Assert.Single(package.CheckConfigIni.Commands);
        }

        [Theory]
        [InlineData("CIR315_CHN-K_V2.56_.hex", "name=CIR315 PICC\ncmd=FF 00 B0 00 0,9000\n", null)]    // odd command
        [InlineData("CIR315_CHN-K_V2.56_.hex", "name=CIR315 PICC\ncmd=FF 00 B0 00 00\n", null)]         // no reply
        [InlineData("CIR315_CHN-K_V2.56_.hex", "name=CIR315 PICC\n", "cmd=FF 00 B1 00 00,90G0\n")]      // invalid cs.ini
        [InlineData("CIR315_CHN-K_V2.56_.hex", "cmd=FF 00 B0 00 00,9000\n", null)]                     // no reader name
        [InlineData("CIR315_CHN-K_2.56_.hex", "name=CIR315 PICC\n", null)]                            // no version
        public void InvalidPackageIsRefused(string hexFileName, string pathIni, string csIni)
        {
            Assert.False(new FirmwarePackage(WritePackage(_folder, hexFileName, "2.56", pathIni, csIni)).PackageOK);
        }

        [Fact]
        public void PackageNeedsExactlyOneHexFileAndAPathIni()
        {
            string path = WritePackage(_folder, "CIR315_CHN-K_V2.56_.hex", "2.56", "rdn=CIR315 PICC\n");
            File.Copy(Path.Combine(path, "CIR315_CHN-K_V2.56_.hex"), Path.Combine(path, "CIR315_CHN-K_V2.57_.hex"));
            Assert.False(new FirmwarePackage(path).PackageOK);

            File.Delete(Path.Combine(path, "CIR315_CHN-K_V2.57_.hex"));
            File.Delete(Path.Combine(path, "CIR315_CHN-K_V2.56_.hex"));
            Assert.False(new FirmwarePackage(path).PackageOK);

            path = WritePackage(_folder, "CIR315_CHN-K_V2.58_.hex", "2.58", "");
            File.Delete(Path.Combine(path, "path.ini"));
            Assert.False(new FirmwarePackage(path).PackageOK);
        }
    }
}
