  using System;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Collections;

namespace Alvovio.UI.Localization
{
    public class Martian
    {
        // === Constants ===
        const string TEST_STRING = @"This is a test string. When Martianized, it should be slightly longer (about 130% of the original). Some of the spaces should be replaced by underscores, and the string should begin with '>' and end with '<'. Martianized versions of English text are used by localizers to do sanity tests of the size, position, and line-wrapping features of a UI.";
        // Use the simple substituion once, then multi substitution on next pass, on a rotating
        // basis to get a variety of martianized strings.
        const int SUBSTMULTI_MOD = 2;
        const int SUBSTCHAR_MOD = SUBSTMULTI_MOD * 2;
        const double LENGTH_RATIO = 1.28;
        const int NOT_YET_STARTED = -1;
        const int MIN_WORDSIZE_FOR_SUFFIX = 3;

        // === State ===
        // These are used to rotate through the multiple options for substitution

        private static int gSubstCharNum = 0;
        private static int gSubstMultiNum = 0;
        private static Hashtable SUBSTITUTIONS;
        private static Hashtable MULTISUBST;

        // For rotating through the options of each substitution
        private static Hashtable gNextIndexToSubst;

        private static readonly string[] SUFFIXES = { "xx", "xxx", "xx", "xxxx", "xxxx", "xxxx", "xx", "xxx", "xxxx", "xxxx", "xxxxx", "xxx" };
        private static int gSuffixIndex = 0;


        static Martian()
        {

            // Choose some martian characters
            SUBSTITUTIONS = new Hashtable(60, .7f);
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
            
            // Control characters and junk we don't want to pass through field untouched 
            SUBSTITUTIONS[' '] = "_";
            SUBSTITUTIONS['.'] = "。．｡";
            SUBSTITUTIONS[','] = "、，";
            SUBSTITUTIONS['"'] = "〃";
            SUBSTITUTIONS['('] = "〔";
            SUBSTITUTIONS[')'] = "〕";


            // These substitutions apply to pairs of letters (from left to right)
            MULTISUBST = new Hashtable(20, .7f);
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
            
            // This contains the characters to substitute as keys and the index of the
            // substitution to use the next time we encounter them.
            gNextIndexToSubst = new Hashtable(70, .7f);
        }

        private static bool IsWordChar(char c)
        {
            return (Char.IsLetterOrDigit(c) || c == '-');
        }

        private static char GetSubstChar(char c)
        {

            gSubstCharNum++;

            if ((gSubstCharNum % SUBSTCHAR_MOD) == 1)
            {

                if (gSubstCharNum == 1)
                {
                    foreach (char key in SUBSTITUTIONS.Keys)
                    {
                        gNextIndexToSubst[key] = 0;
                    }
                }

                if (SUBSTITUTIONS.Contains(c))
                {

                    String choices = (string)SUBSTITUTIONS[c];
                    int next = (int)gNextIndexToSubst[c];
                    char result = choices[next];

                    // Round robin among the possible substituions for this character
                    next = (next + 1) % choices.Length;
                    gNextIndexToSubst[c] = next;

                    c = result;
                }
            }

            return c;
        }

        private static string DoMultiSubst(string s)
        {

            // Do substituions only on odd turns
            int startTurn = gSubstMultiNum % SUBSTMULTI_MOD;

            foreach (string key in MULTISUBST.Keys)
            {

                gSubstMultiNum++;

                // Quit if we've caught up with the last turn.  Otherwise, do one substitution
                if ((gSubstMultiNum % SUBSTMULTI_MOD) == 1)
                {
                    int matchPos = s.IndexOf(key);

                    if (matchPos > -1)
                    {
                        // Replace this matching substring with its multicharater replacement
                        s = s.Substring(0, matchPos) + MULTISUBST[key] + s.Substring(matchPos + key.Length);
                    }
                }
            }

            // Make sure next key is the first one on the next line
            if ((gSubstMultiNum % SUBSTMULTI_MOD) == startTurn)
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

            // Perform the actual character substituions sequence (one character per letter)
            String newText = "";
            foreach (char c in text)
            {
                newText += GetSubstChar(c);
            }
            return newText;
        }

        private static bool WordIsLongEnoughForSuffix(int i, int textsize, string text)
        {
            if (i + MIN_WORDSIZE_FOR_SUFFIX < textsize)
            {
                for (int pos = i + 1; pos < i + 1 + MIN_WORDSIZE_FOR_SUFFIX; pos++)
                {
                    if (!Char.IsLetter(text[pos]))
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
            StringBuilder sb = new StringBuilder("");
            if (english != null && english.Length > 0)
            {
                string substituedString;

                // Okay, its time now to do some actual re-writing of the test string
                int size = english.Length;

                bool isLongEnoughForSuffix = false;

                // Start into the test string (assume its true english at this point)
                int wordStart = NOT_YET_STARTED;

                for (int i = 0; i < size; i++)
                {

                    char c = english[i];

                    // See if we're starting a word just now
                    if (wordStart == NOT_YET_STARTED)
                    {
                        if (Char.IsLetter(c))
                        {
                            wordStart = i;
                            isLongEnoughForSuffix = WordIsLongEnoughForSuffix(i, size, english);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                    }
                    else
                    {
                        // See if we're terminating an already started word on this character
                        if (!IsWordChar(c))
                        {

                            // Specify second param to substring to avoid ran off the end at end of string..
                            sb.Append( english.Substring(wordStart, i - wordStart) );

                            if (isLongEnoughForSuffix)
                            {
                                sb.Append(GetSuffix(english[i - 1]));
                            }
                            sb.Append(c);
                            wordStart = NOT_YET_STARTED;
                        }
                    }
                }

                // Handle case when the string ends in an un-terminated word (record that, too)
                if (wordStart != NOT_YET_STARTED)
                {
                    sb.Append(english.Substring(wordStart));
                    if (isLongEnoughForSuffix && sb.Length > 0)
                    {
                        sb.Append( GetSuffix(sb[sb.Length-1]));
                    }
                }

                substituedString = SubstituteChars(sb.ToString());

                // After substitutions, add x's to make the string 30% longer
                int lengthQuota = (int)(english.Length * LENGTH_RATIO);
                if (lengthQuota > (substituedString.Length + 2))
                {
                    substituedString += new String(' ', lengthQuota - substituedString.Length - 2).Replace(' ', 'x');
                }

                sb.Length = 0;
                sb.Append('>');
                sb.Append(substituedString);
                sb.Append('<');
            }
            return sb.ToString();
        } // end Generate


        public static void Test()
        {
            MessageBox.Show(TEST_STRING, "Before Martianize");

            string testOutput = Martian.Generate(TEST_STRING);
            MessageBox.Show(testOutput, "After Martianize");
        }

    }
}
