/*
 * Tests that Conf saves settings to its file and loads them back, and that the verify refresh
 * passes on only enabled entries. The class shares the "006 Conf" collection with ProxyStoreTests
 * because both change the process-wide Conf.
 */
using System.IO;
using System.Linq;
using EvnoTia;
using EvnoTia.Configs;
using EvnoTia.Dao;
using EvnoTia.Model;
using Xunit;

namespace Tests.EvnoTia
{
    [Collection("006 Conf")]
    public class SettingsTests
    {
        [Fact]
        public void Update_SavesSettings_ThatLoadReadsBack_NoFileGivesDefaults()
        {
            string saved = Conf.FileName;
            // Pointing FileName at a random temporary path keeps the real settings file untouched;
            // the finally block deletes the temporary file and restores the saved name.
            Conf.FileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // The temporary file does not exist yet, so Load returns defaults, in which
                // verifyReTryTimes is 3.
                Assert.Equal(3, Conf.Load().verifyReTryTimes);

                Conf.Metadata().verifyTimeOut = 5000;
                Conf.Metadata().urlImport.Add(new UrlImportConf { Name = "API地址", Url = "127.0.0.1/api" });
                Verify v = new Verify { Url = "https://check.example", Enable = true, StatusCode = "200" };
                Conf.Metadata().verifies.Add(v);
                Conf.proxyUsePaw.User = "user01";
                Conf.proxyUsePaw.Password = "pw01";
                // The user and password are set through Conf.proxyUsePaw yet are read back from
                // the loaded Config, so saving must carry them too.
                Conf.Update();

                Config back = Conf.Load();
                Assert.Equal(5000, back.verifyTimeOut);
                Assert.Equal("127.0.0.1/api", back.urlImport.Last().Url);
                // The Id of the new Verify must survive the save and load unchanged.
                Assert.Equal(v.Id, back.verifies.Last().Id);
                Assert.Equal("https://check.example", back.verifies.Last().Url);
                Assert.Equal(2, back.YZurls.Count);
                Assert.Equal("user01|pw01", $"{back.proxyUsePaw.User}|{back.proxyUsePaw.Password}");
            }
            finally
            {
                File.Delete(Conf.FileName);
                Conf.FileName = saved;
            }
        }

        [Fact]
        public void RefreshVerify_HandsOnlyEnabledEntriesToTheChecker()
        {
            Verify on = new Verify { Url = "http://a.example", Enable = true };
            // The shared list is cleared first, because other tests may have left entries in it.
            Conf.Metadata().verifies.Clear();
            Conf.Metadata().verifies.AddRange(new[] { on, new Verify { Url = "http://b.example", Enable = false } });

            ChecksIPThread.refreshVerify();

            // The array comparison checks both the order and that only the enabled entry was
            // passed.
            Assert.Equal(new[] { on }, WindowTransport.VerifySets);
        }
    }
}
