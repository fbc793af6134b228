using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Belvenix.Models;
using Belvenix.Panels;
using Belvenix.Singleton;
using Xunit;

namespace Belvenix.Tests
{
    [Collection("service")]
    public class IgnoreTests
    {
        readonly ServiceFixture fixture;
        public IgnoreTests(ServiceFixture fixture) { this.fixture = fixture; }

        readonly IgnoreUtils ignore = new IgnoreUtils();

        async Task<string> NewDocument()
        {
            await fixture.SignIn("demo");
            return (await SingletonUser.Instance.GetDocumentID()).ToString();
        }

        [Fact]
        public async Task IgnoredWordIsListedEditedAndRemoved()
        {
            string doc = await NewDocument();
            // Adding returns Created. FetchIgnores then yields the rule with its display string,
            // and FetchWords yields the plain word.
            Assert.Equal(HttpStatusCode.Created, await ignore.AddToIgnoreList("كتاب", "SC5_1", doc, null, null));
            var rule = Assert.Single(await ignore.FetchIgnores(doc));
            Assert.Equal("كتاب", rule.showString);
            Assert.Equal("كتاب", Assert.Single(await ignore.FetchWords(doc)).word);

            var docs = new List<string> { doc };
            // Editing by the rule's id to a word differing in one letter returns Accepted and
            // keeps a single rule with the new word. Removing by id returns NoContent and empties
            // the list.
            Assert.Equal(HttpStatusCode.Accepted, await ignore.EditIgnoreList("کتاب", rule.id, docs, docs));
            Assert.Equal("کتاب", Assert.Single(await ignore.FetchIgnores(doc)).word);
            Assert.Equal(HttpStatusCode.NoContent, await ignore.RemoveFromIgnoreList(new List<int> { rule.id }, docs, true));
            Assert.Empty(await ignore.FetchIgnores(doc));
            // Root lookup for a word containing a zero-width non-joiner is expected to include the
            // part after the joiner.
            Assert.Contains("روند", await ignore.FetchRootsOfWord("می\u200Cروند"));
        }

        [Fact]
        public void EditingACopyOfAnEntryLeavesTheEntryAlone()
        {
            var entry = new N_IgnoredWords { word = "کتاب", documents = new List<string> { "1" } };
            int notified = 0;
            entry.PropertyChanged += (s, e) => notified++;
            // The copy gets its own documents list and raises no events on the original, which
            // keeps ["1"] and sees zero PropertyChanged calls.
            var copy = entry.DeepCopy();
            copy.documents.Add("0");
            copy.IsChecked = true;
            Assert.Equal(new[] { "1" }, entry.documents);
            Assert.Equal(0, notified);
        }

        [Fact]
        public async Task CodesDecideWhatIsSentAndHowItIsShown()
        {
            string doc = await NewDocument();
            // NVS1 and SC0_11 are shown as error labels rather than the word, and SCX2 shows its
            // space as "Space". Lower-case sc5_1 is not treated like SC5_1 and is shown by its
            // code. FetchWords returns only the "Space" entry.
            await ignore.AddToIgnoreList("ي", "NVS1", doc, null, null);
            await ignore.AddToIgnoreList("ی", "SC0_11", doc, null, null);
            await ignore.AddToIgnoreList(" ", "SCX2", doc, null, null);
            await ignore.AddToIgnoreList("\u200C\u200C", "sc5_1", doc, null, null);
            var shown = (await ignore.FetchIgnores(doc)).Select(r => r.showString).ToList();
            Assert.Equal(new[] { " خطای NVS1", " خطای تک حرف ی", "Space", " خطای sc5_1" }, shown);
            Assert.Equal(new[] { "Space" }, (await ignore.FetchWords(doc)).Select(w => w.word));
        }

        [Fact]
        public async Task FailuresComeBackAsAStatusOrNull()
        {
            string doc = await NewDocument();
            // An unknown rule id makes the edit come back as NotImplemented, returned as a status
            // rather than thrown.
            Assert.Equal(HttpStatusCode.NotImplemented, await ignore.EditIgnoreList("x", 999999, new List<string> { doc }, new List<string>()));
            SingletonUser.Instance.Signout();
            // After sign-out, adding returns Unauthorized, while every fetch method returns null
            // instead of throwing.
            Assert.Equal(HttpStatusCode.Unauthorized, await ignore.AddToIgnoreList("كتاب", "SC5_1", doc, null, null));
            Assert.Null(await ignore.FetchIgnores(doc));
            Assert.Null(await ignore.FetchWords(doc));
            Assert.Null(await ignore.FetchRootsOfWord("كتاب"));
        }
    }
}
