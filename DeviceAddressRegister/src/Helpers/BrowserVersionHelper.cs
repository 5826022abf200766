using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace DeviceAddressRegister.Helpers
{
    public class BrowserVersionHelper
    {
        /// <summary>
        /// The installed Edge's version, or an empty string when Edge is not installed.
        /// </summary>
        public static string GetMatchingBrowserVersion()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Edge\BLBeacon"))
            {
                return key?.GetValue("version")?.ToString() ?? string.Empty;
            }
        }

        public static string DetectFileEncoding(Stream fileStream)
        {
            var utf8Fallback = System.Text.Encoding.GetEncoding(
                "utf-8",
                new EncoderExceptionFallback(),
                new DecoderExceptionFallback());
            using var reader = new StreamReader(fileStream, utf8Fallback, true, 1024, true);

            string encodingName;
            try
            {
                while (!reader.EndOfStream)
                {
                    var _ = reader.ReadLine(); // 전체 파일을 읽어 디코딩 시도
                }

                encodingName = reader.CurrentEncoding.BodyName;
            }
            catch
            {
                //UTF-8로 읽을 수 없는 경우 ks_c_5601-1987 사용
                encodingName = "ks_c_5601-1987";
            }

            fileStream.Seek(0, SeekOrigin.Begin);
            return encodingName;
        }
    }
}
