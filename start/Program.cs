/*
 * The start: does Word's part and no more, on this machine. It starts the web service stand-in on
 * loopback with a user, points the add-in at it through its SKETPGHA setting (in the folder that
 * XDG_DESKTOP_DIR names, or a new temporary one), opens a document holding the text given in the
 * Word stand-in, creates the real BelvenixAddin and calls what Word calls: the connection, the
 * ribbon and its callbacks, the task pane factory, document events and the shutdown. The pane
 * that the ribbon's run button builds is a WPF page, which does not run here: the start says so
 * and then makes the calls that the pane's sign-in and check make (SingletonUser, ErrorDetection)
 * on the service, then goes on with Word's part.
 * Usage: BelvenixStart.exe "TEXT"
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using Belvenix;
using Belvenix.Classes;
using Belvenix.Classes.ClassInit;
using Belvenix.Models;
using Belvenix.Singleton;
using Belvenix.Stubs;
using Extensibility;
using NetOffice.OfficeApi;
using Newtonsoft.Json.Linq;
using Word = NetOffice.WordApi;

namespace BelvenixStart
{
    class Ribbon : IRibbonUI
    {
        public void Invalidate() { }
        public void InvalidateControl(string ControlID) { }
        public void ActivateTab(string ControlID) => Console.WriteLine("  ribbon: tab " + ControlID + " shown");
    }

    class Control : IRibbonControl
    {
        public Control(string id, object context) { Id = id; Context = context; }
        public string Id { get; }
        public object Context { get; }
        public string Tag => "";
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string text = args.Length > 0 ? args[0] : "این كتاب را من من در 1402 خواندم .";
            string folder = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "belvenix-start");
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", folder);
            }
            using (var service = new BelvenixService())
            {
                service.AddUser("demo", "demo");
                service.WriteSetting(folder);
                service.Start();
                Console.WriteLine("Service stand-in: " + service.Address);
                Run(text, Path.Combine(folder, "sample.docx"));
            }
        }

        static void Run(string text, string path)
        {
            var word = new Word.Application();
            var doc = word.Open(text, path);
            var addin = new BelvenixAddin();
            var host = (IDTExtensibility2)addin;
            Array custom = new object[0];
            Call("OnConnection", () => host.OnConnection(word, ext_ConnectMode.ext_cm_Startup, null, ref custom));
            Call("OnAddInsUpdate", () => host.OnAddInsUpdate(ref custom));
            Call("OnStartupComplete", () => host.OnStartupComplete(ref custom));
            Console.WriteLine("The add-in points at " + SingletonNetwork.Instance.BaseAddress);

            var ui = XDocument.Parse(addin.GetCustomUI("Microsoft.Word.Document"));
            var ids = ui.Descendants().Select(e => (string)e.Attribute("id")).Where(id => id != null).ToList();
            Console.WriteLine("Ribbon: " + ids.Count + " controls");
            addin.CTPFactoryAvailable(new ICTPFactory(null, word));
            var ribbon = new Ribbon();
            addin.OnLoadRibbonUI(ribbon);
            var window = doc.ActiveWindow;
            Action<string> show = id =>
            {
                var c = new Control(id, window);
                Console.WriteLine($"  {id}: label {addin.GetLabel(c)}, enabled {addin.GetEnabled(c)}, pressed {addin.GetPressed(c)}, visible {addin.GetVisible(c)}");
            };
            foreach (var id in new[] { "ActivateBtn", "EmlayiBtn", "NumberBtn", "NotifBtn" })
                show(id);

            Console.WriteLine("Run button:");
            addin.ActivationBtn_Click(new Control("ActivateBtn", window), true);
            if (SingletonGlobal.DicsTaskPane.Count == 0)
                Console.WriteLine("  stops here: the pane (PanelControllerWindow hosting PanelController) is a WPF page, and WPF does not run here.");
            PaneWithoutWpf(doc);
            show("EmlayiBtn");

            Console.WriteLine("Document events:");
            doc.Content.Text = text + " دوباره";
            word.RaiseSelectionChange();
            doc.Save();
            Console.WriteLine("  saved; custom XML parts: " + doc.CustomXMLParts.Count + " (the save and close handlers are hooked in OnConnection and read the pane's MainPanel)");
            word.Close(doc);
            Console.WriteLine("  closed; documents open: " + word.Documents.Count);
            Call("OnBeginShutdown", () => host.OnBeginShutdown(ref custom));
            Call("OnDisconnection", () => host.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom));
            Console.WriteLine("Word stand-in quit: " + word.IsQuit);
        }

        /// <summary>Makes one of Word's calls; where it reaches WPF, says so and goes on.</summary>
        static void Call(string name, Action call)
        {
            try
            {
                call();
                Console.WriteLine(name + ": done");
            }
            catch (Exception ex) when (ex.ToString().Contains("PresentationFramework"))
            {
                Console.WriteLine(name + ": stops here: it reaches WPF (MaterialDesignThemes' controls, PresentationFramework), which does not run here.");
            }
        }

        /// <summary>What the pane does without WPF: sign in, get a document id, register the pane's state, check the text.</summary>
        static void PaneWithoutWpf(Word.Document doc)
        {
            var login = new HttpClient().PostAsync(new Uri(SingletonNetwork.Instance.BaseAddress, "/api-token-auth/"),
                new StringContent("{\"username\":\"demo\",\"password\":\"demo\"}", Encoding.UTF8, "application/json")).Result;
            string token = (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["token"];
            bool? signedIn = SingletonUser.Instance.LoginINoor(token).Result;
            Console.WriteLine($"  signed in: {signedIn}, user {SingletonUser.Instance.Username} ({SingletonUser.Instance.ID})");
            string id = Guid.NewGuid().ToString();
            BelvenixAddin.SetDocumentUniqueId(doc, id);
            SingletonGlobal.DicsTaskPane[id] = new ClassWordProperties
            {
                CurDocInfo = new DocumentInfo(doc), DocProperties = doc.CustomDocumentProperties, IsRunning = true,
                ActiveDocID = SingletonUser.Instance.GetDocumentID().Result,
            };
            Console.WriteLine("  document id: " + SingletonGlobal.DicsTaskPane[id].ActiveDocID);
            var errors = new ErrorDetection(id).FetchErrorsSparrow(doc.Paragraphs.Cast<Word.Paragraph>().Select(p => p.Range.Text).ToList()).Result;
            if (errors == null)
                Console.WriteLine("  check: stops here: ErrorDetection reads the font through the pane's MainPanel, a WPF page, before it sends the text.");
            else
                foreach (var e in errors.SelectMany(x => x))
                    Console.WriteLine($"  error {e.Type} at {e.Start}-{e.End}: \"{e.BadWord}\" -> \"{e.FirstSuggestion?.Replace}\"");
        }
    }
}
