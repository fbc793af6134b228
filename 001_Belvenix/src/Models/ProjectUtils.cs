/*
 * Collects static helpers for text positions, display scaling, window handles and error handling.
 * The word scanners take a text and a position and return either three whitespace-separated words
 * as a list, or a span of up to three words with the index where that span ends or starts, so a
 * caller can cut or replace that range. Normalize maps Arabic presentation-form glyphs to base
 * letters one character for one, which keeps those indices valid on the normalized text. Display
 * scaling is cached in one shared static field that GScale fills lazily and GResetScale or
 * GetCurScale overwrite. The remaining helpers name window messages, look up a Word window handle,
 * compress bytes with GZip, and run delegates behind exception guards.
 */
using NetOffice.WordApi;
using Newtonsoft.Json;
using Belvenix.GraphicEngine;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Linq;


namespace Belvenix.Models {
	/// <summary>
	/// Every field and method of the class itself is static, so sflScale and snUniqInc are shared
	/// by all callers in the process.
	/// </summary>
	public class ProjectUtils {
        /// <summary>
        /// Only GetCurScale calls this import; GResetScale goes through NWinApi instead.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// Called by getScalingFactor on a screen device context, with the DeviceCap indices below.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Cached display scale; null until GScale, GResetScale or GetCurScale first sets it, after
        /// which GScale returns the stored value without reading the display again.
        /// </summary>
        private static float? sflScale = null;
        /// <summary>
        /// Resolved once on first access through _version; later reads return the same string.
        /// </summary>
        public static string AppVersion => _version.Value;
        /// <summary>
        /// Rolling counter mixed into GetUniqId so that ids made within the same tick still differ.
        /// </summary>
        private static int snUniqInc = 0;

        /// <summary>
        /// Index values passed to GetDeviceCaps; each names the device capability that call reads.
        /// </summary>
        public enum DeviceCap : int {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
            LOGPIXELSY = 90
        }

        /// <summary>
        /// This two fucntion: <get wordsInFront is effectively wordsBehind> 
        /// Extracts the next three words (words -> non-white-space characters)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="textLen"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>

        public static (string text, int index) GetAfterWords(string text, int index,
         int textLen = 0, int maxLength = int.MaxValue) {

            // Starts at index + textLen, so the scan begins right after a selection of textLen
            // characters, and walks forward over up to three words separated by splitterChars. The
            // returned text runs from that start to the end of the last accepted word, including
            // the separators between words, and the returned index is that end. Example: "ab  cd
            // ef gh" with index 0 and textLen 0 gives ("ab  cd ef", 9).
            try {
                // Null or empty text yields an empty span at 0, not at index.
                if (string.IsNullOrEmpty(text)) return (string.Empty, 0);

                var finiteIndex = index + textLen;
                // A start at or past the end yields an empty span pinned to text.Length, so
                // callers still get a usable end index.
                if (finiteIndex >= text.Length) return (string.Empty, text.Length);

                var curIndex = finiteIndex;
                int wordFoundCount = 0;
                // Stays at the start if no word fits, so the result is then an empty string at
                // finiteIndex.
                var newIndex = finiteIndex;

                while (curIndex < text.Length && wordFoundCount < 3) {
                    // If the start itself is a splitter, wordEnd equals curIndex and an empty word
                    // is counted; with " ab cd" from 0 the three counted words end at 0, 3 and 6.
                    // A negative start makes IndexOfAny throw, which the catch turns into (null,
                    // -1).
                    var splitterIndex = text.IndexOfAny(splitterChars, curIndex);
                    var wordEnd = splitterIndex == -1 ? text.Length : splitterIndex;
                    // A word that would push the span past maxLength is dropped whole rather than
                    // cut, and scanning stops; if the first word is already too long the span
                    // stays empty.
                    if (wordEnd - finiteIndex > maxLength) {
                        break;
                    }
                    wordFoundCount++;
                    newIndex = wordEnd;
                    if (splitterIndex == -1) break;                 // No more splitters to find
                    // Runs of separators between words therefore end up inside the returned text
                    // but never count as words.
                    curIndex = splitterIndex + 1;
                    // Skip repeated splitters for the next search
                    while (curIndex < text.Length && splitterChars.Contains(text[curIndex])) curIndex++;
                }

                // Cut from the fixed start, so leading separators that were counted as an empty
                // word are kept in the result.
                var normalWrd = text.Substring(finiteIndex, newIndex - finiteIndex);
                return (normalWrd, newIndex);
            }
            catch {
                // Any exception is reported as (null, -1) instead of being thrown; callers must
                // check for a null text before using it.
                return (null, -1);
            }
        }

        /// <summary>
        /// This two fucntion:  <GetWordsInFront is effectively  wordsAfter>
        /// Extracts the next three words (words -> non-white-sapce characters)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="textLen"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static (string text, int index) GetAfterWords(StringBuilder text, int index,
            int textLen = 0, int maxLength = int.MaxValue) {
            // Same scan as the string overload, with the same three-word limit, maxLength rule and
            // return values, but it reads the builder in place and only copies the final range
            // out.
            try {
                // A null or empty builder gives an empty span at 0.
                if (text == null || text.Length == 0) return (string.Empty, 0);

                var finiteIndex = index + textLen;
                // A start at or past the end gives an empty span at text.Length.
                if (finiteIndex >= text.Length) return (string.Empty, text.Length);

                var curIndex = finiteIndex;
                int wordFoundCount = 0;
                var newIndex = finiteIndex;

                while (curIndex < text.Length && wordFoundCount < 3) {
                    // StringBuilder doesn't have IndexOfAny, so we implement it manually
                    var splitterIndex = -1;
                    // Linear forward search for the first splitter at or after curIndex;
                    // splitterIndex stays -1 when the rest of the text has none, which makes the
                    // last word run to the end.
                    for (var i = curIndex; i < text.Length; i++) {
                        if (splitterChars.Contains(text[i])) {
                            splitterIndex = i;
                            break;
                        }
                    }

                    var wordEnd = splitterIndex == -1 ? text.Length : splitterIndex;
                    // Same rule as the string overload: the whole word is dropped if the span
                    // would exceed maxLength.
                    if (wordEnd - finiteIndex > maxLength) {
                        break;
                    }
                    wordFoundCount++;
                    newIndex = wordEnd;
                    if (splitterIndex == -1) break; // No more splitters to find
                    curIndex = splitterIndex + 1;
                    // Skip repeated splitters for the next search
                    while (curIndex < text.Length && splitterChars.Contains(text[curIndex])) curIndex++;
                }

                // ToString(start, length) copies only the chosen range; with a negative start this
                // or the scan throws and the catch returns (null, -1).
                var normalWrd = text.ToString(finiteIndex, newIndex - finiteIndex);
                return (normalWrd, newIndex);
            }
            catch {
                return (null, -1);
            }
        }
		/// <summary>
		/// Always returns exactly three entries, filling any word that is not found with the
		/// literal "NAN". Scanning begins one character after startIndex, so the character at
		/// startIndex is skipped; if that lands inside a word only its remainder is taken, e.g.
		/// "abc def" with startIndex 0 gives ["bc", "def", "NAN"]. Words are split on
		/// char.IsWhiteSpace, which covers more characters than splitterChars.
		/// </summary>
		public static List<string> GetNextThreeWords(string text, int startIndex)
		{
			var words = new List<string>();
			// With startIndex -1 scanning starts at the first character.
			var currentIndex = startIndex + 1;

			for (int i = 0; i < 3; i++)
			{
				try
				{
					var wordStart = currentIndex;
					// رد کردن فضاهای خالی
					while (wordStart < text.Length && char.IsWhiteSpace(text[wordStart])) wordStart++;
					// Once the end is reached currentIndex no longer moves, so every remaining
					// slot also gets "NAN".
					if (wordStart >= text.Length)
					{
						words.Add("NAN");
						continue;
					}
					var wordEnd = wordStart;
					// استخراج کلمه تا فضای خالی یا پایان متن
					while (wordEnd < text.Length && !char.IsWhiteSpace(text[wordEnd])) wordEnd++;
					// Example: "a bb ccc" with startIndex 0 starts at 1, skips the space and takes
					// "bb", then "ccc", then reaches the end and adds "NAN".
					words.Add(text.Substring(wordStart, wordEnd - wordStart));
					// The next search begins at the whitespace that ended this word.
					currentIndex = wordEnd;
				}
				catch
				{
					// Null text or a startIndex below -1 lands here; since currentIndex is
					// unchanged, the later iterations fail the same way and also add "NAN".
					words.Add("NAN");
				}
			}

			return words;
		}

		/// <summary>
		/// Mirrors GetNextThreeWords backward: returns exactly three entries, nearest word first,
		/// with "NAN" for any word not found. The character at startIndex is left out of the scan,
		/// and a word that startIndex cuts through yields only its part before startIndex. Example:
		/// "aa bb cc" with startIndex 8 gives ["cc", "bb", "aa"].
		/// </summary>
		public static List<string> GetPrevThreeWords(string text, int startIndex)
		{
			var words = new List<string>();
			var currentIndex = startIndex;

			for (int i = 0; i < 3; i++)
			{
				try
				{
					// Starts one left of currentIndex, so startIndex may equal text.Length; a
					// larger startIndex makes text[wordEnd] throw and every slot becomes "NAN".
					var wordEnd = currentIndex - 1;
					// رد کردن فضاهای خالی به عقب 
					while (wordEnd >= 0 && char.IsWhiteSpace(text[wordEnd])) wordEnd--;
					// Only whitespace remains before this point, so this slot and, as currentIndex
					// does not move, all later ones are "NAN".
					if (wordEnd < 0)
					{
						words.Add("NAN");
						continue;
					}
					var wordStart = wordEnd;
					// استخراج کلمه تا فضای خالی یا ابتدای متن
					while (wordStart >= 0 && !char.IsWhiteSpace(text[wordStart])) wordStart--;
					// wordStart stops on the whitespace before the word or on -1, hence the +1;
					// the length wordEnd - wordStart counts the characters from wordStart + 1
					// through wordEnd.
					words.Add(text.Substring(wordStart + 1, wordEnd - wordStart));
					// The next word is searched to the left of this word's first character.
					currentIndex = wordStart + 1;
				}
				catch
				{
					words.Add("NAN");
				}
			}

			return words;
		}


		/// <summary>
		/// This two fucntion: <getWordsInFront is effectively wordsBehind>
		/// Extracts up to wordFoundCount + 1 words prior to index.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="index"></param>
		/// <param name="maxLength"></param>
		/// <param name="wordFoundCount"></param>
		/// <returns></returns>
		public static (string text, int index) GetBeforWords(string text, int index, int maxLength = int.MaxValue, int wordFoundCount = 2
            ) {
            // Walks backward from index over up to wordFoundCount + 1 words, three by default,
            // separated by splitterChars. It returns the text from the start of the farthest
            // accepted word up to index, together with that start. Example: "ab cd ef gh" with
            // index 11 finds splitters at 8, 5 and 2 and returns ("cd ef gh", 3). Unlike the
            // StringBuilder overload, the word limit here is a parameter.
            try {
                // Nothing lies before a position of 0 or less, so the result is an empty span at
                // 0.
                if (string.IsNullOrEmpty(text) || index <= 0) return (string.Empty, 0);

                // The search start is clamped to the last character, but the final Substring still
                // uses index, so an index beyond text.Length throws there and the catch returns
                // (null, -1).
                var curIndex = Math.Min(index - 1, text.Length - 1);
                var curWordsCount = 0;
                var newIndex = index;
                // The <= test lets the loop accept wordFoundCount + 1 words; with the default 2
                // that is three.
                while (curIndex >= 0 && curWordsCount <= wordFoundCount) {
                    // If the character just before index is a splitter, wordStart equals index and
                    // an empty word is counted, so trailing separators use up one of the words.
                    var splitterIndex = text.LastIndexOfAny(splitterChars, curIndex);
                    var wordStart = splitterIndex + 1;
                    curWordsCount += 1;
                    // A word that would make the span longer than maxLength is dropped whole and
                    // the scan stops; the count was already raised, which has no effect because
                    // the loop ends here.
                    if (index - wordStart > maxLength) {
                        break;
                    }
                    newIndex = wordStart;
                    // A splitter at position 0 also ends the scan, which leaves that leading
                    // splitter outside the span.
                    if (splitterIndex <= 0) break;              // No more splitters to find
                    curIndex = splitterIndex - 1;
                    // Skip repeated splitters for the next search
                    while (curIndex >= 0 && splitterChars.Contains(text[curIndex])) curIndex--;
                }

                // The span keeps the separators between the accepted words and ends exactly at
                // index.
                var normalWord = text.Substring(newIndex, index - newIndex);
                return (normalWord, newIndex);
            }
            catch (Exception) {
                return (null, -1);
            }
        }

        /// <summary>
        /// This two fucntion: <GetWordsInFront is effectively  wordsAfter>
        /// Extracts the three words prior to index.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        public static (string text, int index) GetBeforWords(StringBuilder text, int index, int maxLength = int.MaxValue) {
            // Same backward scan as the string overload, with the word limit fixed at three. It
            // applies the same maxLength rule and gives the same empty, clamping and failure
            // results, reading the builder in place.
            try {
                if (text == null || text.Length == 0 || index <= 0) return (string.Empty, 0);

                var curIndex = Math.Min(index - 1, text.Length - 1);
                var wordFoundCount = 0;
                var newIndex = index;

                while (curIndex >= 0 && wordFoundCount < 3) {
                    // StringBuilder doesn't have LastIndexOfAny, so we implement it manually
                    var splitterIndex = -1;
                    // Linear backward search for the nearest splitter at or before curIndex; -1
                    // means the word runs to the start of the text.
                    for (var i = curIndex; i >= 0; i--) {
                        if (splitterChars.Contains(text[i])) {
                            splitterIndex = i;
                            break;
                        }
                    }

                    var wordStart = splitterIndex + 1;
                    wordFoundCount++;
                    // The scan stops before a word that would make the span exceed maxLength, so
                    // that word is left out whole.
                    if (index - wordStart > maxLength) {
                        break;
                    }
                    newIndex = wordStart;
                    if (splitterIndex <= 0) break; // No more splitters to find
                    curIndex = splitterIndex - 1;
                    // Skip repeated splitters for the next search
                    while (curIndex >= 0 && splitterChars.Contains(text[curIndex])) curIndex--;
                }

                // Copies only the chosen range out of the builder; an index past the end throws
                // here and is returned as (null, -1).
                var normalWrd = text.ToString(newIndex, index - newIndex);
                return (normalWrd, newIndex);
            }
            catch (Exception) {
                return (null, -1);
            }
        }

        /// <summary>
        /// Separators for GetAfterWords and GetBeforWords: space, tab, carriage return, line feed
        /// and vertical tab. Other whitespace, such as a non-breaking space, stays inside a word
        /// for these methods, unlike in GetNextThreeWords and GetPrevThreeWords.
        /// </summary>
        private static char[] splitterChars = new[] { ' ', '\t', '\r', '\n', '\v' };
        /// <summary>
        /// Name table searched in order by GetWMsgStr. Several values appear under more than one
        /// name, for example 256 as WM_KEYDOWN and WM_KEYFIRST, and the earlier entry is the one
        /// returned.
        /// </summary>
        private static NWMsgInfo[] saocMsgInfo = {
            new NWMsgInfo("WM_ACTIVATE", 6),
            new NWMsgInfo("WM_ACTIVATEAPP", 28),
            new NWMsgInfo("WM_AFXFIRST", 864),
            new NWMsgInfo("WM_AFXLAST", 895),
            new NWMsgInfo("WM_APP", 32768),
            new NWMsgInfo("WM_APPCOMMAND", 793),
            new NWMsgInfo("WM_ASKCBFORMATNAME", 780),
            new NWMsgInfo("WM_CANCELJOURNAL", 75),
            new NWMsgInfo("WM_CANCELMODE", 31),
            new NWMsgInfo("WM_CAPTURECHANGED", 533),
            new NWMsgInfo("WM_CHANGECBCHAIN", 781),
            new NWMsgInfo("WM_CHANGEUISTATE", 295),
            new NWMsgInfo("WM_CHAR", 258),
            new NWMsgInfo("WM_CHARTOITEM", 47),
            new NWMsgInfo("WM_CHILDACTIVATE", 34),
            new NWMsgInfo("WM_CLEAR", 771),
            new NWMsgInfo("WM_CLOSE", 16),
            new NWMsgInfo("WM_COMMAND", 273),
            new NWMsgInfo("WM_COMMNOTIFY", 68),
            new NWMsgInfo("WM_COMPACTING", 65),
            new NWMsgInfo("WM_COMPAREITEM", 57),
            new NWMsgInfo("WM_CONTEXTMENU", 123),
            new NWMsgInfo("WM_COPY", 769),
            new NWMsgInfo("WM_COPYDATA", 74),
            new NWMsgInfo("WM_CREATE", 1),
            new NWMsgInfo("WM_CTLCOLORBTN", 309),
            new NWMsgInfo("WM_CTLCOLORDLG", 310),
            new NWMsgInfo("WM_CTLCOLOREDIT", 307),
            new NWMsgInfo("WM_CTLCOLORLISTBOX", 308),
            new NWMsgInfo("WM_CTLCOLORMSGBOX", 306),
            new NWMsgInfo("WM_CTLCOLORSCROLLBAR", 311),
            new NWMsgInfo("WM_CTLCOLORSTATIC", 312),
            new NWMsgInfo("WM_CUT", 768),
            new NWMsgInfo("WM_DEADCHAR", 259),
            new NWMsgInfo("WM_DELETEITEM", 45),
            new NWMsgInfo("WM_DESTROY", 2),
            new NWMsgInfo("WM_DESTROYCLIPBOARD", 775),
            new NWMsgInfo("WM_DEVICECHANGE", 537),
            new NWMsgInfo("WM_DEVMODECHANGE", 27),
            new NWMsgInfo("WM_DISPLAYCHANGE", 126),
            new NWMsgInfo("WM_DRAWCLIPBOARD", 776),
            new NWMsgInfo("WM_DRAWITEM", 43),
            new NWMsgInfo("WM_DROPFILES", 563),
            new NWMsgInfo("WM_ENABLE", 10),
            new NWMsgInfo("WM_ENDSESSION", 22),
            new NWMsgInfo("WM_ENTERIDLE", 289),
            new NWMsgInfo("WM_ENTERMENULOOP", 529),
            new NWMsgInfo("WM_ENTERSIZEMOVE", 561),
            new NWMsgInfo("WM_ERASEBKGND", 20),
            new NWMsgInfo("WM_EXITMENULOOP", 530),
            new NWMsgInfo("WM_EXITSIZEMOVE", 562),
            new NWMsgInfo("WM_FONTCHANGE", 29),
            new NWMsgInfo("WM_GETDLGCODE", 135),
            new NWMsgInfo("WM_GETFONT", 49),
            new NWMsgInfo("WM_GETHOTKEY", 51),
            new NWMsgInfo("WM_GETICON", 127),
            new NWMsgInfo("WM_GETMINMAXINFO", 36),
            new NWMsgInfo("WM_GETOBJECT", 61),
            new NWMsgInfo("WM_GETTEXT", 13),
            new NWMsgInfo("WM_GETTEXTLENGTH", 14),
            new NWMsgInfo("WM_HANDHELDFIRST", 856),
            new NWMsgInfo("WM_HANDHELDLAST", 863),
            new NWMsgInfo("WM_HELP", 83),
            new NWMsgInfo("WM_HOTKEY", 786),
            new NWMsgInfo("WM_HSCROLL", 276),
            new NWMsgInfo("WM_HSCROLLCLIPBOARD", 782),
            new NWMsgInfo("WM_ICONERASEBKGND", 39),
            new NWMsgInfo("WM_IME_CHAR", 646),
            new NWMsgInfo("WM_IME_COMPOSITION", 271),
            new NWMsgInfo("WM_IME_COMPOSITIONFULL", 644),
            new NWMsgInfo("WM_IME_CONTROL", 643),
            new NWMsgInfo("WM_IME_ENDCOMPOSITION", 270),
            new NWMsgInfo("WM_IME_KEYDOWN", 656),
            new NWMsgInfo("WM_IME_KEYLAST", 271),
            new NWMsgInfo("WM_IME_KEYUP", 657),
            new NWMsgInfo("WM_IME_NOTIFY", 642),
            new NWMsgInfo("WM_IME_REQUEST", 648),
            new NWMsgInfo("WM_IME_SELECT", 645),
            new NWMsgInfo("WM_IME_SETCONTEXT", 641),
            new NWMsgInfo("WM_IME_STARTCOMPOSITION", 269),
            new NWMsgInfo("WM_INITDIALOG", 272),
            new NWMsgInfo("WM_INITMENU", 278),
            new NWMsgInfo("WM_INITMENUPOPUP", 279),
            new NWMsgInfo("WM_INPUT", 255),
            new NWMsgInfo("WM_INPUTLANGCHANGE", 81),
            new NWMsgInfo("WM_INPUTLANGCHANGEREQUEST", 80),
            new NWMsgInfo("WM_KEYDOWN", 256),
            new NWMsgInfo("WM_KEYFIRST", 256),
            new NWMsgInfo("WM_KEYLAST", 265),
            new NWMsgInfo("WM_KEYUP", 257),
            new NWMsgInfo("WM_KILLFOCUS", 8),
            new NWMsgInfo("WM_LBUTTONDBLCLK", 515),
            new NWMsgInfo("WM_LBUTTONDOWN", 513),
            new NWMsgInfo("WM_LBUTTONUP", 514),
            new NWMsgInfo("WM_MBUTTONDBLCLK", 521),
            new NWMsgInfo("WM_MBUTTONDOWN", 519),
            new NWMsgInfo("WM_MBUTTONUP", 520),
            new NWMsgInfo("WM_MDIACTIVATE", 546),
            new NWMsgInfo("WM_MDICASCADE", 551),
            new NWMsgInfo("WM_MDICREATE", 544),
            new NWMsgInfo("WM_MDIDESTROY", 545),
            new NWMsgInfo("WM_MDIGETACTIVE", 553),
            new NWMsgInfo("WM_MDIICONARRANGE", 552),
            new NWMsgInfo("WM_MDIMAXIMIZE", 549),
            new NWMsgInfo("WM_MDINEXT", 548),
            new NWMsgInfo("WM_MDIREFRESHMENU", 564),
            new NWMsgInfo("WM_MDIRESTORE", 547),
            new NWMsgInfo("WM_MDISETMENU", 560),
            new NWMsgInfo("WM_MDITILE", 550),
            new NWMsgInfo("WM_MEASUREITEM", 44),
            new NWMsgInfo("WM_MENUCHAR", 288),
            new NWMsgInfo("WM_MENUCOMMAND", 294),
            new NWMsgInfo("WM_MENUDRAG", 291),
            new NWMsgInfo("WM_MENUGETOBJECT", 292),
            new NWMsgInfo("WM_MENURBUTTONUP", 290),
            new NWMsgInfo("WM_MENUSELECT", 287),
            new NWMsgInfo("WM_MOUSEACTIVATE", 33),
            new NWMsgInfo("WM_MOUSEFIRST", 512),
            new NWMsgInfo("WM_MOUSEHOVER", 673),
            new NWMsgInfo("WM_MOUSELAST(2K,XP,2k3)", 525),
            new NWMsgInfo("WM_MOUSELAST(95)", 521),
            new NWMsgInfo("WM_MOUSELAST(NT4,98)", 522),
            new NWMsgInfo("WM_MOUSELEAVE", 675),
            new NWMsgInfo("WM_MOUSEMOVE", 512),
            new NWMsgInfo("WM_MOUSEWHEEL", 522),
            new NWMsgInfo("WM_MOVE", 3),
            new NWMsgInfo("WM_MOVING", 534),
            new NWMsgInfo("WM_NCACTIVATE", 134),
            new NWMsgInfo("WM_NCCALCSIZE", 131),
            new NWMsgInfo("WM_NCCREATE", 129),
            new NWMsgInfo("WM_NCDESTROY", 130),
            new NWMsgInfo("WM_NCHITTEST", 132),
            new NWMsgInfo("WM_NCLBUTTONDBLCLK", 163),
            new NWMsgInfo("WM_NCLBUTTONDOWN", 161),
            new NWMsgInfo("WM_NCLBUTTONUP", 162),
            new NWMsgInfo("WM_NCMBUTTONDBLCLK", 169),
            new NWMsgInfo("WM_NCMBUTTONDOWN", 167),
            new NWMsgInfo("WM_NCMBUTTONUP", 168),
            new NWMsgInfo("WM_NCMOUSEHOVER", 672),
            new NWMsgInfo("WM_NCMOUSELEAVE", 674),
            new NWMsgInfo("WM_NCMOUSEMOVE", 160),
            new NWMsgInfo("WM_NCPAINT", 133),
            new NWMsgInfo("WM_NCRBUTTONDBLCLK", 166),
            new NWMsgInfo("WM_NCRBUTTONDOWN", 164),
            new NWMsgInfo("WM_NCRBUTTONUP", 165),
            new NWMsgInfo("WM_NCXBUTTONDBLCLK", 173),
            new NWMsgInfo("WM_NCXBUTTONDOWN", 171),
            new NWMsgInfo("WM_NCXBUTTONUP", 172),
            new NWMsgInfo("WM_NEXTDLGCTL", 40),
            new NWMsgInfo("WM_NEXTMENU", 531),
            new NWMsgInfo("WM_NOTIFY", 78),
            new NWMsgInfo("WM_NOTIFYFORMAT", 85),
            new NWMsgInfo("WM_NULL", 0),
            new NWMsgInfo("WM_PAINT", 15),
            new NWMsgInfo("WM_PAINTCLIPBOARD", 777),
            new NWMsgInfo("WM_PAINTICON", 38),
            new NWMsgInfo("WM_PALETTECHANGED", 785),
            new NWMsgInfo("WM_PALETTEISCHANGING", 784),
            new NWMsgInfo("WM_PARENTNOTIFY", 528),
            new NWMsgInfo("WM_PASTE", 770),
            new NWMsgInfo("WM_PENWINFIRST", 896),
            new NWMsgInfo("WM_PENWINLAST", 911),
            new NWMsgInfo("WM_POWER", 72),
            new NWMsgInfo("WM_POWERBROADCAST", 536),
            new NWMsgInfo("WM_PRINT", 791),
            new NWMsgInfo("WM_PRINTCLIENT", 792),
            new NWMsgInfo("WM_QUERYDRAGICON", 55),
            new NWMsgInfo("WM_QUERYENDSESSION", 17),
            new NWMsgInfo("WM_QUERYNEWPALETTE", 783),
            new NWMsgInfo("WM_QUERYOPEN", 19),
            new NWMsgInfo("WM_QUERYUISTATE", 297),
            new NWMsgInfo("WM_QUEUESYNC", 35),
            new NWMsgInfo("WM_QUIT", 18),
            new NWMsgInfo("WM_RBUTTONDBLCLK", 518),
            new NWMsgInfo("WM_RBUTTONDOWN", 516),
            new NWMsgInfo("WM_RBUTTONUP", 517),
            new NWMsgInfo("WM_RENDERALLFORMATS", 774),
            new NWMsgInfo("WM_RENDERFORMAT", 773),
            new NWMsgInfo("WM_SETCURSOR", 32),
            new NWMsgInfo("WM_SETFOCUS", 7),
            new NWMsgInfo("WM_SETFONT", 48),
            new NWMsgInfo("WM_SETHOTKEY", 50),
            new NWMsgInfo("WM_SETICON", 128),
            new NWMsgInfo("WM_SETREDRAW", 11),
            new NWMsgInfo("WM_SETTEXT", 12),
            new NWMsgInfo("WM_SETTINGCHANGE", 26),
            new NWMsgInfo("WM_SHOWWINDOW", 24),
            new NWMsgInfo("WM_SIZE", 5),
            new NWMsgInfo("WM_SIZECLIPBOARD", 779),
            new NWMsgInfo("WM_SIZING", 532),
            new NWMsgInfo("WM_SPOOLERSTATUS", 42),
            new NWMsgInfo("WM_STYLECHANGED", 125),
            new NWMsgInfo("WM_STYLECHANGING", 124),
            new NWMsgInfo("WM_SYNCPAINT", 136),
            new NWMsgInfo("WM_SYSCHAR", 262),
            new NWMsgInfo("WM_SYSCOLORCHANGE", 21),
            new NWMsgInfo("WM_SYSCOMMAND", 274),
            new NWMsgInfo("WM_SYSDEADCHAR", 263),
            new NWMsgInfo("WM_SYSKEYDOWN", 260),
            new NWMsgInfo("WM_SYSKEYUP", 261),
            new NWMsgInfo("WM_TABLET_FIRST", 704),
            new NWMsgInfo("WM_TABLET_LAST", 735),
            new NWMsgInfo("WM_TCARD", 82),
            new NWMsgInfo("WM_THEMECHANGED", 794),
            new NWMsgInfo("WM_TIMECHANGE", 30),
            new NWMsgInfo("WM_TIMER", 275),
            new NWMsgInfo("WM_UNDO", 772),
            new NWMsgInfo("WM_UNICHAR", 265),
            new NWMsgInfo("WM_UNINITMENUPOPUP", 293),
            new NWMsgInfo("WM_UPDATEUISTATE", 296),
            new NWMsgInfo("WM_USER", 1024),
            new NWMsgInfo("WM_USERCHANGED", 84),
            new NWMsgInfo("WM_VKEYTOITEM", 46),
            new NWMsgInfo("WM_VSCROLL", 277),
            new NWMsgInfo("WM_VSCROLLCLIPBOARD", 778),
            new NWMsgInfo("WM_WINDOWPOSCHANGED", 71),
            new NWMsgInfo("WM_WINDOWPOSCHANGING", 70),
            new NWMsgInfo("WM_WININICHANGE", 26),
            new NWMsgInfo("WM_WTSSESSION_CHANGE", 689),
            new NWMsgInfo("WM_XBUTTONDBLCLK", 525),
            new NWMsgInfo("WM_XBUTTONDOWN", 523),
            new NWMsgInfo("WM_XBUTTONUP", 524)
        };

        /// <summary>
        /// Lookup table for Normalize: each key is a letter in a presentation form or in its base
        /// form, and the value is the letter written in its place. Entries that map a letter to
        /// itself leave it unchanged, the same as a letter with no entry. Every value is a single
        /// char, which keeps Normalize one-for-one.
        /// </summary>
        private static Dictionary<char, char> _replacementMap = new Dictionary<char, char>
        {
            // پ
            { 'ﭖ', 'پ' },
            { 'ﭗ', 'پ' },
            { 'ﭘ', 'پ' },
            { 'ﭙ', 'پ' },
            { 'پ', 'پ' },

            // چ
            { 'ﭺ', 'چ' },
            { 'ﭻ', 'چ' },
            { 'ﭼ', 'چ' },
            { 'ﭽ', 'چ' },
            { 'چ', 'چ' },

            // ژ
            { 'ﮊ', 'ژ' },
            { 'ﮋ', 'ژ' },
            { 'ژ', 'ژ' },

            // گ
            { 'ﮒ', 'گ' },
            { 'ﮓ', 'گ' },
            { 'ﮔ', 'گ' },
            { 'ﮕ', 'گ' },
            { 'گ', 'گ' },

            // ه
            { 'ﻩ', 'ه' },
            { 'ﻪ', 'ه' },
            { 'ﻫ', 'ه' },
            { 'ﻬ', 'ه' },
            { 'ﮦ', 'ه' },
            { 'ﮩ', 'ه' },
            { 'ﮪ', 'ه' },
            { 'ﮫ', 'ه' },
            { 'ﮬ', 'ه' },
            { 'ﮭ', 'ه' },
            { 'ه', 'ه' },

            // ا
            { 'ﺍ', 'ا' },
            { 'ﺎ', 'ا' },
            { 'ا', 'ا' },

            // ء
            { 'ﺀ', 'ء' },
            { 'ء', 'ء' },

            // آ
            { 'ﺁ', 'آ' },
            { 'ﺂ', 'آ' },

            // ئ
            { 'ﺉ', 'ئ' },
            { 'ﺊ', 'ئ' },
            { 'ﺋ', 'ئ' },
            { 'ﺌ', 'ئ' },
            { 'ئ', 'ئ' },

            // ب
            { 'ﺏ', 'ب' },
            { 'ﺐ', 'ب' },
            { 'ﺑ', 'ب' },
            { 'ﺒ', 'ب' },
            { 'ب', 'ب' },

            // ت
            { 'ﺕ', 'ت' },
            { 'ﺖ', 'ت' },
            { 'ﺗ', 'ت' },
            { 'ﺘ', 'ت' },
            { 'ت', 'ت' },

            // ث
            { 'ﺙ', 'ث' },
            { 'ﺚ', 'ث' },
            { 'ﺛ', 'ث' },
            { 'ﺜ', 'ث' },
            { 'ث', 'ث' },

            // ج
            { 'ﺝ', 'ج' },
            { 'ﺞ', 'ج' },
            { 'ﺟ', 'ج' },
            { 'ﺠ', 'ج' },
            { 'ج', 'ج' },

            // ح
            { 'ﺡ', 'ح' },
            { 'ﺢ', 'ح' },
            { 'ﺣ', 'ح' },
            { 'ﺤ', 'ح' },
            { 'ح', 'ح' },

            // خ
            { 'ﺥ', 'خ' },
            { 'ﺦ', 'خ' },
            { 'ﺧ', 'خ' },
            { 'ﺨ', 'خ' },
            { 'خ', 'خ' },

            // د
            { 'ﺩ', 'د' },
            { 'ﺪ', 'د' },
            { 'د', 'د' },

            // ذ
            { 'ﺫ', 'ذ' },
            { 'ﺬ', 'ذ' },
            { 'ذ', 'ذ' },

            // ر
            { 'ﺭ', 'ر' },
            { 'ﺮ', 'ر' },
            { 'ر', 'ر' },

            // ز
            { 'ﺯ', 'ز' },
            { 'ﺰ', 'ز' },
            { 'ز', 'ز' },

            // س
            { 'ﺱ', 'س' },
            { 'ﺲ', 'س' },
            { 'ﺳ', 'س' },
            { 'ﺴ', 'س' },
            { 'س', 'س' },

            // ش
            { 'ﺵ', 'ش' },
            { 'ﺶ', 'ش' },
            { 'ﺷ', 'ش' },
            { 'ﺸ', 'ش' },
            { 'ش', 'ش' },

            // ص
            { 'ﺹ', 'ص' },
            { 'ﺺ', 'ص' },
            { 'ﺻ', 'ص' },
            { 'ﺼ', 'ص' },
            { 'ص', 'ص' },

            // ض
            { 'ﺽ', 'ض' },
            { 'ﺾ', 'ض' },
            { 'ﺿ', 'ض' },
            { 'ﻀ', 'ض' },

            // ط
            { 'ﻁ', 'ط' },
            { 'ﻂ', 'ط' },
            { 'ﻃ', 'ط' },
            { 'ﻄ', 'ط' },

            // ظ
            { 'ﻅ', 'ظ' },
            { 'ﻆ', 'ظ' },
            { 'ﻇ', 'ظ' },
            { 'ﻈ', 'ظ' },

            // ع
            { 'ﻉ', 'ع' },
            { 'ﻊ', 'ع' },
            { 'ﻋ', 'ع' },
            { 'ﻌ', 'ع' },

            // غ
            { 'ﻍ', 'غ' },
            { 'ﻎ', 'غ' },
            { 'ﻏ', 'غ' },
            { 'ﻐ', 'غ' },

            // ف
            { 'ﻑ', 'ف' },
            { 'ﻒ', 'ف' },
            { 'ﻓ', 'ف' },
            { 'ﻔ', 'ف' },

            // ق
            { 'ﻕ', 'ق' },
            { 'ﻖ', 'ق' },
            { 'ﻗ', 'ق' },
            { 'ﻘ', 'ق' },

            // ک
            { 'ﮎ', 'ک' },
            { 'ﮏ', 'ک' },
            { 'ﮐ', 'ک' },
            { 'ﮑ', 'ک' },

            // ك
            { 'ﻙ', 'ك' },
            { 'ﻚ', 'ك' },
            { 'ﻛ', 'ك' },
            { 'ﻜ', 'ك' },

            // ل
            { 'ﻝ', 'ل' },
            { 'ﻞ', 'ل' },
            { 'ﻟ', 'ل' },
            { 'ﻠ', 'ل' },

            // م
            { 'ﻡ', 'م' },
            { 'ﻢ', 'م' },
            { 'ﻣ', 'م' },
            { 'ﻤ', 'م' },

            // ن
            { 'ﻥ', 'ن' },
            { 'ﻦ', 'ن' },
            { 'ﻧ', 'ن' },
            { 'ﻨ', 'ن' },

            // و
            { 'ﻭ', 'و' },
            { 'ﻮ', 'و' },

            // ی
            { 'ﻯ', 'ی' },
            { 'ﻰ', 'ی' },
            { 'ﯼ', 'ی' },
            { 'ﯽ', 'ی' },
            { 'ﯾ', 'ی' },
            { 'ﯿ', 'ی' },
            { 'ﻱ', 'ي' },
            { 'ﻲ', 'ي' },
            { 'ﻳ', 'ي' },
            { 'ﻴ', 'ي' },
        };

        /// <summary>
        /// Immutable pairing of a message value with its display name; both are set only by the
        /// constructor.
        /// </summary>
        private class NWMsgInfo {
            public int nMsg { get; }
            public string strMsg { get; }
            public NWMsgInfo(string strMsgInit, int nMsgInit) {
                this.strMsg = strMsgInit;
                this.nMsg = nMsgInit;
            }
        }

        private static readonly Lazy<string> _version = new Lazy<string>(() => {
            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionAttr = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            return fileVersionAttr?.Version ??
                   assembly.GetName().Version?.ToString() ??
                   "1.0.0.0";
        });



        /// <summary>
        /// Returns the window handle for a Word window, or IntPtr.Zero when it cannot be found, so
        /// callers must handle zero. The Hwnd property is tried first. If reading it throws, the
        /// process main window is used instead, but only when the class name written into strClass
        /// is "OpusApp" and the caption of ocActiveWin read by late binding equals the one read
        /// through the typed property.
        /// </summary>
        public static nint GetActiveWindowHwnd(Window ocActiveWin) {
            IntPtr hWnd;
            try {
                hWnd = (IntPtr)ocActiveWin.Hwnd;
            }
            catch (Exception) {
                try {
                    var strClass = new StringBuilder(100);
                    // InvokeMember on the object's runtime type reads Caption by late binding; an
                    // exception here also leads to IntPtr.Zero.
                    var sCaption = ocActiveWin.GetType().InvokeMember("Caption",
                        BindingFlags.GetProperty, null, ocActiveWin,
                        null).ToString();
                    // Any other failure in this fallback, including a null ocActiveWin, ends in
                    // the catch below with IntPtr.Zero.
                    hWnd = Process.GetCurrentProcess().MainWindowHandle;
                    NWinApi.GetClassName(hWnd, strClass, strClass.Capacity);
                    if (strClass.ToString() != "OpusApp" || ocActiveWin.Caption != sCaption) {
                        hWnd = IntPtr.Zero;
                    }
                }
                catch (Exception) {
                    hWnd = IntPtr.Zero;
                }
            }
            return hWnd;
        }


        /// <summary>
        /// Reads the desktop device context and returns the vertical logical pixels per inch
        /// divided by 96; for 144 dpi the result is 1.5. Each call reads the device again instead
        /// of using sflScale.
        /// </summary>
        public static float getScalingFactor() {
            Graphics g = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = g.GetHdc();
            int logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            int physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);
            int DpiYCap = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);

            float screenScalingFactor = (float)physicalScreenHeight / (float)logicalScreenHeight;
            var dpiFactor = DpiYCap / 96f;
            // Overwritten on every call, so it holds the most recent reading.
            BelvenixAddin.dpiFactor = dpiFactor;
            return dpiFactor;
        }


        /// <summary>
        /// Creates the resource with getThing, runs code on it and disposes it once code returns or
        /// throws. The result must not depend on the resource after that, for example a lazy
        /// sequence that still reads from it.
        /// </summary>
        public static U Using<T, U>(Func<T> getThing, Func<T, U> code)
            where T : IDisposable {
            using var thing = getThing();
            return code(thing);
        }
        /// <summary>
        /// Returns a complete GZip stream of source. A null source makes the MemoryStream
        /// constructor throw; an empty array still yields a GZip header and trailer.
        /// </summary>
        public static byte[] CompressGZip(byte[] source) {
            byte[] compressBytes;
            using (var arrayBuffer = new MemoryStream()) {
                using (var compressStream = new GZipStream(arrayBuffer, CompressionMode.Compress)) {
                    using (var sourceStream = new MemoryStream(source)) {
                        sourceStream.CopyTo(compressStream);
                    }
                }
                // ToArray is called after the GZipStream is disposed, because disposing writes the
                // remaining compressed data and the trailer; disposing also closes arrayBuffer,
                // and MemoryStream.ToArray still works after that.
                compressBytes = arrayBuffer.ToArray();
            }
            return compressBytes;
        }
        /// <summary>
        /// Returns eval's result, or on any exception the value from defaultValue. The fallback is
        /// computed only on failure, and an exception thrown by defaultValue itself propagates.
        /// </summary>
        public static T Try<T>(Func<T> eval, Func<T> defaultValue) {
            try {
                return eval();
            }
            catch (Exception) {
                return defaultValue();
            }
        }
        /// <summary>
        /// Like the overload above, but the fallback receives the caught exception so it can log it
        /// or pick a value from it.
        /// </summary>
        public static T Try<T>(Func<T> eval, Func<Exception, T> defaultValue) {
            try {
                return eval();
            }
            catch (Exception e) {
                return defaultValue(e);
            }
        }
        /// <summary>
        /// Runs action and swallows any exception; when onException is null the failure is silent.
        /// </summary>
        public static void Try(Action action, Action<Exception>? onException = null) {
            try {
                action();
            }
            catch (Exception e) {
                onException?.Invoke(e);
            }
        }
        /// <summary>
        /// Runs a Win32-style call that reports failure by returning false. On false, the last
        /// Win32 error becomes a Win32Exception passed to onException, and it only carries the
        /// right code when the underlying import sets the last error and nothing in between resets
        /// it. Returns true only if action returned true without throwing.
        /// </summary>
        public static bool TryWinApi(Func<bool> action,
                                     Action<Exception>? onException = null) {
            try {
                if (!action()) {
                    onException?.Invoke(
                        new Win32Exception(Marshal.GetLastWin32Error())
                        );
                    return false;
                }
            }
            catch (Exception e) {
                onException?.Invoke(e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Example: with TickCount 5000 and the counter raised to 7, the id is 5,000,007. The
        /// suffix cycles through 1 to 999 and then 0, so up to 1000 calls within one tick differ.
        /// The arithmetic is unchecked by default, so from a TickCount of about 2,147,483 onward
        /// the result wraps and ids can be negative.
        /// </summary>
        public static int GetUniqId() {
            return System.Environment.TickCount * 1000 + (++snUniqInc % 1000);
        }

        /// <summary>
        /// Overwrites the shared scale. On Windows 8.1 or later with a nonzero handle it uses that
        /// window's DPI; otherwise it uses the horizontal DPI of a Graphics made from hWnd, which
        /// for IntPtr.Zero is the screen. Either way scale = dpi / 96, so 120 dpi gives 1.25.
        /// </summary>
        public static void GResetScale(IntPtr hWnd) {
            var os = Environment.OSVersion.Version;

            // Windows 8.1 or later: OSVersionInfo.dwMajor=6, OSVersionInfo.dwMinor>=3
            if ((os.Major > 6 || (os.Major == 6 && os.Minor >= 3))
                && hWnd != IntPtr.Zero) {
                // Windows 8.1 or later && hwnd != null

                // get scaling factor using GetDpiForWindow() API
                uint dpi = NWinApi.GetDpiForWindow(hWnd);
                sflScale = dpi / 96.0f;
            }
            else {
                // Windows 8 or earlier && hwnd is unknown.
                // GetDpiForWindow(0) cause Exception

                // get scaling factor of the primary.
                using Graphics g = Graphics.FromHwnd(hWnd);
                sflScale = g.DpiX / 96.0f;
            }
        }
        /// <summary>
        /// Returns the cached scale, filling it once from the screen through
        /// GResetScale(IntPtr.Zero) if nothing has set it yet. The value is global, so after a
        /// per-window reset it reflects that last window.
        /// </summary>
        public static float GScale() {
            if (sflScale == null) {
                GResetScale(IntPtr.Zero);
            }
            return (float)sflScale;
        }
        /// <summary>
        /// Overwrites the shared scale from the window's DPI with no OS-version or zero-handle
        /// check, unlike GResetScale; for 144 dpi it stores 1.5.
        /// </summary>
        internal static void GetCurScale(IntPtr handle) {
            var dpi = GetDpiForWindow(handle);
            sflScale = (float)dpi / 96.0f;
        }


        /// <summary>
        /// Linear search in table order, where the first name with a matching value wins. So 26
        /// gives WM_SETTINGCHANGE rather than WM_WININICHANGE, and a value with no entry, such as
        /// 99999, gives "Unknown [99999]".
        /// </summary>
        public static string GetWMsgStr(int nMsg) {
            for (int n = 0; n < saocMsgInfo.Length; n++) {
                if (saocMsgInfo[n].nMsg == nMsg) {
                    return saocMsgInfo[n].strMsg;
                }
            }
            return $"Unknown [{nMsg}]";
        }

        /// <summary>
        /// Replaces each character found in _replacementMap with its mapped letter and leaves all
        /// others as they are. Output length always equals input length, so positions found in the
        /// normalized text match the original. Null or empty input is returned unchanged.
        /// </summary>
        public static string Normalize(string text) {
            if (string.IsNullOrEmpty(text))
                return text;

            char[] chars = text.ToCharArray();

            for (int i = 0; i < chars.Length; i++) {
                if (_replacementMap.TryGetValue(chars[i], out char replacement)) {
                    chars[i] = replacement;
                }
            }

            return new string(chars);
        }
    }
}
