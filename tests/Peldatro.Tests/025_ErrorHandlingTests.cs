using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using Peldatro.ErrorHandling;
using Xunit;

namespace Peldatro.Tests
{
    // The log is the program's default file (no LogFile setting in the test runner's config).
    // ErrorLog writes its dates in one fixed format; the tests run in a culture that reads dates otherwise.
    public class ErrorHandlingTests : IDisposable
    {
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public ErrorHandlingTests()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Assert.Equal(CleaningResult.Success, ErrorLog.CleanUpProtocol(DateTime.MinValue, DateTime.MaxValue));
        }

        public void Dispose()
        {
            ErrorLog.CleanUpProtocol(DateTime.MinValue, DateTime.MaxValue);
            Thread.CurrentThread.CurrentCulture = culture;
        }

        private static void Publish(string message)
        {
            ErrorLog.NewRecord(new List<string> { "-" + message });
        }

        // The service's config names ErrorLogPublisher and its own log file: the work runs where that config is read,
        // on an empty log, and what it leaves in the log is returned.
        internal static string LogOfTheService(CrossAppDomainDelegate work)
        {
            AppDomain service = AppDomain.CreateDomain("SelteVan", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelteVan.exe.config")
            });
            try
            {
                service.DoCallBack(CleanUp);
                service.DoCallBack(work);
                service.DoCallBack(TakeLog);
                return (string)service.GetData("log");
            }
            finally
            {
                AppDomain.Unload(service);
            }
        }

        private static void CleanUp()
        {
            ErrorLog.CleanUpProtocol(DateTime.MinValue, DateTime.MaxValue);
        }

        private static void TakeLog()
        {
            AppDomain.CurrentDomain.SetData("log", ReadLog());
            CleanUp();
        }

        private static void PublishAChain()
        {
            ExceptionManager.Publish(new DifferentPublishException("Камера не отвечает", new InvalidOperationException("таймаут")));
        }

        private static string ReadLog()
        {
            using (TemporaryFileReader reader = ErrorLog.GetProtocol())
                return reader == null ? null : reader.ReadToEnd();
        }

        [Fact]
        public void PublishedChain_IsWrittenToTheLog_OuterFirst()
        {
            string log = LogOfTheService(PublishAChain);
            Assert.NotNull(log);
            int outer = log.IndexOf("\t-Камера не отвечает (Метод ");
            int inner = log.IndexOf("\t--таймаут (Метод ");
            Assert.True(outer >= 0 && inner > outer, log);
        }

        [Fact]
        public void CleanUpByDays_TakesWholeDays_AndDeletesTheEmptiedLog()
        {
            Publish("сегодняшняя ошибка");

            Assert.Equal(CleaningResult.Success, ErrorLog.CleanUpProtocol(DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1)));
            Assert.Contains("сегодняшняя ошибка", ReadLog());

            // The end day counts to its last millisecond, so today..today takes a record made now.
            Assert.Equal(CleaningResult.Success, ErrorLog.CleanUpProtocol(DateTime.Today, DateTime.Today));
            Assert.Null(ReadLog());
        }

        [Fact]
        public void CleanUpAll_DeletesTheLog_AndTheNextRecordStartsANewOne()
        {
            Publish("первая");
            Assert.Equal(CleaningResult.Success, ErrorLog.CleanUpProtocol(DateTime.MinValue, DateTime.MaxValue));
            Assert.Null(ReadLog());

            Publish("вторая");
            string log = ReadLog();
            Assert.DoesNotContain("первая", log);
            Assert.Contains("вторая", log);
        }
    }
}
