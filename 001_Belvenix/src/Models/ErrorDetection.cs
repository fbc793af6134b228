/*
 * Checks a batch of texts from the document against the server's error service and turns the reply
 * into one sorted error list per text. Before sending, FetchErrorsSparrow swaps one letter for
 * another in documents set in a "B " font, and collapses each run of surrogate characters into a
 * single one-char symbol. It records where those edits happened and uses them on the reply to move
 * positions back onto the caller's original text. It also removes bell-character padding and
 * reshapes suggestions by error type. Server and connection outcomes go out through two static
 * events, and the total run time of each call is added to BelvenixAddin.AddinSpeeds.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Belvenix.Exceptions;
using Belvenix.Services;
using System.Threading.Tasks;
using Belvenix.Utils;
using Newtonsoft.Json;
using Belvenix.Properties;
using System.Diagnostics;
using NetOffice.WordApi;
using Belvenix.Singleton;
using NetOffice.WordApi.Enums;
using System.Linq;
using System.Net.Sockets;

namespace Belvenix.Models
{
    public class ErrorDetection
    {
        /// <summary>
        /// Raised with (true, 0) after any request that gets an HTTP response and is not handled
        /// earlier as a sign-out or an update. It is raised with (false, 1) for an unexpected
        /// failing status, and with (false, 2 to 7) for a transport failure.
        /// </summary>
        public delegate void ServerError(bool isConnected, int errCode);
        public static event ServerError ServerErrorHandle;

        /// <summary>
        /// Raised when the server answers with status 420. FetchErrorsSparrow then returns null.
        /// </summary>
        public delegate void ServerUpdate();
        public static event ServerUpdate ServerUpdateHandle;
        private string uniquePanelId;
        private Document curDoc;

        public string Text { get; set; }

        /// <summary>
        /// During post-processing, any error whose BadWord contains more than one character from
        /// this list is dropped from the results.
        /// </summary>
        private List<char> erabList = new List<char> { 'ً', 'ٌ', 'ٍ', 'َ', 'ُ', 'ِ', 'ّ', 'ْ', 'ٓ', 'ٔ', 'ٕ', 'ٖ', 'ٗ', '٘', 'ٙ', 'ٚ', 'ٛ', 'ٜ', 'ٝ', 'ٞ', 'ٟ', '٠', 'ۖ' };


        private static SingletonNetwork httpClient = SingletonNetwork.Instance;

        /// <summary>
        /// The panel id must already have an entry in SingletonGlobal.DicsTaskPane. The document
        /// captured here is the one IsDocWithBFont inspects later.
        /// </summary>
        public ErrorDetection(string uniquePanelIdInit)
        {
            uniquePanelId = uniquePanelIdInit;
            curDoc = SingletonGlobal.DicsTaskPane[uniquePanelId].CurDocInfo.Document;
        }


        /// <summary>
        /// Returns null when the add-in is off, on sign-out, on the update signal, on a transport
        /// failure or on any unhandled exception. It returns an empty outer list when textList is
        /// null or empty. Otherwise the result holds one inner list per text, sorted by Start, and
        /// every element of textList is overwritten with its rewritten text.
        /// </summary>
        public async Task<List<List<Error>>> FetchErrorsSparrow(List<string> textList)
        {
            string responseString = "";
            List<List<Error>> errorList = new List<List<Error>>();

            List<List<int>> hamzeIndexesList = new List<List<int>>(); // To hold hamze indexes for each text item

            List<List<TextChangeInfo>> emojiIndexesList = new List<List<TextChangeInfo>>();
            Stopwatch stopWatch = Stopwatch.StartNew();
            int debugLevel = 0;
            // Matches one surrogate, optionally followed by more surrogates, each of which may be
            // preceded by a zero-width joiner. For example, two surrogate pairs joined by a joiner
            // form one 5-char match.
            Regex emojiRegex = new Regex(@"(\p{Cs}(\u200D?\p{Cs})*)", RegexOptions.Compiled);
            try
            {
                // This return and all later ones still pass through the finally block, so the
                // timing is recorded even then.
                if (BelvenixAddin.FlagBelvenixOff)
                    return null;
                if (textList == null || textList.Count == 0)
                    return errorList;
                // A single empty text gets one empty result without any server call.
                if (textList.Count == 1 && textList[0].Length == 0)
                {
                    errorList.Add(new List<Error>());
                    return errorList;
                }
                // The font check runs once for the whole document, not once per text.
                bool isDocWithBFont = IsDocWithBFont();
                for (int i = 0; i < textList.Count; i++)
                {
                    string text = textList[i];
                    string newText = text;


                    List<int> hamzeIndexes = new List<int>();
                    if (isDocWithBFont)
                    {

                        // Positions are collected from the unchanged text. Both letters are one
                        // char long, so the replacement below shifts no later position.
                        int indexHamze = -1;
                        while (true)
                        {
                            indexHamze = text.IndexOf("ة", indexHamze + 1);
                            if (indexHamze == -1)
                                break;
                            hamzeIndexes.Add(indexHamze);
                        }
                        newText = text.Replace("ة", "ۀ");
                    }

                    hamzeIndexesList.Add(hamzeIndexes);
                    text = newText;
                    debugLevel = 1;
                    List<TextChangeInfo> emojiIndexes = new List<TextChangeInfo>();
                    // The symbol is one char long, so each match shrinks the text by its length
                    // minus one. A 2-char surrogate pair stores LengthDifference 1, and the 5-char
                    // joined match stores 4. Index is the match's position in the pre-replacement
                    // text.
                    string replacement = "❤";
                    text = emojiRegex.Replace(text, match =>
                    {
                        int lenghtDifference = match.Length - replacement.Length;
                        emojiIndexes.Add(new TextChangeInfo
                        {
                            Index = match.Index,
                            LengthDifference = lenghtDifference
                        });
                        return replacement;
                    });
                    // The offset loop further down stops at the first emoji that is not before the
                    // error, so it needs this ascending order.
                    emojiIndexes = emojiIndexes.OrderBy(x => x.Index).ToList();
                    emojiIndexesList.Add(emojiIndexes);
                    textList[i] = text;

                }
                debugLevel = 2;
                List<int> ignore_doc_ids = new List<int>();


                // Sent as dictionary_type in the request body.
                List<string> noProcess = new List<string> { "MOSAVAB" };
                int docID = SingletonGlobal.DicsTaskPane[uniquePanelId].ActiveDocID;
                // A non-positive document id ends the check, signs the user out and returns null
                // before any request is made.
                if (docID <= 0)
                {
                    ServiceAddInReporter.Instance.makeLog($"ErrorDetection:FetchErrorsSparrow:NegativeDocID:{docID} ", new HttpResponseException(responseString));
                    SingletonUser.Instance.Signout();

                    return null;
                }
                // Both the active document id and 0 are sent as document ids to ignore.
                ignore_doc_ids.Add(docID);
                ignore_doc_ids.Add(0);

                debugLevel = 3;
                var finalObject = new { text = textList, document = docID, suggestion_codes = (List<string>)null, base_categories = (List<string>)null, addinVersion = ProjectUtils.AppVersion, ignore_document_ids = ignore_doc_ids, dictionary_type = noProcess, remove_ignored = true, involver_paragraph = false };



                debugLevel = 4;

                Stopwatch stopWatch1 = Stopwatch.StartNew();

                bool flagUnsuccess = false;
                try
                {
                    // The anonymous object is serialized as the JSON body. Its property names must
                    // stay exactly as they are, because they become the request's field names.
                    var response = await httpClient.Post("/api/get-errors-batch/", finalObject, true);

                    responseString = await response.Content.ReadAsStringAsync();
                    debugLevel = 5;

                    stopWatch1.Stop();
                    int miliSpeed = (int)stopWatch1.ElapsedMilliseconds;

                    if ((int)response.StatusCode == 420)
                    {
                        ServerUpdateHandle();
                        return null;
                    }

                    if (!response.IsSuccessStatusCode)
                    {
                        // A 401, or a 400 whose body says the document_id does not exist, counts
                        // as an invalid session. It is logged with the old user id, the user is
                        // signed out and null is returned.
                        if (response.StatusCode == HttpStatusCode.Unauthorized || (response.StatusCode == HttpStatusCode.BadRequest && responseString.Contains("document_id") && responseString.Contains("does not exist")))
                        {
                            string oldUserID = " -ID:" + SingletonUser.Instance.ID;
                            ServiceAddInReporter.Instance.makeLog($"ErrorDetection:FetchErrorsSparrow:Signout:{(int)response.StatusCode}:DocID:{docID}", new HttpResponseException(responseString + oldUserID), "", "", true);
                            SingletonUser.Instance.Signout();
                            return null;
                        }
                        else if (response.StatusCode == HttpStatusCode.InternalServerError || (response.StatusCode == HttpStatusCode.BadRequest && responseString.Contains("Text is too long")))
                        {
                            if (response.StatusCode == HttpStatusCode.InternalServerError)
                                ServiceAddInReporter.Instance.makeLog("ErrorDetection:FetchErrorsSparrow:StatusCode_500", new HttpResponseException(responseString), "", "", true);
                            else
                                ServiceAddInReporter.Instance.makeLog($"ErrorDetection:FetchErrorsSparrow:ServerError:{(int)response.StatusCode}", new HttpResponseException(responseString), "", "", true);

                            flagUnsuccess = true;
                        }
                        else
                        {
                            // Any other failing status reports code 1 to listeners before the
                            // exception is thrown.
                            ServerErrorHandle(false, 1);
                            ServiceAddInReporter.Instance.makeLog($"ErrorDetection:FetchErrorsSparrow:ServerError:{(int)response.StatusCode}:DocID:{docID}", new HttpResponseException(responseString), "", "", true);
                            throw new HttpResponseException("");
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // The code comes from the inner exception. A WebException maps by status: 2
                    // for connect failure, 3 for closed connection, 4 for timeout and 5 for
                    // anything else. A SocketException maps to 6, and any other inner exception
                    // maps to 7.
                    int errCode;

                    if (ex.InnerException is WebException webEx)
                    {
                        switch (webEx.Status)
                        {
                            case WebExceptionStatus.ConnectFailure:
                                errCode = 2;
                                break;

                            case WebExceptionStatus.ConnectionClosed:
                                errCode = 3;
                                break;

                            case WebExceptionStatus.Timeout:
                                errCode = 4;
                                break;

                            default:
                                errCode = 5;
                                break;
                        }
                    }

                    else if (ex.InnerException is SocketException socketEx)
                    {
                        errCode = 6;
                    }
                    else
                    {
                        errCode = 7;
                    }

                    ServiceAddInReporter.Instance.makeLog($"ErrorDetection:FetchErrorsSparrow:HttpRequestException:errCode: {errCode} ", ex, "", "", true);
                    ServerErrorHandle(false, errCode);
                    return null;
                }
                debugLevel = 6;
                ServerErrorHandle(true, 0);


                // The reply may carry a trailing client_log marker object, either as the whole
                // array or after a comma. Its true form turns client logging on, and its absence
                // turns it off. All four forms are stripped next, so that only the results JSON is
                // deserialized.
                if (responseString.Contains("[{\"client_log\":true}]") || (responseString.Contains(",{\"client_log\":true}")))
                    BelvenixAddin.FlagIsOnSendLog = true;
                else
                    BelvenixAddin.FlagIsOnSendLog = false;
                responseString = responseString.Replace("[{\"client_log\":true}]", "");
                responseString = responseString.Replace("[{\"client_log\":false}]", "");
                responseString = responseString.Replace(",{\"client_log\":true}", "");
                responseString = responseString.Replace(",{\"client_log\":false}", "");
                if (responseString == "" || flagUnsuccess)
                {
                    for (int i = 0; i < textList.Count; i++)
                        errorList.Add(new List<Error>());
                    return errorList;
                }

                debugLevel = 7;
                // The results are matched to the input texts by position. The emoji and hamze
                // lists built earlier are looked up with the same index.
                RootObject result = (RootObject)JsonConvert.DeserializeObject(responseString, typeof(RootObject));

                List<List<Error>> textErrorsList = result.results;

                for (int tempResCounter = 0; tempResCounter < textErrorsList.Count; tempResCounter++)
                {
                    List<Error> tempRes = textErrorsList[tempResCounter];
                    debugLevel = 8;
                    var emojiIndexes = emojiIndexesList[tempResCounter];
                    var hamzeIndexes = hamzeIndexesList[tempResCounter];

                    bool hasEmoji = emojiIndexes.Count > 0;
                    for (int errCounter = 0; errCounter < tempRes.Count; errCounter++)
                    {
                        int countErab = 0;
                        // The bell-character padding is trimmed before BadWord is read, so the
                        // diacritic count below sees the trimmed word.
                        RemoveUnknownChar(tempRes[errCounter]);
                        string tempWord = tempRes[errCounter].BadWord;
                        try
                        {
                            tempRes[errCounter].ErrorHilightType = tempRes[errCounter].GetErrorType();
                            if (tempRes[errCounter].Type == ErrorType.MSVB)
                                tempRes[errCounter].FirstSuggestion.Level = "MSV";
                            // For example, a word with two list characters is removed. errCounter
                            // is then stepped back, so that the next error, which has shifted into
                            // this slot, is not skipped.
                            countErab = tempWord.Count(w => erabList.Any(x => x == w));
                            if (countErab > 1)
                            {
                                tempRes.RemoveAt(errCounter);
                                errCounter--;
                                continue;
                            }
                            else if (hasEmoji)
                            {
                                // Start is in the rewritten text, while emoji.Index is in the
                                // original. Subtracting the differences already summed turns each
                                // emoji position into rewritten coordinates. For example, with
                                // "ab" followed by an emoji and then "c", the rewritten "c" is at
                                // 3. Since 3 > 2, one is added and Start becomes 4. An error
                                // starting exactly at an emoji is not shifted.
                                int totalOffset = 0;
                                foreach (var emoji in emojiIndexes)
                                {
                                    if (tempRes[errCounter].Start > emoji.Index - totalOffset)
                                        totalOffset += emoji.LengthDifference;
                                    else
                                        break;
                                }

                                if (totalOffset > 0)
                                {
                                    tempRes[errCounter].Start += totalOffset;
                                    tempRes[errCounter].End += totalOffset;
                                }
                            }
                            // For number errors, the first suggestion's label shows the corrected
                            // phrase.
                            if (tempRes[errCounter].Type == ErrorType.NUM)
                            {
                                if (tempRes[errCounter].Suggestions.Count > 0)
                                    tempRes[errCounter].Suggestions[0].Label = tempRes[errCounter].CorrectPhrase;
                            }
                        }
                        catch (Exception ex)
                        {
                            ServiceAddInReporter.Instance.makeLog("ErrorDetection:FetchErrorsSparrow:Middle", ex);
                        }
                        debugLevel = 9;
                        // This runs after the emoji shift, so heIndex plus Start is a position in
                        // the original text and can be compared with the collected positions. For
                        // example, if a letter was swapped at 12 and Start is 10, a substitute at
                        // BadWord index 2 is turned back into the original letter.
                        if (isDocWithBFont && hamzeIndexes.Count > 0)
                        {

                            int heIndex = (tempRes[errCounter].BadWord).IndexOf("ۀ");
                            while (heIndex >= 0)
                            {
                                bool flag = hamzeIndexes.Any(x => x == (heIndex + tempRes[errCounter].Start));
                                if (flag)
                                {
                                    tempRes[errCounter].BadWord = tempRes[errCounter].BadWord.Remove(heIndex, 1);
                                    tempRes[errCounter].BadWord = tempRes[errCounter].BadWord.Insert(heIndex, "ة");
                                }
                                heIndex = tempRes[errCounter].BadWord.IndexOf("ۀ", heIndex + 1);
                            }
                        }
                        debugLevel = 10;
                        // For this type, each tooltip takes the label text before the first "--",
                        // and the label is then replaced by the suggestion's Replace text.
                        if (tempRes[errCounter].Type == ErrorType.MSVB)
                        {
                            for (int j = 0; j < tempRes[errCounter].Suggestions.Count; j++)
                            {
                                string[] spearator = { "--" };

                                tempRes[errCounter].Suggestions[j].Tooltip = tempRes[errCounter].Suggestions[j].Label.Split(spearator, StringSplitOptions.None)[0];
                                tempRes[errCounter].Suggestions[j].Label = tempRes[errCounter].Suggestions[j].Replace;
                            }

                        }
                        debugLevel = 11;
                    }
                    errorList.Add(tempRes.OrderBy(e => e.Start).ToList());
                }
                debugLevel = 12;
                return errorList;
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("ErrorDetection:FetchErrorsSparrow:All", ex, "", $"DebugLevel:{debugLevel}");
                return null;
            }
            finally
            {
                // The elapsed time is recorded only when it is at least one millisecond.
                stopWatch.Stop();
                int miliSpeed = (int)stopWatch.ElapsedMilliseconds;
                if (miliSpeed > 0)
                    BelvenixAddin.AddinSpeeds.Add(miliSpeed.ToString());

            }
        }


        /// <summary>
        /// Returns true if the whole content reports a font name starting with "B ", or if any of
        /// the first 100 words does. Word objects are read on the panel's dispatcher thread, and
        /// each COM wrapper is disposed. Any exception is logged and the method returns false.
        /// </summary>
        private bool IsDocWithBFont()
        {
            bool hasfont = false;
            try
            {
                SingletonGlobal.DicsTaskPane[uniquePanelId].MainPanel.Dispatcher.Invoke(
                new Action(() =>
                {
                    using (var rng = curDoc.Content)
                    using (var font = rng.Font)
                    {
                        hasfont = font.Name.StartsWith("B ");
                        if (!hasfont)
                        {
                            using (var words = rng.Words)
                            {
                                hasfont = words.Take(100).Any(x => { using (var f = x.Font) { return f.Name.StartsWith("B "); } });
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                ServiceAddInReporter.Instance.makeLog("ErrorDetection:IsDocWithBFont", ex);
            }
            return hasfont;
        }

        /// <summary>
        /// Strips leading and trailing bell characters from BadWord, but never reduces it below one
        /// char, and moves Start and End inward by the same counts. For example, BadWord "\aword\a"
        /// with Start 10 and End 16 becomes "word" with Start 11 and End 15. A suggestion "\afix\a"
        /// then becomes "fix". If any suggestion has fewer leading or trailing bells than were
        /// stripped, nothing is changed. Exceptions are swallowed.
        /// </summary>
        public void RemoveUnknownChar(Error err)
        {
            if (!err.BadWord.StartsWith("\a") && !err.BadWord.EndsWith("\a"))
                return;
            try
            {
                int charNumAtStart = 0, charNumAtEnd = 0;
                string tempWord = err.BadWord;
                while (tempWord.StartsWith("\a") && tempWord.Length > 1)
                {
                    tempWord = tempWord.Substring(1);
                    charNumAtStart++;
                }

                while (tempWord.EndsWith("\a") && tempWord.Length > 1)
                {
                    tempWord = tempWord.Substring(0, tempWord.Length - 1);//remove Last Character
                    charNumAtEnd++;
                }

                // All suggestions are checked first, so the error is either trimmed everywhere or
                // left untouched.
                foreach (var curSug in err.Suggestions)
                {
                    string tempLabel = curSug.Replace;

                    int charNumAtStart2 = 0;
                    for (int i = 0; i < tempLabel.Length; i++)
                    {
                        if (tempLabel[i] == '\a')
                            charNumAtStart2++;
                        else
                            break;
                    }
                    if (charNumAtStart2 < charNumAtStart) return;
                    int charNumAtEnd2 = 0;
                    for (int i = tempLabel.Length - 1; i >= 0; i--)
                    {
                        if (tempLabel[i] == '\a')
                            charNumAtEnd2++;
                        else
                            break;
                    }
                    if (charNumAtEnd2 < charNumAtEnd) return;
                }

                err.BadWord = tempWord;
                err.Start += charNumAtStart;
                err.End -= charNumAtEnd;

                foreach (var curSug in err.Suggestions)
                {
                    string tempLabel = curSug.Replace;
                    // The earlier check guarantees that these counts fit within each Replace
                    // string.
                    tempLabel = tempLabel.Substring(charNumAtStart);
                    tempLabel = tempLabel.Substring(0, tempLabel.Length - charNumAtEnd);
                    curSug.Replace = tempLabel;
                }
            }
            catch
            {

            }

        }
    }

    /// <summary>
    /// Records one collapsed surrogate run: its index in the text before the replacement, and how
    /// many chars shorter the text became.
    /// </summary>
    public class TextChangeInfo
    {
        public int Index { get; set; }
        public int LengthDifference { get; set; }
    }
    /// <summary>
    /// Deserialization target for the reply, holding one error list per submitted text.
    /// </summary>
    public class RootObject
    {
        public List<List<Error>> results { get; set; }
    }
}
