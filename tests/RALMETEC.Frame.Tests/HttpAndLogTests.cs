/*
 * Tests HttpHelper's JSON and form POSTs against LocalHttp, whose echo returns the content type
 * and body, including how each method fails. Also checks that a classic logger configuration
 * writes into a folder named after the user and filters by level.
 */
using RALMETEC.Frame.Utils;
using Xunit;

namespace RALMETEC.Frame.Tests
{
    public class HttpAndLogTests
    {
        [Fact]
        public void PostsJsonAndFormsToTheServer()
        {
            using var http = new LocalHttp();
            Assert.Equal("application/json|{\"a\":\"中\"}", HttpHelper.PostRequest("{\"a\":\"中\"}", http.Url + "echo"));
            // Form values are UTF-8 URL-encoded: "&" becomes %26, "=" becomes %3D, "+" becomes
            // %2B, a space becomes "+" and 中 becomes %E4%B8%AD.
            Assert.Equal("application/x-www-form-urlencoded|a=1&b=x%26y%3D1%2B2+%E4%B8%AD",
                HttpHelper.HttpPost(http.Url + "echo", new Dictionary<string, string> { { "a", "1" }, { "b", "x&y=1+2 中" } }));
        }

        [Fact]
        public void FailedPostsThrowOrReturnEmpty()
        {
            string url;
            using (var http = new LocalHttp())
            {
                // The URL is kept past Dispose so it points at a port whose listener is closed.
                url = http.Url + "gone"; // nothing listens there once the listener is closed
            }
            Assert.ThrowsAny<Exception>(() => HttpHelper.PostRequest("{}", url));
            // HttpPost swallows the failure and returns an empty string, while PostRequest throws.
            Assert.Equal("", HttpHelper.HttpPost(url, new Dictionary<string, string>()));
        }

        [Fact]
        public void LogGoesUnderTheUserFolderFilteredByLevel()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            LocalEnv.UserInfo.UserName = "tester";
            // The configured path ends in logs/frame, yet the files are expected under
            // logs/tester. The user name set just above must end up as the folder.
            LoggerFactory.Instance().ConfigureClassic(dir + "/logs/frame", "info");
            LogHelper.Debug("debug-line {0}", 1);
            LogHelper.Info("info-line {0}", 2);
            string text = "";
            // The test polls up to 50 times, 100 ms apart, which gives the log writer about 5
            // seconds to put the line on disk.
            for (int i = 0; i < 50 && !text.Contains("info-line 2"); i++)
            {
                Thread.Sleep(100);
                text = Directory.Exists(Path.Combine(dir, "logs", "tester"))
                    ? string.Concat(Directory.GetFiles(Path.Combine(dir, "logs", "tester"), "frame*").Select(File.ReadAllText)) : "";
            }
            Assert.Contains("info-line 2", text);
            Assert.DoesNotContain("debug-line", text);
        }
    }
}
