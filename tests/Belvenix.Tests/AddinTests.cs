using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Belvenix.Classes;
using Belvenix.Models;
using Belvenix.Singleton;
using Xunit;

namespace Belvenix.Tests
{
    [Collection("service")]
    public class AddinTests
    {
        readonly ServiceFixture fixture;
        public AddinTests(ServiceFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void DocumentIdIsStoredOnceWithoutMarkingTheDocumentChanged()
        {
            // Opened directly rather than through the fixture, so the document has no ID variable
            // yet and TryGet reports false with an empty string.
            var doc = new NetOffice.WordApi.Application().Open("متن");
            Assert.False(BelvenixAddin.TryGetDocumentUniqueId(doc, out string none));
            Assert.Equal("", none);
            BelvenixAddin.SetDocumentUniqueId(doc, "a");
            // The object overload, given a second value, must overwrite the same variable rather
            // than add one. Neither store may leave the document marked as changed.
            BelvenixAddin.SetDocumentUniqueId((object)doc, "b");
            Assert.True(doc.Saved);
            Assert.Equal(1, doc.Variables.Count);
            Assert.True(BelvenixAddin.TryGetDocumentUniqueId((object)doc, out string id));
            Assert.Equal("b", id);
            // Once the document is already marked changed, storing an ID must not reset Saved to
            // true.
            doc.Saved = false;
            BelvenixAddin.SetDocumentUniqueId(doc, "c");
            Assert.False(doc.Saved);
        }

        [Fact]
        public void RibbonTogglesReadAndChangeTheDocumentsProperties()
        {
            var addin = new BelvenixAddin();
            var (doc, id) = ServiceFixture.OpenDocument("متن");
            var emlayi = new Control("EmlayiBtn", doc.ActiveWindow);
            // After the first read there is one custom property. ModifyProperty changes that
            // property rather than adding a second one, and the toggle then reads false.
            Assert.True(addin.GetPressed(emlayi));
            Assert.Equal(1, ((dynamic)doc.CustomDocumentProperties).Count);
            BelvenixAddin.ModifyProperty("Emlayi", false, id);
            Assert.False(addin.GetPressed(emlayi));
            Assert.Equal(1, ((dynamic)doc.CustomDocumentProperties).Count);

            // Expected fallbacks for absent values are -1 for a missing int, the FileSettings
            // value when one is passed, the explicit default for a string, and true for Emlayi
            // when the ID has no pane entry.
            Assert.Equal(-1, BelvenixAddin.ReadProperty("Count", typeof(int), id));
            Assert.Equal(false, BelvenixAddin.ReadProperty("SaveErrorList", typeof(bool), id, new FileSettings()));
            Assert.Equal("x", BelvenixAddin.ReadProperty("Font", typeof(string), id, null, "x"));
            Assert.Equal(true, BelvenixAddin.ReadProperty("Emlayi", typeof(bool), "no-such-pane"));
        }

        [Fact]
        public async Task FeatureButtonsAreEnabledOnlyWhileTheCheckRunsForASignedInUser()
        {
            var addin = new BelvenixAddin();
            var (doc, id) = ServiceFixture.OpenDocument("متن");
            bool Enabled(string button) => addin.GetEnabled(new Control(button, doc.ActiveWindow));
            await fixture.SignIn("demo");
            Assert.True(Enabled("NumberBtn"));
            Assert.True(addin.GetPressed(new Control("ActivateBtn", doc.ActiveWindow)));
            // Stopping the check disables feature buttons, while ActivateBtn, which starts it,
            // stays enabled.
            SingletonGlobal.DicsTaskPane[id].IsRunning = false;
            Assert.False(Enabled("NumberBtn"));
            Assert.True(Enabled("ActivateBtn"));
            // IsRunning is restored before signing out, so only the sign-out can explain NumberBtn
            // being disabled below.
            SingletonGlobal.DicsTaskPane[id].IsRunning = true;
            SingletonUser.Instance.Signout();
            Assert.False(Enabled("NumberBtn"));
        }

        [Fact]
        public void UnloadingTheAddinLeavesWordAndItsDocumentsOpen()
        {
            var word = new NetOffice.WordApi.Application();
            word.Open("متن");
            var addin = new BelvenixAddin();
            // The private static Word wrapper is replaced with one around this same Word instance,
            // so disconnecting acts on the object the asserts inspect.
            typeof(BelvenixAddin).GetField("_wordApplication", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new NetOffice.WordApi.Application(null, word));
            Array custom = new object[0];
            ((Extensibility.IDTExtensibility2)addin).OnDisconnection(Extensibility.ext_DisconnectMode.ext_dm_UserClosed, ref custom);
            Assert.False(word.IsQuit);
            Assert.Equal(1, word.Documents.Count);
        }

        [Fact]
        public void EveryRibbonCallbackIsAMethodOfTheAddin()
        {
            // GetCustomUI returns ribbon XML. Every attribute whose name starts with "on" or
            // "get", plus loadImage, names a callback.
            var ui = XDocument.Parse(new BelvenixAddin().GetCustomUI("Microsoft.Word.Document"));
            var callbacks = ui.Descendants().SelectMany(e => e.Attributes())
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get") || a.Name.LocalName == "loadImage")
                .Select(a => a.Value).Distinct().ToList();
            // Shows that the attribute filter found callbacks, so the Assert.Empty below cannot
            // pass vacuously.
            Assert.Contains("ActivationBtn_Click", callbacks);
            var methods = typeof(BelvenixAddin).GetMethods(BindingFlags.Public | BindingFlags.Instance).Select(m => m.Name);
            Assert.Empty(callbacks.Except(methods));
        }

        [Fact]
        public void BellCharactersAreTrimmedOnlyWhenEverySuggestionHasThem()
        {
            var (_, id) = ServiceFixture.OpenDocument("متن");
            var detection = new ErrorDetection(id);
            var trimmed = new Error { BadWord = "\aword\a", Start = 10, End = 16 };
            trimmed.Suggestions.Add(new Suggestion { Replace = "\afix\a" });
            detection.RemoveUnknownChar(trimmed);
            // Bells at both ends of the word and the suggestion are stripped, and the range
            // shrinks by one at each side: 10 becomes 11 and 16 becomes 15.
            Assert.Equal(("word", 11, 15, "fix"), (trimmed.BadWord, trimmed.Start, trimmed.End, trimmed.Suggestions[0].Replace));

            // The suggestion has a bell only at its start, so nothing is trimmed, not even the
            // word that begins with two bells.
            var kept = new Error { BadWord = "\a\aw", Start = 0, End = 3 };
            kept.Suggestions.Add(new Suggestion { Replace = "\afix" });
            detection.RemoveUnknownChar(kept);
            Assert.Equal(("\a\aw", 0, 3, "\afix"), (kept.BadWord, kept.Start, kept.End, kept.Suggestions[0].Replace));
        }
    }
}
