using System.Text;

namespace BravaLix._Library
{
    /// <summary>
    /// Text width in the code page chosen at start: one column per byte, so a full-width
    /// character in Shift-JIS counts two.
    /// </summary>
    public static class LangManager
    {
        private static Encoding encode = Encoding.Default;

        public static void setEncode(int codePage)
        {
            encode = Encoding.GetEncoding(codePage);
        }

        public static int GetStrlenLang(string str)
        {
            return encode.GetByteCount(str);
        }
    }
}
