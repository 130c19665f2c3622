/*
 * Turns English text into a longer, altered version bracketed by > and <. Generate appends a
 * suffix from a rotating list to each word that starts with four letters. It then swaps some
 * two-letter sequences and every fourth character processed for entries from substitution tables,
 * and pads with x to about 1.28 times the input length. The suffix index, character counter, pair
 * counter and per-character choice indexes are static and never reset, so the same input can give
 * different output from one call to the next.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace UI.Localization
{
	public class Martian
	{
		private const double LENGTH_RATIO = 1.28;

		private const string TEST_STRING = "This is a test string. When Martianized, it should be slightly longer (about 130% of the original). Some of the spaces should be replaced by underscores, and the string should begin with '>' and end with '<'. Martianized versions of English text are used by localizers to do sanity tests of the size, position, and line-wrapping features of a UI.";

		private const int MIN_WORDSIZE_FOR_SUFFIX = 3;

		private const int NOT_YET_STARTED = -1;

		private const int SUBSTCHAR_MOD = 4;

		private const int SUBSTMULTI_MOD = 2;

		private static int gSubstCharNum = 0;

		private static int gSubstMultiNum = 0;

		/// <summary>
		/// Maps a character to a string of replacement characters that are used in turn.
		/// </summary>
		private static Hashtable SUBSTITUTIONS;

		private static Hashtable MULTISUBST;

		/// <summary>
		/// For each character, the position in its SUBSTITUTIONS string of the next replacement to
		/// use.
		/// </summary>
		private static Hashtable gNextIndexToSubst;

		private static readonly string[] SUFFIXES = new string[12]
		{
			"xx",
			"xxx",
			"xx",
			"xxxx",
			"xxxx",
			"xxxx",
			"xx",
			"xxx",
			"xxxx",
			"xxxx",
			"xxxxx",
			"xxx"
		};

		private static int gSuffixIndex = 0;

		static Martian()
		{
			SUBSTITUTIONS = new Hashtable(60, 0.7f);
			SUBSTITUTIONS['A'] = "АＡ";
			SUBSTITUTIONS['B'] = "ΒҌ";
			SUBSTITUTIONS['C'] = "匚ÇＣ";
			SUBSTITUTIONS['D'] = "ÐＤ";
			SUBSTITUTIONS['E'] = "Éє";
			SUBSTITUTIONS['F'] = "斤ＦϜ";
			SUBSTITUTIONS['G'] = "Ｇ";
			SUBSTITUTIONS['H'] = "卄Ｈ";
			SUBSTITUTIONS['I'] = "工ェÌÍ丨ÎÏＩ";
			SUBSTITUTIONS['J'] = "丿Ｊ";
			SUBSTITUTIONS['K'] = "Ｋ";
			SUBSTITUTIONS['L'] = "乚厶Ｌ";
			SUBSTITUTIONS['M'] = "爪ＭМ";
			SUBSTITUTIONS['N'] = "ÑＮи";
			SUBSTITUTIONS['O'] = "囗ÒÓÔÕÖØＯ";
			SUBSTITUTIONS['P'] = "尸户Ｐ";
			SUBSTITUTIONS['Q'] = "Ｑ";
			SUBSTITUTIONS['R'] = "只尺沢Ｒ";
			SUBSTITUTIONS['S'] = "丂Ｓ";
			SUBSTITUTIONS['T'] = "千䃥Ｔ";
			SUBSTITUTIONS['U'] = "ÙúÚÛÜͷαｕ";
			SUBSTITUTIONS['V'] = "Ｖ";
			SUBSTITUTIONS['W'] = "山Ｗ";
			SUBSTITUTIONS['X'] = "Ｘ";
			SUBSTITUTIONS['Y'] = "ÝЎγＹ";
			SUBSTITUTIONS['Z'] = "乙之Ｚ";
			SUBSTITUTIONS['?'] = "¿";
			SUBSTITUTIONS['!'] = "¡";
			SUBSTITUTIONS['a'] = "àáａâãäåα";
			SUBSTITUTIONS['b'] = "ｂь";
			SUBSTITUTIONS['c'] = "çｃс";
			SUBSTITUTIONS['d'] = "ðｄ";
			SUBSTITUTIONS['e'] = "èéêëｅョε";
			SUBSTITUTIONS['f'] = "ｆғ";
			SUBSTITUTIONS['g'] = "ｇ";
			SUBSTITUTIONS['h'] = "んｈ";
			SUBSTITUTIONS['i'] = "ìíîïｉ";
			SUBSTITUTIONS['j'] = "ｊϳڶ";
			SUBSTITUTIONS['k'] = "ｋк";
			SUBSTITUTIONS['l'] = "ｌムﾕ";
			SUBSTITUTIONS['m'] = "ᄊｍ";
			SUBSTITUTIONS['n'] = "ñｎה";
			SUBSTITUTIONS['o'] = "ÒÓÔÕÖØｏοσﾛ";
			SUBSTITUTIONS['p'] = "þｐ";
			SUBSTITUTIONS['q'] = "ｑ";
			SUBSTITUTIONS['r'] = "ｒ";
			SUBSTITUTIONS['s'] = "ｓىѕ";
			SUBSTITUTIONS['t'] = "十大ｔィﾅ";
			SUBSTITUTIONS['u'] = "µùúûüｕ";
			SUBSTITUTIONS['v'] = "ｖѵ";
			SUBSTITUTIONS['w'] = "ｗѡ";
			SUBSTITUTIONS['y'] = "ýｙγ";
			SUBSTITUTIONS['z'] = "ｚ";
			SUBSTITUTIONS[' '] = "_";
			SUBSTITUTIONS['.'] = "。．｡";
			SUBSTITUTIONS[','] = "、，";
			SUBSTITUTIONS['"'] = "〃";
			SUBSTITUTIONS['('] = "〔";
			SUBSTITUTIONS[')'] = "〕";
			MULTISUBST = new Hashtable(20, 0.7f);
			MULTISUBST["ch"] = "댸";
			MULTISUBST["Ch"] = "댸";
			MULTISUBST["cl"] = "디";
			MULTISUBST["Cl"] = "디";
			MULTISUBST["al"] = "ᄮ";
			MULTISUBST["Al"] = "ᄮ";
			MULTISUBST["sh"] = "래";
			MULTISUBST["Sh"] = "래";
			MULTISUBST["st"] = "루";
			MULTISUBST["si"] = "리";
			MULTISUBST["sl"] = "리";
			MULTISUBST["Si"] = "리";
			MULTISUBST["Sl"] = "ᄘ";
			MULTISUBST["oh"] = "미";
			MULTISUBST["ot"] = "무";
			MULTISUBST["ol"] = "미";
			MULTISUBST["eh"] = "탰";
			MULTISUBST["et"] = "투";
			MULTISUBST["oe"] = "ᅊ";
			MULTISUBST["oo"] = "ᅇ";
			MULTISUBST["ll"] = "ᄔ";
			MULTISUBST["Ch"] = "댸";
			MULTISUBST["Ch"] = "댸";
			MULTISUBST["oy"] = "ѹ";
			MULTISUBST["it"] = "计";
			MULTISUBST["is"] = "记";
			gNextIndexToSubst = new Hashtable(70, 0.7f);
		}

		private static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '-';
		}

		private static char GetSubstChar(char c)
		{
			// The counter runs across all calls, so only the 1st, 5th, 9th and so on character
			// processed since startup is replaced.
			gSubstCharNum++;
			if (gSubstCharNum % SUBSTCHAR_MOD == 1)
			{
				// Seeds every key's choice index with 0 the first time a replacement can occur,
				// before any index is read.
				if (gSubstCharNum == 1)
				{
					foreach (char key in SUBSTITUTIONS.Keys)
					{
						gNextIndexToSubst[key] = 0;
					}
				}
				if (SUBSTITUTIONS.Contains(c))
				{
					string choices = (string)SUBSTITUTIONS[c];
					int next = (int)gNextIndexToSubst[c];
					char result = choices[next];
					// Cycles the choices: for a key with three replacements, successive hits use
					// positions 0, 1, 2, 0 and so on.
					next = (next + 1) % choices.Length;
					gNextIndexToSubst[c] = next;
					c = result;
				}
			}
			return c;
		}

		private static string DoMultiSubst(string s)
		{
			int startTurn = gSubstMultiNum % SUBSTMULTI_MOD;
			foreach (string key in MULTISUBST.Keys)
			{
				gSubstMultiNum++;
				// Only every second key in the table's enumeration order is tried, and only its
				// first occurrence in the string is replaced.
				if (gSubstMultiNum % SUBSTMULTI_MOD == 1)
				{
					int matchPos = s.IndexOf(key);
					if (matchPos > -1)
					{
						s = s.Substring(0, matchPos) + MULTISUBST[key] + s.Substring(matchPos + key.Length);
					}
				}
			}
			// If the counter ended with the parity it started with, one extra step flips it, so
			// the next call tries the other set of keys.
			if (gSubstMultiNum % SUBSTMULTI_MOD == startTurn)
			{
				gSubstMultiNum++;
			}
			return s;
		}

		private static string GetSuffix(char lastChar)
		{
			string suffix = SUFFIXES[gSuffixIndex];
			gSuffixIndex = (gSuffixIndex + 1) % SUFFIXES.Length;
			return suffix;
		}

		private static string SubstituteChars(string text)
		{
			text = DoMultiSubst(text);
			string newText = "";
			foreach (char c in text)
			{
				newText += GetSubstChar(c);
			}
			return newText;
		}

		private static bool WordIsLongEnoughForSuffix(int i, int textsize, string text)
		{
			// True only when the three characters after the first letter exist and are letters, so
			// the word has at least four letters from its start. For example, cat at the end of
			// the text fails, while cats. passes.
			if (i + MIN_WORDSIZE_FOR_SUFFIX < textsize)
			{
				for (int j = i + 1; j < i + 1 + MIN_WORDSIZE_FOR_SUFFIX; j++)
				{
					if (!char.IsLetter(text[j]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public static string Generate(string english)
		{
			string text = "";
			if (english == null || english.Length <= 0)
			{
				return text;
			}
			int length = english.Length;
			bool isLongEnoughForSuffix = false;
			int wordStart = NOT_YET_STARTED;
			for (int i = 0; i < length; i++)
			{
				char c = english[i];
				// Outside a word, characters are copied until a letter starts one; inside a word,
				// letters, digits and hyphens continue it.
				if (wordStart == NOT_YET_STARTED)
				{
					if (char.IsLetter(c))
					{
						wordStart = i;
						isLongEnoughForSuffix = WordIsLongEnoughForSuffix(i, length, english);
					}
					else
					{
						text += c;
					}
				}
				else if (!IsWordChar(c))
				{
					text += english.Substring(wordStart, i - wordStart);
					if (isLongEnoughForSuffix)
					{
						text += GetSuffix(english[i - 1]);
					}
					text += c;
					wordStart = NOT_YET_STARTED;
				}
			}
			if (wordStart != NOT_YET_STARTED)
			{
				text += english.Substring(wordStart);
				if (isLongEnoughForSuffix && text.Length > 0)
				{
					text += GetSuffix(text[text.Length - 1]);
				}
			}

			text = SubstituteChars(text);
			// Worked example: a 10-character input gives a quota of 12, and a 9-character result
			// gets one x, so the bracketed output is 12 long. Text already within 2 of the quota
			// gets no padding.
			int lengthQuota = (int)(english.Length * LENGTH_RATIO);
			if (lengthQuota > text.Length + 2)
			{
				text += new string(' ', lengthQuota - text.Length - 2).Replace(' ', 'x');
			}
			text = ">" + text + "<";

			return text;
		}

		public static void Test()
		{
			MessageBox.Show(TEST_STRING, "Before Martianize");
			MessageBox.Show(Generate(TEST_STRING), "After Martianize");
		}
	}
}
