using System.Globalization;
using System.Text;

namespace SELREREX.Web.UI.WebControls
{
    internal static class Util
    {
        /// <summary>
        /// Makes a value safe inside a single-quoted JavaScript string. With forUrl, the value is
        /// also safe inside a javascript: URL, which the browser percent-decodes before it runs.
        /// </summary>
        internal static string QuoteJScriptString(string value, bool forUrl)
        {
            StringBuilder b = new StringBuilder(value.Length + 8);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\'':
                        b.Append("\\'");
                        break;
                    case '"':
                        b.Append("\\\"");
                        break;
                    case '\\':
                        b.Append("\\\\");
                        break;
                    case '%':
                        b.Append(forUrl ? "%25" : "%");
                        break;
                    default:
                        // Control characters and the characters that could close a script block
                        // are written as \u escapes.
                        if (c < ' ' || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                        {
                            b.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            b.Append(c);
                        }
                        break;
                }
            }
            return b.ToString();
        }
    }
}
