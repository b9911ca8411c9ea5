using System.Collections.Concurrent;
using Atf.MQIII;
using Ats.Foundation.Message;
using com.adaptiveMQ2.message;
using RALMETEC.Frame.Utils;
using Xunit;

namespace RALMETEC.Frame.Tests
{
    public class CedaTests : IClassFixture<ServerFixture>
    {
        /// <summary>A business module as one would write it</summary>
        private class QuoteModule : BaseCEDAServer
        {
            /// <summary>
            /// TryTake on this collection lets a test wait, up to a timeout, for a push that may
            /// arrive after Publish has returned.
            /// </summary>
            public readonly BlockingCollection<object> Received = new BlockingCollection<object>();

            public QuoteModule()
            {
                // The tests compare what arrives here with the published JSON text, so it must be
                // the raw body string.
                OnCEDAData += o => Received.Add(o);
            }

            public AtsMsg<Dictionary<string, string>> Query(string paras)
            {
                // The tests expect the reply body to carry back the same "q" value that the
                // parameters sent.
                return RequestMessage<Dictionary<string, string>>("ralmetec.base", "quote.query", paras, "JSON");
            }

            public override AtsMsg<object> CEDAToAtsMsg(Message msg)
            {
                var atsMsg = AtsMsgHelper.CreateAtsMessage<object>();
                // Field 3 of the message body carries the JSON text, the same field that the login
                // message in LoginTests fills.
                atsMsg.Body = msg.MessageBody.getString(3);
                return atsMsg;
            }
        }

        private readonly ServerFixture fx;
        private readonly QuoteModule module = new QuoteModule();

        public CedaTests(ServerFixture fx)
        {
            this.fx = fx;
            // "0001" is the login success code, the same code LoginTests checks.
            Assert.Equal("0001", LoginHandler.Instance.Login("admin", "Admin@2026", false, fx.Info).Code);
        }

        [Fact]
        public void RequestsReturnTheBodyForPlainGzipAndBlobParameters()
        {
            // Base64 turns 2 × MAX_SEND_LENGTH random bytes into about 2.67 × MAX_SEND_LENGTH
            // characters. Random bytes cannot be shrunk much by compression.
            var random = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(Message.MAX_SEND_LENGTH * 2));
            // The values are short, exactly MAX_GROUP_FIELD_LENGTH, and far above the send length,
            // which the test name ties to plain, gzip and blob parameters.
            foreach (var value in new[] { "短", new string('a', Message.MAX_GROUP_FIELD_LENGTH), random })
            {
                var result = module.Query(MsgHelper.Serializer(new Dictionary<string, string> { { "q", value } }));
                Assert.Equal("0000", result.Header.Code);
                Assert.Equal(value, result.Body["q"]);
                Assert.NotNull(result.Header.SendTime);
            }
        }

        [Fact]
        public void RequestWithoutConnectionGives0007()
        {
            // With the default server stopped, the request must fail with "0007" rather than
            // throw.
            MQIIIManager.Instance.StopDefaultServer();
            Assert.Equal("0007", module.Query("{}").Header.Code);
        }

        [Fact]
        public void SubscribedTopicsRaiseOnCEDADataUntilUnsubscribed()
        {
            module.SubScribe("ralmetec.base", new[] { "quote.bond" });
            fx.Server.Publish("quote.bond", "{\"p\":1}");
            Assert.True(module.Received.TryTake(out var first, 5000));
            Assert.Equal("{\"p\":1}", first);

            // After unsubscribing, the {"p":2} push must not arrive. The next item taken has to be
            // {"p":3}, so a stray {"p":2} would fail the equality check.
            module.UnSubScribe("ralmetec.base", new[] { "quote.bond" });
            fx.Server.Publish("quote.bond", "{\"p\":2}");
            module.SubScribe("ralmetec.base", new[] { "quote.irs" });
            fx.Server.Publish("quote.irs", "{\"p\":3}");
            Assert.True(module.Received.TryTake(out var next, 5000));
            Assert.Equal("{\"p\":3}", next);
        }

        [Fact]
        public void SubscribeWithImageDeliversTheLatestMessageAtOnce()
        {
            fx.Server.Publish("quote.image", "{\"p\":8}");
            fx.Server.Publish("quote.image", "{\"p\":9}");
            module.SubScribeWithImage(new[] { "quote.image" }, "ralmetec.base", LocalEnv.UserInfo.SessionID);
            // A timeout of 0 means the image must already be in Received when SubScribeWithImage
            // returns. Because it must be {"p":9}, the older {"p":8} must not have been delivered
            // first.
            Assert.True(module.Received.TryTake(out var image, 0));
            Assert.Equal("{\"p\":9}", image);
        }
    }
}
