/*
 * Unit tests for static helpers: remembered-password encryption, password strength, SysEventManage
 * publish and subscribe, PriceFormat and UserInfo id matching. The assembly attribute turns off
 * parallel runs for the whole test assembly. Tests there share process-wide state such as
 * LocalEnv, the login session and config files.
 */
using RALMETEC.Frame.Utils;
using RALMETEC.Frame.Utils.Cfg;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALMETEC.Frame.Tests
{
    public class HelperTests
    {
        [Fact]
        public void RememberedPasswordDecryptsWithTheSameUserOnly()
        {
            string saved = EncrypterHelper.Encrypt("{\"param1\":\"x\"}", "trader1");
            Assert.NotEqual("{\"param1\":\"x\"}", saved);
            Assert.Equal("{\"param1\":\"x\"}", EncrypterHelper.Decrypt(saved, "trader1"));
            // Encrypting the same text twice gives different output. Decryption must therefore not
            // rely on the ciphertext being repeatable.
            Assert.NotEqual(saved, EncrypterHelper.Encrypt("{\"param1\":\"x\"}", "trader1"));
            // A different user name makes decryption return null rather than throw.
            Assert.Null(EncrypterHelper.Decrypt(saved, "trader2"));
        }

        /// <summary>
        /// Only blank input gives 1. Each case that gives 2 misses exactly one requirement. "Ab1!"
        /// is too short, "Abcdefgh!" lacks a digit, "Abcdefg12" lacks a special character and
        /// "12345678!" lacks a letter. "Abcdef12中" shows a Chinese character does not count as
        /// special.
        /// </summary>
        [Theory]
        [InlineData(" ", 1)]
        [InlineData("Ab1!", 2)]
        [InlineData("Abcdefgh!", 2)]
        [InlineData("Abcdefg12", 2)]
        [InlineData("12345678!", 2)]
        [InlineData("Abcdef12中", 2)]
        [InlineData("Abcdef1!", LoginVerificationHelper.PasswordStrength.MEDIUM)]
        public void PasswordStrengthNeedsLengthDigitLetterAndSpecialCharacter(string password, int expected)
        {
            Assert.Equal(expected, LoginVerificationHelper.CheckPasswordStrength(password));
        }

        /// <summary>
        /// Implementing both observer interfaces lets one object receive publishes that carry a
        /// payload and publishes that carry none.
        /// </summary>
        private class Observer : Utils.Cfg.IObserver<string>, IObserver
        {
            public readonly List<string> Seen = new List<string>();
            public void Action(string t) { Seen.Add(t); }
            public void Action() { Seen.Add("plain"); }
        }

        [Fact]
        public void SysEventsReachSubscribersUntilTheyUnsubscribe()
        {
            var observer = new Observer();
            // Topics come from cast numbers, so the test relies on no named ETopic members.
            SysEventManage.Subscribe((ETopic)1, observer);
            SysEventManage.Publish((ETopic)1, "data");
            SysEventManage.Publish((ETopic)1);
            SysEventManage.Publish((ETopic)2, "other topic");
            SysEventManage.Publish((ETopic)1, 5);
            SysEventManage.UnSubscribe((ETopic)1, observer);
            SysEventManage.Publish((ETopic)1, "after");
            // Only two entries appear. Topic 2 is not delivered, the int payload 5 does not reach
            // a string observer, and "after" comes after the unsubscribe.
            Assert.Equal(new[] { "data", "plain" }, observer.Seen);
        }

        [Fact]
        public void PriceFormatKeepsAtLeastTwoDecimals()
        {
            Assert.Equal("100.50", MathEx.PriceFormat(100.5m));
            Assert.Equal("3.00", MathEx.PriceFormat(3m));
            // Extra decimals are kept as given, not rounded to two.
            Assert.Equal("99.1234", MathEx.PriceFormat(99.1234m));
        }

        [Fact]
        public void UserIdMatchesWholeEntriesOnly()
        {
            var user = new UserInfo { UserId = "12" };
            Assert.True(user.IsContainsUserId("1,12,3"));
            Assert.True(user.IsContainsUserId("12"));
            // "112,121" contains "12" only as part of other entries, so a substring match would
            // wrongly pass.
            Assert.False(user.IsContainsUserId("112,121"));
            Assert.False(user.IsContainsUserId(null));
            Assert.True(user.IsMyself("12"));
        }
    }
}
