using UnityEngine;
using System.IO;
using System.Globalization;

namespace IdleEngine.Modules {
    /// <summary>
    /// Loads banned phrases into a trie on Awake, then tests text spans that start and end on word
    /// separators.
    /// </summary>
    public class ProfanityManager : Singleton<ProfanityManager> {
        static readonly UnicodeCategory [] WORD_SEPARATOR_CATEGORIES = new UnicodeCategory []
        {
        UnicodeCategory.DashPunctuation,
        UnicodeCategory.InitialQuotePunctuation,
        UnicodeCategory.FinalQuotePunctuation,
        UnicodeCategory.OtherPunctuation,
        UnicodeCategory.OpenPunctuation,
        UnicodeCategory.ClosePunctuation,
        UnicodeCategory.ConnectorPunctuation,
        UnicodeCategory.SpaceSeparator,
        UnicodeCategory.CurrencySymbol,
        UnicodeCategory.MathSymbol
        };
        /// <summary>
        /// Characters that end or start a word when spans are cut from a phrase.
        /// </summary>
        static readonly char [] WORD_SEPARATORS = {
           ' ', '-', '_', '‒', '–', '—', '―', '‗', '‘', '’', '‚','‛', '“','”', '„','‟', '‹', '›', '«', '»',
           '!', '¡', ';', ';', '·', '?', '¿', '(', ')', '[', ']', '{', '}', '⁅', '⁆', '〈', '〉', '❨', '❩', '❪', '❫', '❬',
           '❭', '❮', '❯', '❰', '❱', '❲', '❳', '❴', '❵', '⟅', '⟆', '⟦', '⟧', '⟨', '⟩', '⟪', '⟫', '⟬', '⟭', '⟮', '⟯', '⦃',
           '⦄', '⦅', '⦆', '⦇', '⦈', '⦉', '⦊', '⦋', '⦌', '⦍', '⦎', '⦏', '⦐', '⦑', '⦒', '⦓', '⦔', '⦕', '⦖', '⦗', '⦘', '⧘',
           '⧙', '⧚', '⧛', '⸂', '⸃', '⸄', '⸅', '⸉', '⸊', '⸌', '⸍', '⸜', '⸝', '⸠', '⸡', '⸢', '⸣', '⸤', '⸥', '⸨', '⸩', '⹂',
           '、', '。', '〈', '〉', '《', '》', '「', '」', '『', '』', '【', '】', '〔', '〕', '〖', '〗', '〘', '〙', '〚', '〛', '〝', '〞', '〟', '﹠'
     };

        Trie _trie;

        protected override void Awake () {
            base.Awake ();

            // Load swear words from the backend config file
            _trie = new Trie (false);
            // Expects one phrase per line. Every line is added, including blank ones.
            // BackendManager must already exist when this Awake runs.
            string trimmedSwears = BackendManager.instance.GetLatestVersionOfConfigFile ("swears", false);
            using (StringReader reader = new StringReader (trimmedSwears)) {
                for (string line = reader.ReadLine (); line != null; line = reader.ReadLine ()) {
                    _trie.AddPhrase (line);
                }
            }
        }

        /// The phrase is discretized and each word is tested to see if it matches a previously added phrase.
        public bool ContainsProfanity (string phrase) {
            // iterate by start locations, seeing if we can match the bad word from there
            for (int i = 0; i < phrase.Length && i != -1; i = GetNextWordBoundary (phrase, i)) {
                // iterate by end locations (decreasing since we want longest match), seeing if we match the bad word.
                // worst case scenario the whole string is only a valid bad word when which case this becomes O(n^2), but in practice it will be linear
                for (int j = phrase.Length; j > i; j = GetPrevWordBoundary (phrase, j)) {
                    string word = phrase.Substring (i, j - i);
                    if (_trie.Matches (word)) {
                        return true; // found profanity
                    }
                }
            }

            return false;
        }

        //returns the index of the the next boundary character after start
        int GetNextWordBoundary (string s, int start) {
            // Searching from start + 1 skips a separator at start. The result can equal the
            // length, which ends the outer loop.
            int index = s.IndexOfAny (WORD_SEPARATORS, start + 1);
            if (index == -1) {
                return -1;
            }
            return index + 1;
        }

        int GetPrevWordBoundary (string s, int start) {
            // Returns the separator's own index, used as an exclusive end. -1 ends the inner loop
            // because j > i fails.
            return s.LastIndexOfAny (WORD_SEPARATORS, start - 1);
        }
    }
}
