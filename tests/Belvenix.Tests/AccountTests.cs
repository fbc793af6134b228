using System;
using System.Net;
using System.Threading.Tasks;
using Belvenix.Exceptions;
using Belvenix.Singleton;
using Xunit;

namespace Belvenix.Tests
{
    [Collection("service")]
    public class AccountTests
    {
        readonly ServiceFixture fixture;
        public AccountTests(ServiceFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Shorthand for the singleton; it reflects whoever signed in last in any test of the
        /// collection.
        /// </summary>
        static SingletonUser User => SingletonUser.Instance;

        [Fact]
        public async Task SignsInAndGetsADocumentOfItsOwn()
        {
            await fixture.SignIn("demo");
            Assert.Equal("demo", User.Username);
            Assert.True(User.ID > 0);
            Assert.Equal(HttpStatusCode.OK, await User.VerifyToken());
            int id = await User.GetDocumentID();
            Assert.True(id > 0);
            Assert.True(await User.VerifyDocumentID(id));
        }

        [Fact]
        public async Task RefusedTokenAndForeignDocumentFail()
        {
            await fixture.SignIn("other");
            int foreign = await User.GetDocumentID();
            await fixture.SignIn("demo");
            // A document ID obtained while signed in as "other" must not verify for "demo", so
            // document IDs are checked per user.
            Assert.False(await User.VerifyDocumentID(foreign));

            // A token the service rejects makes LoginINoor return false. After that, VerifyToken
            // is expected to throw rather than return a status, and GetDocumentID to return -200
            // instead of an ID.
            Assert.False(await User.LoginINoor("not-a-token"));
            await Assert.ThrowsAsync<HttpResponseException>(() => User.VerifyToken());
            Assert.Equal(-200, await User.GetDocumentID());
        }

        [Fact]
        public async Task SignOutClearsTheTokenOnceAndTellsTheAddin()
        {
            await fixture.SignIn("demo");
            int told = 0;
            // The handler is removed in the finally block so that later subscribers to this static
            // event are not affected by this test.
            SingletonUser.EmptyToken handler = () => told++;
            SingletonUser.HandleEmptyToken += handler;
            try
            {
                User.Signout();
                User.Signout();
            }
            finally { SingletonUser.HandleEmptyToken -= handler; }
            // Two sign-outs raise the event exactly once, so the second call must not raise it
            // again.
            Assert.Equal(1, told);
            Assert.Equal("", User.Token);
            Assert.Equal(0, User.ID);
            // The shared HTTP client's Authorization scheme is expected to be "empty" after
            // sign-out.
            Assert.Equal("empty", SingletonNetwork.Instance.DefaultRequestHeaders.Authorization.Scheme);
        }

        [Fact]
        public async Task ErrorCacheIsTrustedOnlyWhileTheDocumentIsUnchanged()
        {
            await fixture.SignIn("demo");
            string id = (await User.GetDocumentID()).ToString();
            string Stamp(DateTime t) => t.ToString("yyyy-MM-dd'T'HH:mm:ss");
            // A cache stamp one minute ahead counts as reliable and one a minute old does not. An
            // ID the user does not own is unreliable even with a fresh stamp.
            Assert.True(await SingletonGlobal.Instance.IsErrorCacheReliable(Stamp(DateTime.UtcNow.AddMinutes(1)), id));
            Assert.False(await SingletonGlobal.Instance.IsErrorCacheReliable(Stamp(DateTime.UtcNow.AddMinutes(-1)), id));
            Assert.False(await SingletonGlobal.Instance.IsErrorCacheReliable(Stamp(DateTime.UtcNow.AddMinutes(1)), "999999"));
        }
    }
}
