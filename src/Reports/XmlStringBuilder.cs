/*
 * Collects report markup text. XmlAppendFormat escapes the inserted values while the format string
 * stays as markup, and HAlign is the horizontal alignment a cell uses.
 */
using System;
using System.Text;

namespace Reports
{
    /// <summary>
    /// Read by Col.Draw; left keeps the StringFormat default alignment.
    /// </summary>
    public enum HAlign
    {
        left,
        center,
        right
    }
	
    public class XmlStringBuilder
    {
        private StringBuilder m_sb;
		
        public XmlStringBuilder()
        {
            m_sb = new StringBuilder();
        }
		
        /// <summary>
        /// Only the arguments are escaped, so tags belong in the format string and data in the
        /// arguments.
        /// </summary>
        public void XmlAppendFormat(string _formatstr, params object[] _args)
        {
            object[] xml_compatible_args = new object[_args.Length];
            for (int i = 0; i < _args.Length; i++)
            {
                xml_compatible_args[i] = XmlReplace(_args[i]);
            }
            m_sb.AppendFormat(_formatstr, xml_compatible_args);
        }

        /// <summary>
        /// No escaping; meant for fixed markup.
        /// </summary>
        public void Append(object _obj)
        {
            m_sb.Append(_obj);
        }

        public void AppendFormat(string _formatstr, params object[] _args)
        {
            m_sb.AppendFormat(_formatstr, _args);
        }

        public  object XmlReplace(object _obj)
        {
            // Primitive values other than char are returned unchanged; the calls shown pass
            // strings, numbers and display objects, never null.
            if (_obj.GetType().IsPrimitive && !(_obj is char))
            {
                return _obj;
            }

            // Doubled ampersands collapse to one before escaping, so "A&&B" becomes "A&amp;B". The
            // ampersand is replaced first so that entities added later are not escaped again.
            string text = _obj.ToString().Replace("&&", "&");
            text = text.Replace("&", "&amp;");
            text = text.Replace("<", "&lt;");
            text = text.Replace(">", "&gt;");
            text = text.Replace("\"", "&quot;");
            text = text.Replace("'", "&apos;");
            // Newlines become spaces, so a value never splits a line in the markup.
            text = text.Replace("\n", " ");  // zur Klarheit Wörter trennen.

            return text;
        }
        public override string ToString()
        {
            return m_sb.ToString();
        }
    }
}
