/*
 * Checks three helpers from the shared library. An XML-serializable dictionary and a thread-safe
 * observable collection must survive an XmlSerializer round trip. GET and POST requests must carry
 * their parameters to a local HttpListener, and a refused connection must surface as WebException.
 * The email checks must accept a well-formed address and reject the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AbCommons.Collections;
using AbCommons.Helper;
using Xunit;

namespace Tests
{
    public class AbCommonsTests
    {
        /// <summary>
        /// XmlSerializer needs a public type with public read-write properties; both start
        /// initialized, so a fresh instance never holds null collections.
        /// </summary>
        public class Stored
        {
            public SerializableDictionary<string, DateTime> InstallationDates { get; set; } = new SerializableDictionary<string, DateTime>();

            public ThreadSafeObservableCollection<string> Jobs { get; set; } = new ThreadSafeObservableCollection<string>();
        }

        [Fact]
        public void DictionaryAndCollectionComeBackFromXml()
        {
            var stored = new Stored();
            stored.InstallationDates.Add("2.0.5", new DateTime(2026, 11, 1));
            stored.InstallationDates.Add("1.0.0", new DateTime(2025, 1, 2));
            stored.Jobs.Add("a");
            stored.Jobs.Add("b");
            var serializer = new XmlSerializer(typeof(Stored));
            var xml = new StringWriter();
            serializer.Serialize(xml, stored);

            var loaded = (Stored)serializer.Deserialize(new StringReader(xml.ToString()));

            // xunit compares the dictionaries entry by entry, so each version key and its date
            // must come back from the XML.
            Assert.Equal(stored.InstallationDates, loaded.InstallationDates);
            Assert.Equal(new[] { "a", "b" }, loaded.Jobs);
        }

        [Fact]
        public async Task RequestsSendTheirParametersAndFailAsWebException()
        {
            // Binding to port 0 lets the system pick a free port; stopping at once leaves a port
            // where nothing listens, so the first POST is refused.
            var portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            var port = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
            var url = $"http://127.0.0.1:{port}/index.php";
            // The space and @ test URL encoding, and the null affiliate checks that a parameter
            // without a value is dropped from both query string and body.
            var parameters = new Dictionary<string, string> { { "method", "isEnabled" }, { "email", "a b@example.com" }, { "affiliate", null } };

            await Assert.ThrowsAsync<WebException>(() => InternetHelper.PostRequest(url, parameters, 5000));

            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The GET task starts first and completes only after the listener has answered and
            // closed the response.
            var get = InternetHelper.GetRequest(url, parameters, 5000);
            var context = await listener.GetContextAsync();
            Assert.Equal("isEnabled", context.Request.QueryString["method"]);
            Assert.Equal("a b@example.com", context.Request.QueryString["email"]);
            Assert.Null(context.Request.QueryString["affiliate"]);
            context.Response.OutputStream.Write("true"u8);
            context.Response.Close();
            Assert.Equal("true", await get);

            var post = InternetHelper.PostRequest(url, parameters, 5000);
            context = await listener.GetContextAsync();
            // Form encoding turns the space into + and @ into %40, and affiliate is absent.
            Assert.Equal("method=isEnabled&email=a+b%40example.com", new StreamReader(context.Request.InputStream).ReadToEnd());
            context.Response.Close();
            // The response closes without a body, so PostRequest yields an empty string.
            Assert.Equal("", await post);
        }

        [Theory]
        [InlineData("anna.berg@example.com", true)]
        [InlineData("anna.berg@example", false)]
        [InlineData("anna berg@example.com", false)]
        [InlineData("anna@mailinator.com", false)]
        public void EmailRulesTellValidFromInvalidAndThrowaway(string email, bool valid)
        {
            // An address counts as valid only if the pattern accepts it and the spam check does
            // not flag it.
            Assert.Equal(valid, InternetHelper.IsEmailValidRegex(email) && !InternetHelper.IsEmailSpam(email));
        }
    }
}
