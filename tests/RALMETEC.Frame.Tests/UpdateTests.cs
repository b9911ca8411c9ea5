using System.Net;
using System.Net.Security;
using System.Xml;
using MDT.Tools.Wpf.AutoUpdater;
using RALMETEC.Frame.Update;
using RALMETEC.Frame.Utils;
using Xunit;

namespace RALMETEC.Frame.Tests
{
    /// <summary>The update settings in the base directory, the update server on 127.0.0.1</summary>
    public sealed class UpdateFixture : IDisposable
    {
        /// <summary>
        /// The config files point at the "urls", "types" and "remote" entries of this server's
        /// Files.
        /// </summary>
        public readonly LocalHttp Http = new LocalHttp();

        public UpdateFixture()
        {
            // the first listed URL fails, the second is used
            Http.Files["urls"] = Http.Url + "missing" + Environment.NewLine + Http.Url + "remote";
            Http.Files["types"] = "<filedetail><filedetaillist><file path=\"sys.dll\" filetype=\"System\"/>"
                + "<file path=\"irs.dll\" filetype=\"IRS\"/><file path=\"fx.dll\" filetype=\"FX\"/></filedetaillist></filedetail>";
            var config = new Config { Enabled = true, Type = CheckType.Text, ServerUrl = Http.Url + "urls", Version = "2.0.0.0" };
            foreach (var name in new[] { "sys.dll", "irs.dll", "fx.dll" })
            {
                config.UpdateFileList.Add(new LocalFile(name, "1.0.0.0", 10, name + ".md5"));
            }
            config.SaveConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConstFile.FILENAME));
            new FileDetail { ServerUrl = Http.Url + "types" }.SaveConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Consts.FILENAME));
        }

        public int Check(string minimumVersion, string newerFile, string prods)
        {
            // The manifest carries the minimum version and one file entry one revision above the
            // local file.
            Http.Files["remote"] = "<updateFiles><MinimumRequiredVersion>" + minimumVersion + "</MinimumRequiredVersion>"
                + "<file path=\"" + newerFile + "\" url=\"" + Http.Url + newerFile + "\" lastver=\"1.0.0.1\" size=\"10\" md5=\"" + newerFile + ".md5\"/></updateFiles>";
            // prods is a comma-separated product list, for example "BOND,FX".
            LocalEnv.UserInfo.prods = prods;
            return ClientUpdate.Instance.CheckVersion();
        }

        public void Dispose()
        {
            Http.Dispose();
        }
    }

    public class UpdateTests : IClassFixture<UpdateFixture>
    {
        private readonly UpdateFixture fx;

        public UpdateTests(UpdateFixture fx)
        {
            this.fx = fx;
        }

        [Fact]
        public void VersionBelowTheMinimumForcesTheUpdate()
        {
            Assert.Equal((int)Result.Force, fx.Check("3.0.0.0", "none.dll", "BOND"));
        }

        [Fact]
        public void NewerSystemFileIsAnUpdate()
        {
            Assert.Equal((int)Result.Update, fx.Check("1.0.0.0", "sys.dll", "BOND"));
            // After the check, the process-wide certificate callback must reject a certificate
            // that has chain errors.
            Assert.False(ServicePointManager.ServerCertificateValidationCallback(null, null, null, SslPolicyErrors.RemoteCertificateChainErrors));
        }

        [Fact]
        public void NewerFileOfTheUsersProductIsAnUpdate()
        {
            Assert.Equal((int)Result.Update, fx.Check("1.0.0.0", "fx.dll", "BOND,FX"));
        }

        [Fact]
        public void NewerFileOfAnotherProductIsNoUpdate()
        {
            // irs.dll is an IRS file and the user holds only BOND, so the newer version is ignored
            // and 0 comes back.
            Assert.Equal(0, fx.Check("1.0.0.0", "irs.dll", "BOND"));
        }

        [Fact]
        public void FileDetailDropsRepeatedPathsAndSavesWhatItLoads()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<filedetail><type>2</type><serverurl>http://127.0.0.1/types</serverurl><filedetaillist>"
                + "<file path=\"a.dll\" filetype=\"System\"/><file path=\"a.dll\" filetype=\"IRS\"/><file path=\"b.dll\" filetype=\"FX\"/></filedetaillist></filedetail>");
            var detail = new FileDetail(doc);
            // For the repeated path a.dll, the first entry, with type System, is the one kept.
            Assert.Equal(new[] { "a.dll:System", "b.dll:FX" }, detail.UpdateFileList.Select(f => f.Path + ":" + f.Filetype));

            string file = Path.GetTempFileName();
            detail.SaveConfig(file);
            // The save and load round trip keeps the type, server URL and the list with duplicates
            // removed.
            var loaded = FileDetail.LoadConfig(file);
            Assert.Equal(2, loaded.Type);
            Assert.Equal("http://127.0.0.1/types", loaded.ServerUrl);
            Assert.Equal(new[] { "a.dll:System", "b.dll:FX" }, loaded.UpdateFileList.Select(f => f.Path + ":" + f.Filetype));
            // Loading a file that does not exist gives an empty list rather than throwing.
            Assert.Empty(FileDetail.LoadConfig(file + ".missing").UpdateFileList);
        }
    }
}
