/*
 * Wraps a localized string: the constructor looks up the key through MainWindow._Text once and
 * keeps the result. The implicit String conversion returns it, so (_Text)"key" works wherever a
 * string is expected.
 */
using System;

namespace AlneZo.multiLanguage
{
    class _Text
    {
        String m_value;

        public _Text(String _key)
        {
            m_value = MainWindow._Text(_key);
        }

        public override string ToString()
        {
            return m_value;
        }

        public static implicit operator String(_Text _text)
        {
            return _text.ToString();
        }

        public static explicit operator _Text(String _key)
        {
            return new _Text(_key);
        }
    }
}
