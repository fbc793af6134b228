using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Belvenix.Classes;
using Belvenix.Classes.ClassInit;
using Belvenix.Singleton;
using Belvenix.Stubs;
using NetOffice.OfficeApi;
using Newtonsoft.Json.Linq;
using Xunit;
using Word = NetOffice.WordApi;

namespace Belvenix.Tests
{
    /// <summary>
    /// One web service stand-in for the whole run: SingletonNetwork reads its address once per
    /// process, from the SKETPGHA setting in the desktop folder (XDG_DESKTOP_DIR under Mono).
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public BelvenixService Service { get; } = new BelvenixService();

        public ServiceFixture()
        {
            string folder = Path.Combine(Path.GetTempPath(), "belvenix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", folder);
            foreach (var name in new[] { "demo", "other", "reporter" })
                Service.AddUser(name, name);
            Service.WriteSetting(folder);
            Service.Start();
            Assert.Equal(Service.Address, SingletonNetwork.Instance.BaseAddress);
        }

        /// <summary>Signs in as the page does: the service's token, then SingletonUser.LoginINoor.</summary>
        public async Task SignIn(string name)
        {
            var reply = await new HttpClient().PostAsync(new Uri(Service.Address, "/api-token-auth/"),
                new StringContent($"{{\"username\":\"{name}\",\"password\":\"{name}\"}}", Encoding.UTF8, "application/json"));
            Assert.True(await SingletonUser.Instance.LoginINoor((string)JObject.Parse(await reply.Content.ReadAsStringAsync())["token"]));
        }

        /// <summary>A document opened in the Word stand-in, registered with its pane state as the run button does.</summary>
        public static (Word.Document doc, string id) OpenDocument(string text, bool running = true)
        {
            var doc = new Word.Application().Open(text);
            string id = Guid.NewGuid().ToString();
            BelvenixAddin.SetDocumentUniqueId(doc, id);
            SingletonGlobal.DicsTaskPane[id] = new ClassWordProperties { CurDocInfo = new DocumentInfo(doc), DocProperties = doc.CustomDocumentProperties, IsRunning = running };
            return (doc, id);
        }

        public static async Task Until(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                await Task.Delay(100);
        }

        public void Dispose() => Service.Dispose();
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    class Control : IRibbonControl
    {
        public Control(string id, object context) { Id = id; Context = context; }
        public string Id { get; }
        public object Context { get; }
        public string Tag => "";
    }
}
