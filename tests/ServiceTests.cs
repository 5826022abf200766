using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ConfigUtil;
using RenteRel;
using Xunit;
using static ConfigUtil.LogConstants;

namespace ScanReceiver.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void WithoutConfigTheServiceLogsInitErrorAndDoesNotRun()
        {
            ConfigTests.FreshConfig();
            string output = Support.Run("RenteRel.exe");
            Assert.Contains("설정 파일 초기화 실패", output);
        }

        [Fact]
        public void OnStartRunsTheServerProgramAndOnStopEndsIt()
        {
            ConfigTests.FreshConfig();
            ConfigManager.Instance.saveConfig();
            string logDir = Support.NewTempDir();
            RenteRel.Constants.logger = LogHandler.GetLogger(LogModule.service, logDir);
            RenteRel.Constants.processStartUser = false;
            var service = new Service1();
            var field = typeof(Service1).GetField("serverProcess", BindingFlags.NonPublic | BindingFlags.Instance);

            Call(service, "OnStart", new object[] { new string[0] });
            var server = (Process)field.GetValue(service);
            Assert.True(server.WaitForExit(60000));
            Assert.Equal(0, server.ExitCode);
            Call(service, "OnStop");
            Assert.Null(field.GetValue(service));

            Call(service, "OnStart", new object[] { new string[0] });
            int pid = ((Process)field.GetValue(service)).Id;
            Call(service, "OnStop");
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
            Assert.Contains("Server Stop", File.ReadAllText(Directory.GetFiles(logDir).Single()));
        }

        [Fact]
        public void StartAsLoginUserFailureIsLogged()
        {
            string logDir = Support.NewTempDir();
            RenteRel.Constants.logger = LogHandler.GetLogger(LogModule.service, logDir);
            RenteRel.Constants.processStartUser = true;
            Call(new Service1(), "OnStart", new object[] { new string[0] });
            RenteRel.Constants.processStartUser = false;
            RenteRel.Constants.logger.Dispose();
            Assert.Contains("Server Start As Login User Fail", File.ReadAllText(Directory.GetFiles(logDir).Single()));
        }

        private static void Call(Service1 service, string method, object[] args = null)
        {
            typeof(Service1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }
    }
}
