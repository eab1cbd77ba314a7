using System.Globalization;

namespace QuavoTo
{
    public static class StringUtil
    {
        // Longest nickname, in characters as the reader sees them
        public const int NICKNAME_MAX_LENGTH = 12;

        // The nickname is put into the story text (GameManager.ReplacePlayerName), where < > would open a rich-text tag
        private const string NICKNAME_FORBIDDEN_CHARS = "<>";

        /// <summary>
        /// Whether a nickname typed in the name input (ModalInput) can be saved:
        /// 1 to NICKNAME_MAX_LENGTH characters, not blank, no spaces before or after it,
        /// no control characters, no &lt; or &gt;
        /// </summary>
        public static bool NickNameValidae(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Trim().Length == 0)
            {
                return false;
            }
            if (name != name.Trim())
            {
                return false;
            }
            if (new StringInfo(name).LengthInTextElements > NICKNAME_MAX_LENGTH)
            {
                return false;
            }
            foreach (char c in name)
            {
                if (char.IsControl(c) || NICKNAME_FORBIDDEN_CHARS.IndexOf(c) >= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
