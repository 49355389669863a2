/*
 * Tests the update check of the API model against an HttpListener on a free local port: which path
 * and form fields the check posts, how the XML answer fills the response and UpdateAvailable, and
 * how malformed answers end the check. Two more tests check that no check starts while an update
 * downloads and that the connection monitor restarts after a stop. The static API address and the
 * monitor's check address are set to localhost and stay so for every later test in the process.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorbeVel.Model.Vo;
using TorbeVel.ModelView;
using Xunit;

namespace Tests
{
    public class TorbeVelTests
    {
        /// <summary>
        /// What one check produced: the model after the check, the path the request reached and the
        /// raw form body.
        /// </summary>
        private class Exchange
        {
            public AbApiModel Model;
            public string Path;
            public string Form;
        }

        /// <summary>
        /// Runs one update check against a server on this machine that gives the answer.
        /// </summary>
        private static async Task<Exchange> CheckForUpdatesAnswered(string answer)
        {
            // Port 0 lets the system pick a free port; the listener is stopped only to learn the
            // number for the HttpListener.
            var portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            var port = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            AbApiModel.AbApiUrl = $"http://127.0.0.1:{port}/api/";
            InternetAvailableMonitor.DefaultCheckAddress = "127.0.0.1";

            var model = new AbApiModel
            {
                AbApiId = "talnorex",
                UpdateParameter = new UpdateParameterVo { AppVersion = "2.0.5", Licensetype = "WEBSITE", Affiliate = " " }
            };
            // The check runs asynchronously; this source completes when IsCheckingForUpdates turns
            // false again, the sign that the answer has been handled.
            var checkedForUpdates = new TaskCompletionSource();
            model.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(AbApiModel.IsCheckingForUpdates) && !model.IsCheckingForUpdates)
                    checkedForUpdates.TrySetResult();
            };
            // Waits for the model to report a connection through the monitor, which now probes
            // 127.0.0.1.
            Assert.True(SpinWait.SpinUntil(() => model.IsConnectionAvailable, 10000));

            // True means a check started; its request is then awaited at the listener for up to
            // ten seconds.
            Assert.True(model.CheckForUpdates());
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var exchange = new Exchange
            {
                Model = model,
                Path = context.Request.Url.AbsolutePath,
                Form = new StreamReader(context.Request.InputStream).ReadToEnd()
            };
            context.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
            context.Response.Close();
            // Path and form are read before this wait, while the request is still open.
            await checkedForUpdates.Task.WaitAsync(TimeSpan.FromSeconds(10));
            return exchange;
        }

        [Fact]
        public async Task MajorUpdateIsFoundAndTheParametersArePosted()
        {
            var exchange = await CheckForUpdatesAnswered(
                "<response><updates><major available=\"true\" download=\"http://127.0.0.1/setup.exe\"/>" +
                "<minor available=\"false\"/></updates><build>206</build></response>");

            // available="true" on major sets UpdateAvailable, the download attribute becomes
            // DownloadUrl and the build element becomes Build.
            Assert.True(exchange.Model.UpdateAvailable);
            Assert.Equal("http://127.0.0.1/setup.exe", exchange.Model.AbApiResponseVo.Updates.Major.DownloadUrl);
            Assert.Equal("206", exchange.Model.AbApiResponseVo.Build);
            // The path is the API address, then the id, then api.php; the blank affiliate is not
            // posted.
            Assert.Equal("/api/talnorex/api.php", exchange.Path);
            Assert.Contains("AppVersion=2.0.5", exchange.Form);
            Assert.Contains("Licensetype=WEBSITE", exchange.Form);
            Assert.DoesNotContain("Affiliate", exchange.Form);
        }

        [Fact]
        public async Task AnswerThatIsNotXmlFindsNoUpdate()
        {
            var exchange = await CheckForUpdatesAnswered("Service unavailable");

            // Text that is not XML leaves no response object and no update.
            Assert.False(exchange.Model.UpdateAvailable);
            Assert.Null(exchange.Model.AbApiResponseVo);
        }

        [Fact]
        public async Task UpdatesElementWithOneChildOrOfWrongShapeEndsTheCheck()
        {
            var onlyMinor = await CheckForUpdatesAnswered("<response><updates><minor available=\"true\"/></updates></response>");
            // An updates element with only a minor child is still read, and its availability alone
            // sets UpdateAvailable.
            Assert.True(onlyMinor.Model.UpdateAvailable);

            // "maybe" is no boolean, so the answer cannot be read and no update is reported.
            var wrongShape = await CheckForUpdatesAnswered("<response><updates><major available=\"maybe\"/></updates></response>");
            Assert.False(wrongShape.Model.UpdateAvailable);
            // A new check still starts, so the failed one did not leave the model stuck in
            // checking.
            Assert.True(wrongShape.Model.CheckForUpdates());
            // ends against the closed server before the next test points the address at its own
            Assert.True(SpinWait.SpinUntil(() => !wrongShape.Model.IsCheckingForUpdates, 10000));
        }

        [Fact]
        public void NoCheckStartsWhileAnUpdateIsDownloading()
        {
            // the monitor's worker runs as long as the process; xunit would wait for it under its context
            SynchronizationContext.SetSynchronizationContext(null);
            var portListener = new TcpListener(IPAddress.Loopback, 0);
            portListener.Start();
            var port = ((IPEndPoint)portListener.LocalEndpoint).Port;
            portListener.Stop();
            // The download target is assumed to be the user's Downloads folder; a random name
            // avoids clashes, and the file is deleted at the end.
            var downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);
            var name = $"setup-{Guid.NewGuid():N}.exe";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                InternetAvailableMonitor.DefaultCheckAddress = "127.0.0.1";
                var model = new AbApiModel { AbApiId = "talnorex", UpdateParameter = new UpdateParameterVo() };
                Assert.True(SpinWait.SpinUntil(() => model.IsConnectionAvailable, 10000));
                // A response with a major update is set by hand; its URL points at the listener,
                // which never answers, so the download stays in progress.
                model.AbApiResponseVo = new AbApiResponseVo
                {
                    TimeStamp = DateTimeOffset.Now,
                    Updates = new UpdatesVo { Major = new UpdateVo { IsAvailable = true, DownloadUrl = $"http://127.0.0.1:{port}/{name}" } }
                };

                Assert.True(model.Update());
                Assert.True(model.IsDownloading);
                // While downloading, CheckForUpdates starts nothing and returns false.
                Assert.False(model.CheckForUpdates());
            }
            // The pause lets the download end after the listener is disposed, before its file is
            // deleted.
            Thread.Sleep(500);
            File.Delete(Path.Combine(downloads, name));
        }

        [Fact]
        public void MonitorStartsAgainRightAfterAStop()
        {
            // the monitor's worker runs as long as the process; xunit would wait for it under its context
            SynchronizationContext.SetSynchronizationContext(null);
            InternetAvailableMonitor.DefaultCheckAddress = "127.0.0.1";
            var monitor = new InternetAvailableMonitor();
            monitor.Start();
            // Start right after Stop must leave a monitor that runs and reports a connection.
            monitor.Stop();
            monitor.Start();
            Assert.True(SpinWait.SpinUntil(() => monitor.IsConnectionAvailable, 10000));
        }
    }
}
