/*
 * Sends a proofreading document's ignore rules to the checking server, edits and removes them
 * there, and reads back its ignored words, dictionary words and word roots. Every method goes
 * through the one shared SingletonNetwork client, reads the response body as a string, and treats
 * a non-success status as a failure. Failures are logged through ServiceAddInReporter and never
 * reach the caller as exceptions. Status-returning methods report a failure as
 * HttpStatusCode.NotImplemented, and list-returning methods report it as null. The ignore-rule
 * list also gets a display string for each entry, built here from the word or its code label.
 */
using Newtonsoft.Json;
using Belvenix.Exceptions;
using Belvenix.Panels;
using Belvenix.Services;
using Belvenix.Singleton;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Belvenix.Models
{
    /// <summary>
    /// Holds no instance state, so any instance can be used and calls need no particular order.
    /// </summary>
    public class IgnoreUtils
    {
        /// <summary>
        /// Shared by all instances; request paths are passed relative to whatever base address this
        /// client holds.
        /// </summary>
        private static SingletonNetwork httpClient = SingletonNetwork.Instance;

        public IgnoreUtils() { }
        /// <summary>
        /// Returns the server's status code, including non-success codes, or NotImplemented when an
        /// exception is caught. A null word_code throws at the showAtWordList line before the try
        /// block, so that exception reaches the caller without being logged.
        /// </summary>
        public async Task<HttpStatusCode> AddToIgnoreList(string ignoredWord,
            string word_code, string strDocID, List<string> afterWords, List<string> beforeWords)
        {
            // BlankToSpace
            string responseString = "";
            // A lone space becomes "Space" and two zero-width non-joiners become "NSpace"; any
            // other blank text is sent unchanged.
            if (ignoredWord == " ")
                ignoredWord = "Space";
            else if (ignoredWord == "\u200C\u200C")
                ignoredWord = "NSpace";

            // The body always carries exactly one document id, wrapped in a list.
            List<string> docIDs = new List<string>();
            docIDs.Add(strDocID);

            // Null context lists are replaced with empty ones so the body sends [] instead of
            // null.
            beforeWords = beforeWords == null ? new List<string>() : beforeWords;
            afterWords = afterWords == null ? new List<string>() : afterWords;
            // This test ignores case, e.g. "SC5_1" or "msv2" gives true and "PUV3" gives false.
            bool showAtWordList = word_code.ToLower().Contains("sc") || word_code.ToLower().Contains("msv");

            // Sends the word itself with no code.
            var dataSC = new
            {
                documents = docIDs,
                word = ignoredWord,
                show_at_wordList = showAtWordList,
                pre_tokens = beforeWords,
                next_tokens = afterWords
            };
            // Sends the code with no word.
            var dataOther = new
            {
                code = word_code,
                documents = docIDs,
                pre_tokens = beforeWords,
                next_tokens = afterWords,
                show_at_wordList = showAtWordList
            };

            try
            {
                HttpResponseMessage response;
                // This test is case-sensitive, so a lowercase "sc5_1" takes the else branch even
                // though showAtWordList above is true for it.
                if (word_code.Contains("SC") || word_code.Contains("MSV"))
                {
                    // For example, "SCX2" or "sc5_1" gives add_to_wordlist=true, while "SC0_11"
                    // and "MSV1" give false.
                    bool addToWordlist = word_code.ToLower().StartsWith("sc5") || word_code.ToLower().StartsWith("scx");
                    response = await httpClient.Post("/api/ignore-rules/?add_to_wordlist=" + addToWordlist.ToString().ToLower(), dataSC, true);
                }
                else
                {
                    response = await httpClient.Post("/api/ignore-rules/?add_to_wordlist=false", dataOther, true);
                }

                responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    return response.StatusCode;
                }

                return response.StatusCode;
            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:AddToIgnoreList", e, "", "", false);
                // NotImplemented stands for any caught exception, not for a status sent by the
                // server.
                return HttpStatusCode.NotImplemented;
            }
        }

        /// <summary>
        /// Sends the rule ids and document ids as the body of a DELETE request. A non-success
        /// status is turned into HttpResponseException and caught below, so callers only ever see a
        /// success code or NotImplemented.
        /// </summary>
        public async Task<HttpStatusCode> RemoveFromIgnoreList(List<int> IgnoredWordIDs, List<string> docIDs, bool removeFromWordlist)
        {

            try
            {
                var data = new { id = IgnoredWordIDs, document_ids = docIDs };
                HttpResponseMessage response;
                try
                {
                    response = await httpClient.Delete("api/ignore-rules/?remove_from_wordlist=" + removeFromWordlist.ToString().ToLower(), data, true);
                }
                catch (HttpRequestException e)
                {
                    // A transport failure is logged here and again by the outer catch under the
                    // ":All" label.
                    ServiceAddInReporter.Instance.makeLog("User:RemoveFromIgnoredWordsList", e, "", "", false);
                    throw e;
                }

                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return response.StatusCode;
                }
                return response.StatusCode;
            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:RemoveFromIgnoredWordsList:All", e, "", "", false);
                return HttpStatusCode.NotImplemented;
            }
        }

        /// <summary>
        /// Sends a PUT to the rule's own path, e.g. WordID 42 gives "/api/ignore-rules/42/". The
        /// body carries the new word with the new and old document id lists, and update_wordlist is
        /// always true.
        /// </summary>
        public async Task<HttpStatusCode> EditIgnoreList
            (string WordText, int WordID, List<string> DocID, List<string> oldDocID)
        {
            try
            {
                var data = new { new_word = WordText, document_ids = DocID, old_document_ids = oldDocID, update_wordlist = true };
                HttpResponseMessage response;
                try
                {
                    response = await httpClient.Put(string.Format("/api/ignore-rules/{0}/", WordID), data, true);
                }
                catch (HttpRequestException e)
                {
                    ServiceAddInReporter.Instance.makeLog("User:EditIgnoreList", e, "", "", false);
                    throw e;
                }

                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }
                return response.StatusCode;
            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:EditIgnoreList:All", e, "", "", false);
                return HttpStatusCode.NotImplemented;
            }
        }

        /// <summary>
        /// Returns the deserialized word list, or null after any failure; an empty JSON array gives
        /// an empty list, not null.
        /// </summary>
        public async Task<List<N_IgnoredWords>> FetchWords(string strDocID)
        {
            try
            {
                List<N_IgnoredWords> GETResponse = new List<N_IgnoredWords>();
                HttpResponseMessage response;
                try
                {
                    // ",0" is always appended, e.g. "abc" becomes "document_ids=abc,0".
                    response = await httpClient.GetAsync("/api/words/?document_ids=" + strDocID + ",0");
                }
                catch (HttpRequestException e)
                {
                    ServiceAddInReporter.Instance.makeLog("User:FetchDictionary", e, "", "", false);
                    throw e;
                }

                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }

                // A body of "null" deserializes to null, which is returned as is.
                GETResponse = (List<N_IgnoredWords>)JsonConvert.DeserializeObject(responseString, typeof(List<N_IgnoredWords>));

                return GETResponse;

            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:FetchDictionary", e, "", "", false);
                return null;
            }
        }

        /// <summary>
        /// Same request flow as FetchWords, against the ignore-rule endpoint with the same ",0"
        /// suffix, then fills showString on each entry.
        /// </summary>
        public async Task<List<N_IgnoredWords>> FetchIgnores(string strDocID)
        {
            try
            {
                List<N_IgnoredWords> GETResponse = new List<N_IgnoredWords>();
                HttpResponseMessage response;
                try
                {
                    response = await httpClient.GetAsync("/api/ignore-rules/?document_ids=" + strDocID + ",0");
                }
                catch (HttpRequestException e)
                {
                    ServiceAddInReporter.Instance.makeLog("User:FetchIgnores", e, "", "", false);
                    throw e;
                }

                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }

                GETResponse = (List<N_IgnoredWords>)JsonConvert.DeserializeObject(responseString, typeof(List<N_IgnoredWords>));

                // Words longer than one character are shown as they are. Single characters and
                // empty words get a generated label; a null word throws here, and the whole call
                // returns null.
                for (int i = 0; i < GETResponse.Count; i++)
                {
                    if (GETResponse[i].word.Length > 1)
                    {
                        GETResponse[i].showString = GETResponse[i].word;
                    }
                    else
                    {
                        // Matches letters in U+0621–U+0655, the separately listed Persian letters
                        // and the zero-width non-joiner. A new Regex is built on each pass.
                        Regex re = new Regex(@"[\u0621-\u0655\u067E\u0686\u0698\u06AF\u06CC\u06A9\u200C]");
                        Match m = re.Match(GETResponse[i].word);
                        // For example, a single Persian letter takes this branch, while "." or an
                        // empty word falls through to code_label.
                        if (m.Success)
                        {
                            GETResponse[i].showString = " خطای تک حرف " + GETResponse[i].word;
                        }
                        else
                        {
                            GETResponse[i].showString = " خطای " + GETResponse[i].code_label;
                        }
                    }
                }
                return GETResponse;
            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:FetchIgnores", e, "", "", false);
                return null;
            }
        }

        /// <summary>
        /// POSTs the word and returns its roots as a list. A "null" body makes ToList throw, and
        /// that exception, like any other, ends in a null result.
        /// </summary>
        public async Task<List<string>> FetchRootsOfWord(string word)
        {
            try
            {
                var data = new { word = word };
                HttpResponseMessage response;
                try
                {
                    response = await httpClient.Post("/api/word_roots/", data, true);
                }
                catch (HttpRequestException e)
                {
                    ServiceAddInReporter.Instance.makeLog("User:FetchRootsOfWord", e, "", "", false);
                    throw e;
                }

                string responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpResponseException(responseString);
                }

                var rootsList = (ObservableCollection<string>)JsonConvert.DeserializeObject(responseString, typeof(ObservableCollection<string>));

                return rootsList.ToList();
            }
            catch (Exception e)
            {
                ServiceAddInReporter.Instance.makeLog("User:FetchRootsOfWord:All", e, "", "", false);
                return null;
            }
        }
    }
}
