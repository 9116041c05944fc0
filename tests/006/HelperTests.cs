/*
 * Tests UrlExt's split of a URL into https flag, port, domain and path key, its rejection of
 * schemes other than http and https, and the Base64 helpers.
 */
using System;
using EvnoTia.Helper;
using EvnoTia.Model;
using Xunit;

namespace Tests.EvnoTia
{
    public class HelperTests
    {
        /// <summary>
        /// An explicit port stays inside domain while port stays 80. A query string is dropped from
        /// key, and a missing path gives "/".
        /// </summary>
        [Theory]
        [InlineData("https://a.example/x/y?q=1", 1, 443, "a.example", "/x/y")]
        [InlineData("http://a.example:8080", 0, 80, "a.example:8080", "/")]
        [InlineData("http://a.example?next=/b", 0, 80, "a.example", "/")]
        public void UrlExt_SplitsSchemeDomainAndPath(string url, int https, int port, string domain, string key)
        {
            UrlExt u = new UrlExt(url);
            Assert.Equal((https, port, domain, key), (u.https, u.port, u.domain, u.key));
        }

        [Fact]
        public void UrlExt_RejectsOtherSchemes()
        {
            // xUnit's Throws<Exception> requires the exact type Exception, not a subclass of it.
            Assert.Throws<Exception>(() => new UrlExt("ftp://a.example/x"));
        }

        [Fact]
        public void Base64_RoundTrips()
        {
            // Non-ASCII characters must survive encoding and decoding.
            Assert.Equal("代理 proxy:8080", Base64.DecodeBase64(Base64.EncodeBase64("代理 proxy:8080")));
        }

        [Fact]
        public void Base64_InvalidInputComesBackUnchanged()
        {
            // "abc" is not valid Base64 and must be returned as it is.
            Assert.Equal("abc", Base64.DecodeBase64("abc"));
        }
    }
}
