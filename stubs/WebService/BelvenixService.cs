/*
 * Stand-in for the add-in's web service, which is not here; it is not the real service. It serves,
 * on 127.0.0.1, the endpoints that the add-in calls through SingletonNetwork, in the JSON that the
 * add-in reads, worked out from each request and from what earlier requests stored:
 * - sign-in (a plain stand-in): users are given to it; /api-token-auth/ and the /users/login/ page
 *   hand out a token, which /api-token-verify/ and every "JWT" Authorization header are checked
 *   against;
 * - documents, and proofreading by a few Persian writing, punctuation, editing and number rules,
 *   leaving out what the user's ignore rules name;
 * - ignore rules and the word list, word roots, sync status, server time, release info and download
 *   link, notifications and ads, and the logs, comments and favourites that the add-in posts.
 * State lives in memory for as long as the service runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belvenix.Stubs
{
    public sealed class BelvenixService : IDisposable
    {
        class User { public int ID; public string Username, Password; public List<JToken> Posts = new List<JToken>(); }
        class Document { public int Id; public User Owner; public DateTime ChangedAt = DateTime.UtcNow; }
        class Rule { public int id; public string word, code, user; public List<string> documents; public bool show_at_wordList, inWordList; }
        class Check { public string Base, Title, Code; public Regex Pattern; public Func<Match, string> Fix; }

        /// <summary>The checks run on each text: the base category, its title, the code and the fix of a match.</summary>
        static readonly Check[] Checks =
        {
            new Check { Base = "NVS", Title = "نویسه عربی", Code = "NVS1", Pattern = new Regex(@"[\p{L}\u200C]*[يك][\p{L}\u200C]*"),
                Fix = m => m.Value.Replace('ي', 'ی').Replace('ك', 'ک') },
            new Check { Base = "PNC", Title = "فاصله پیش از نشانه", Code = "PNC1", Pattern = new Regex(@"[ \u200C]+([،؛.!؟:])"),
                Fix = m => m.Groups[1].Value },
            new Check { Base = "EDT", Title = "واژه تکراری", Code = "EDT1", Pattern = new Regex(@"(?<![\p{L}\u200C])([\p{L}\u200C]+) \1(?![\p{L}\u200C])"),
                Fix = m => m.Groups[1].Value },
            new Check { Base = "NUM", Title = "رقم لاتین", Code = "NUM1", Pattern = new Regex(@"[0-9]+"),
                Fix = m => new string(m.Value.Select(c => (char)('۰' + (c - '0'))).ToArray()) },
        };

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly List<User> users = new List<User>();
        readonly Dictionary<string, User> tokens = new Dictionary<string, User>();
        readonly Dictionary<int, Document> documents = new Dictionary<int, Document>();
        readonly List<Rule> rules = new List<Rule>();
        readonly List<JObject> notifications = new List<JObject>();
        int nextId = 1;

        /// <summary>The release that /api/update-info/ and /api/download-link/ announce.</summary>
        public string LatestVersion { get; set; } = "1.0.0";
        public Uri Address { get; }
        /// <summary>The texts that are longer are refused as too long.</summary>
        public int MaxTextLength { get; set; } = 20000;

        /// <summary>Port 0 takes a free port.</summary>
        public BelvenixService(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = new Uri($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add(Address.ToString());
        }

        public void AddUser(string username, string password)
        {
            lock (gate) users.Add(new User { ID = nextId++, Username = username, Password = password });
        }

        public void AddNotification(string title, string content)
        {
            lock (gate) notifications.Add(new JObject { ["id"] = nextId++, ["created_at"] = DateTime.UtcNow.ToString("s"), ["title"] = title, ["content"] = content, ["new_notif"] = true });
        }

        /// <summary>What the user posted as logs, comments, favourites and ad views, each with its path.</summary>
        public List<JToken> PostsOf(string username)
        {
            lock (gate) return users.First(u => u.Username == username).Posts.ToList();
        }

        /// <summary>Writes the add-in's SKETPGHA setting file into folder, pointing the add-in here.</summary>
        public void WriteSetting(string folder)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "SKETPGHA"), $"base\thttp\nip\t{Address.Host}\nport\t{Address.Port}\n");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception) { return; }
            int status;
            string body, type = "application/json";
            try
            {
                string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = "/" + string.Join("/", context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)) + "/";
                lock (gate)
                    (status, body) = Serve(context.Request.HttpMethod, path, HttpUtility.ParseQueryString(context.Request.Url.Query), context.Request.Headers["Authorization"], request);
                if (body.StartsWith("<")) type = "text/html";
            }
            catch (Exception ex)
            {
                (status, body) = (500, JsonConvert.SerializeObject(new { detail = ex.Message }));
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static (int, string) Json(int status, object value) => (status, JsonConvert.SerializeObject(value));

        (int, string) Serve(string method, string path, System.Collections.Specialized.NameValueCollection query, string authorization, string request)
        {
            string GetToken(User u) { var t = Guid.NewGuid().ToString("N"); tokens[t] = u; return t; }
            User Find(string name, string password) => users.FirstOrDefault(u => u.Username == name && u.Password == password);

            // Open to all.
            switch (method + " " + path)
            {
                case "POST /api-token-auth/":
                    {
                        var data = JObject.Parse(request);
                        var user = Find((string)data["username"], (string)data["password"]);
                        return user == null ? Json(400, new { non_field_errors = new[] { "Unable to log in with provided credentials." } }) : Json(200, new { token = GetToken(user) });
                    }
                case "POST /api-token-verify/":
                    {
                        string token = (string)JObject.Parse(request)["token"] ?? "";
                        return tokens.ContainsKey(token) ? Json(200, new { token }) : Json(400, new { non_field_errors = new[] { "Error decoding signature." } });
                    }
                case "GET /users/login/":
                    return (200, "<html><body><form method=\"post\"><input name=\"username\"/><input name=\"password\" type=\"password\"/><input type=\"submit\"/></form></body></html>");
                case "POST /users/login/":
                    {
                        var form = HttpUtility.ParseQueryString(request);
                        var user = Find(form["username"], form["password"]);
                        return user == null ? (401, "<html><body>Unable to log in.</body></html>") : (200, $"<html><body><a href=\"belvenixplus:{GetToken(user)}\">Belvenix</a></body></html>");
                    }
                case "GET /api/server-time/":
                    return Json(200, new { server_time = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'") });
                case "GET /api/update-info/":
                    return Json(200, new { Version_no = LatestVersion, version_details_list = new[] { "Release " + LatestVersion }, Is_critical = false, Inform_user = true, Created_at = DateTime.UtcNow });
                case "GET /api/download-link/":
                    return (200, "{\"link-last-version\":\"" + Address + "downloads/BelvenixPlus-" + LatestVersion + ".zip\"}");
                case "GET /api/notification/":
                    return Json(200, notifications);
            }

            // The rest needs a known token.
            var parts = (authorization ?? "").Split(' ');
            if (parts.Length != 2 || parts[0] != "JWT" || !tokens.TryGetValue(parts[1], out var me))
                return Json(401, new { detail = "Authentication credentials were not provided." });
            List<string> Ids(string list) => (list ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            IEnumerable<Rule> RulesFor(IEnumerable<string> docs) => rules.Where(r => r.user == me.Username && r.documents.Intersect(docs).Any());
            void Touch(IEnumerable<string> docs)
            {
                foreach (var d in docs)
                    if (int.TryParse(d, out int id) && documents.TryGetValue(id, out var doc)) doc.ChangedAt = DateTime.UtcNow;
            }

            var ruleMatch = Regex.Match(path, @"^/api/ignore-rules/(\d+)/$");
            var documentMatch = Regex.Match(path, @"^/api/documents/(\d+)/$");
            switch (method + " " + (ruleMatch.Success ? "/api/ignore-rules/ID/" : documentMatch.Success ? "/api/documents/ID/" : path))
            {
                case "GET /users/info/":
                    return Json(200, new { ID = me.ID, First_name = me.Username, Last_name = "", Email = me.Username + "@localhost", Username = me.Username, Password = "", Inoor_data = (object)null });
                case "POST /api/documents/":
                    {
                        var doc = new Document { Id = nextId++, Owner = me };
                        documents[doc.Id] = doc;
                        return Json(201, new { document_id = doc.Id, message = "created" });
                    }
                case "GET /api/documents/ID/":
                    {
                        int id = int.Parse(documentMatch.Groups[1].Value);
                        return documents.TryGetValue(id, out var doc) && doc.Owner == me ? Json(200, new { document_id = id }) : Json(404, new { detail = "Not found." });
                    }
                case "GET /api/sync-status/":
                    {
                        if (!int.TryParse(query["document_id"], out int id) || !documents.TryGetValue(id, out var doc) || doc.Owner != me)
                            return Json(404, new { detail = "Not found." });
                        DateTime.TryParse(query["last_sync_at"], null, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var since);
                        return Json(200, new { has_changes = doc.ChangedAt > since });
                    }
                case "POST /api/get-errors-batch/":
                    {
                        var data = JObject.Parse(request);
                        int docId = (int)data["document"];
                        if (!documents.TryGetValue(docId, out var doc) || doc.Owner != me)
                            return Json(400, new { document = new[] { $"Invalid pk \"{docId}\" - document_id does not exist." } });
                        var texts = data["text"].ToObject<List<string>>();
                        if (texts.Any(t => t.Length > MaxTextLength))
                            return Json(400, new { text = new[] { "Text is too long." } });
                        var ignored = (bool?)data["remove_ignored"] == true ? RulesFor(data["ignore_document_ids"].Select(x => x.ToString())).ToList() : new List<Rule>();
                        return Json(200, new { results = texts.Select(t => FindErrors(t, ignored)).ToList() });
                    }
                case "POST /api/ignore-rules/":
                    {
                        var data = JObject.Parse(request);
                        var rule = new Rule
                        {
                            id = nextId++, user = me.Username, word = (string)data["word"] ?? "", code = (string)data["code"],
                            documents = data["documents"].Select(x => x.ToString()).ToList(), show_at_wordList = (bool?)data["show_at_wordList"] ?? false,
                            inWordList = query["add_to_wordlist"] == "true",
                        };
                        rules.Add(rule);
                        Touch(rule.documents);
                        return Json(201, rule);
                    }
                case "GET /api/ignore-rules/":
                    return Json(200, RulesFor(Ids(query["document_ids"])).Select(r => new { r.id, r.word, r.code, code_label = r.code, r.documents, r.show_at_wordList, r.user }));
                case "GET /api/words/":
                    return Json(200, RulesFor(Ids(query["document_ids"])).Where(r => r.inWordList).Select(r => new { r.id, r.word, r.documents, r.show_at_wordList, r.user }));
                case "DELETE /api/ignore-rules/":
                    {
                        var data = JObject.Parse(request);
                        var ids = data["id"].Select(x => (int)x).ToList();
                        var docs = data["document_ids"].Select(x => x.ToString()).ToList();
                        foreach (var rule in rules.Where(r => r.user == me.Username && ids.Contains(r.id)).ToList())
                        {
                            Touch(rule.documents);
                            rule.documents.RemoveAll(d => docs.Count == 0 || docs.Contains(d));
                            if (query["remove_from_wordlist"] == "true") rule.inWordList = false;
                            if (rule.documents.Count == 0) rules.Remove(rule);
                        }
                        return (204, "");
                    }
                case "PUT /api/ignore-rules/ID/":
                    {
                        var rule = rules.FirstOrDefault(r => r.user == me.Username && r.id == int.Parse(ruleMatch.Groups[1].Value));
                        if (rule == null)
                            return Json(404, new { detail = "Not found." });
                        var data = JObject.Parse(request);
                        Touch(rule.documents);
                        rule.word = (string)data["new_word"];
                        rule.documents = rule.documents.Except(data["old_document_ids"].Select(x => x.ToString())).Union(data["document_ids"].Select(x => x.ToString())).ToList();
                        Touch(rule.documents);
                        return Json(202, rule);
                    }
                case "POST /api/word_roots/":
                    return Json(200, Roots((string)JObject.Parse(request)["word"]));
                case "GET /api/ads/":
                    return Json(200, new object[0]);
                case "POST /api/ads-user/":
                case "POST /api/ads-user-click/":
                case "POST /api/favorite-suggestions/":
                case "POST /api/user-comments/":
                case "POST /api/user-comments-chrome/":
                case "POST /logs/logs/":
                    me.Posts.Add(new JObject { ["path"] = path, ["body"] = JToken.Parse(request) });
                    return Json(201, new { received = me.Posts.Count(p => (string)p["path"] == path) });
            }
            return Json(404, new { detail = "Not found." });
        }

        /// <summary>One error list for one text; errors that an ignore rule names, by word or by code, are left out.</summary>
        List<JObject> FindErrors(string text, List<Rule> ignored)
        {
            var errors = new List<JObject>();
            foreach (var check in Checks)
            {
                if (check.Base == "NUM" && !Regex.IsMatch(text, @"[\u0600-\u06FF]"))
                    continue;
                foreach (Match m in check.Pattern.Matches(text))
                {
                    if (ignored.Any(r => r.word == m.Value || r.code == check.Code))
                        continue;
                    string fix = check.Fix(m);
                    var suggestion = new JObject { ["Code"] = check.Code, ["Replace"] = fix, ["Label"] = fix, ["Level"] = check.Base };
                    errors.Add(new JObject
                    {
                        ["ID"] = nextId++, ["Start"] = m.Index, ["End"] = m.Index + m.Length, ["BadWord"] = m.Value, ["Word"] = m.Value,
                        ["Title"] = check.Title, ["Replace"] = fix, ["CorrectPhrase"] = fix, ["Code"] = check.Code,
                        ["Category"] = new JObject { ["id"] = Array.IndexOf(Checks, check) + 1, ["title"] = check.Title, ["base_category"] = check.Base, ["base_category_title"] = check.Title },
                        ["Suggestions"] = new JArray(suggestion), ["FirstSuggestion"] = suggestion,
                    });
                }
            }
            return errors;
        }

        /// <summary>The word and what is left of it without a common Persian prefix or suffix.</summary>
        static List<string> Roots(string word)
        {
            var roots = new List<string> { word };
            string stem = Regex.Replace(word, "^(ن?می)\u200C?", "");
            stem = Regex.Replace(stem, "\u200C?(ترین|تر|های|ها|ان|ات|ی)$", "");
            if (stem != word && stem.Length > 1) roots.Add(stem);
            return roots;
        }
    }
}
