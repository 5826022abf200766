using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ConfigUtil;
using DeviceAddressRegister.Helpers;
using DeviceAddressRegister.Util;
using Xunit;

namespace ScanReceiver.Tests
{
    public class AddressRegisterTests
    {
        [Theory]
        [InlineData("utf-8")]
        [InlineData("ks_c_5601-1987")]
        public void AddrIniIsReadInTheEncodingItWasWrittenIn(string encoding)
        {
            string ini = "[PRINTER_INFO]\r\nPRINTERIP=127.0.0.1\r\n[ADDRESS_INFO]\r\nNAME=스캔 폴더\r\nSCANTYPE=3\r\n";
            using (var stream = new MemoryStream(Encoding.GetEncoding(encoding).GetBytes(ini)))
            {
                string detected = BrowserVersionHelper.DetectFileEncoding(stream);
                Assert.Equal(encoding, Encoding.GetEncoding(detected).WebName);
                var iniFile = new IniFile();
                iniFile.Load(new StreamReader(stream, Encoding.GetEncoding(detected)), throwOnMissing: false);
                Assert.Equal("스캔 폴더", iniFile["ADDRESS_INFO"]["NAME"].ToString());
                Assert.Equal("127.0.0.1", iniFile["PRINTER_INFO"]["PRINTERIP"].ToString());
            }
        }

        [Fact]
        public void CheckConnectionTellsWhetherTheAddressAnswers()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            Assert.True(NetUtil.CheckConnection(url));
            listener.Stop();
            Assert.False(NetUtil.CheckConnection(url));
        }
    }
}
