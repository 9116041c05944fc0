/*
 * Runs MongoDBHelper and HttpRepository against a MongoServer stub, reading the results back
 * through the MongoDB driver from the IPproxy collection in the EvnoTia database. xUnit builds a
 * new class instance for each test, so each test starts its own server and points Conf's
 * connection string at that server's port. Dispose stops the server when the test ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvnoTia.Configs;
using EvnoTia.Dao;
using EvnoTia.Model;
using EvnoTia.Tools;
using MongoDB.Driver;
using Stubs;
using Xunit;

namespace Tests.EvnoTia
{
    // Conf is process-wide: the 006 tests that use it run one after another.
    [Collection("006 Conf")]
    public class ProxyStoreTests : IDisposable
    {
        private readonly MongoServer server = new MongoServer();

        /// <summary>
        /// This must run before any helper call, because the helpers read the connection string
        /// from Conf.
        /// </summary>
        public ProxyStoreTests() => Conf.Metadata().mongoDB = $"mongodb://127.0.0.1:{server.Port}";

        public void Dispose() => server.Dispose();

        private List<IPproxy> Stored()
        {
            using var client = new MongoClient(Conf.Metadata().mongoDB);
            // The always-true filter returns every stored document.
            return client.GetDatabase("EvnoTia").GetCollection<IPproxy>("IPproxy").Find(a => true).ToList();
        }

        /// <summary>
        /// The rejected cases are an octet over 255, only three parts, and letters where digits
        /// belong.
        /// </summary>
        [Theory]
        [InlineData("192.168.1.10", true)]
        [InlineData("256.1.1.1", false)]
        [InlineData("1.2.3", false)]
        [InlineData("a.b.c.d", false)]
        public void CheckIP_AcceptsOnlyDottedIPv4(string ip, bool valid)
        {
            Assert.Equal(valid, MongoDBHelper.checkIP(ip));
        }

        [Fact]
        public void AddProxyIP_StoresProxyWithSource_ReadBackThroughDriver()
        {
            Assert.True(MongoDBHelper.AddProxyIP("10.0.0.1", 8080, 1));

            using var client = new MongoClient(Conf.Metadata().mongoDB);
            IPproxy p = client.GetDatabase("EvnoTia").GetCollection<IPproxy>("IPproxy").Find(a => a.IP == "10.0.0.1").Single();
            // The port is passed as an int but is stored and read back as the string "8080".
            Assert.Equal("8080", p.Port);
            Assert.Equal(1, p.importtype);
        }

        [Fact]
        public void DeleteUrlImportIP_ClearsThatSourceOnly()
        {
            MongoDBHelper.AddProxyIP("1.1.1.1", 80, 1);
            MongoDBHelper.AddProxyIP("2.2.2.2", 80, (int)SourceEnum.url);
            MongoDBHelper.AddProxyIP("3.3.3.3", 80, (int)SourceEnum.url);

            // The return value is the number removed, 2. The entry with source 1 remains.
            Assert.Equal(2, MongoDBHelper.deleteUrlImportIP((int)SourceEnum.url));
            Assert.Equal(new[] { "1.1.1.1" }, Stored().Select(a => a.IP));
        }

        [Fact]
        public void ReadTxt_CountsAddedDuplicateAndBadLines_StoresTheGoodOnes()
        {
            string[] lines = { "1.2.3.4:80", " 5.6.7.8:3128 ", "1.2.3.4:80", "", "300.1.1.1:80", "1.2.3.4", "9.9.9.9:abc", "9.9.9.9:70000" };

            // The counts are added, duplicate and bad. The first two lines are added, the second
            // after trimming its spaces. The repeat of the first line is a duplicate, and four of
            // the remaining five lines count as bad.
            Assert.Equal(new List<int> { 2, 1, 4 }, new HttpRepository().ReadTxt((int)SourceEnum.url, lines));
            Assert.Equal(new[] { "1.2.3.4:80", "5.6.7.8:3128" }, Stored().Select(a => a.IP + ":" + a.Port));
            Assert.All(Stored(), a => Assert.Equal((int)SourceEnum.url, a.importtype));
        }
    }
}
