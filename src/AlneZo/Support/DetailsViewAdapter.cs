/*
 * Shows a single key/value pair as a two-column row. The base constructor takes its column names
 * from the Parameter enum. GetText and GetWidth then treat a column index as a Parameter value,
 * returning the key or the value and its width. Clone creates a new adapter for another pair, so
 * one instance can serve as the template for a whole list.
 */
namespace AlneZo.Support
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using ObjectList;
    using AlneZo.DataClasses;

    public class DetailsViewAdapter : StandardViewAdapter<KeyValuePair<string, string>>
    {
        private static readonly Array ParameterValues = Enum.GetValues(typeof(Parameter));

        private KeyValuePair<string, string> m_element;

        /// <summary>
        /// The default pair has null Key and Value, which GetText shows as "".
        /// </summary>
        public DetailsViewAdapter()
            : this(default(KeyValuePair<string,string>))
        {
        }

        /// <summary>
        /// Column names come from the enum in declaration order, so column 0 is Key and column 1 is
        /// Value.
        /// </summary>
        public DetailsViewAdapter(KeyValuePair<string, string> _element)
            : base(Enum.GetValues(typeof(Parameter)))
        {
            m_element = _element;
        }

        #region single line details

        /// <summary>
        /// The enum's numeric values are the column indices used in GetText and GetWidth, so
        /// reordering it swaps the columns.
        /// </summary>
        private enum Parameter
        {
            Key,
            Value,
        }

        public override string GetText(int _parameter)
        {
            switch ((Parameter)_parameter)
            {
                case Parameter.Key:
                    // A null key or value is returned as "", so callers never get null.
                    return String.IsNullOrEmpty(m_element.Key) ? "" : m_element.Key;
                case Parameter.Value:
                    return String.IsNullOrEmpty(m_element.Value) ? "" : m_element.Value;
                // Any index outside 0 and 1 gives an empty text.
                default:
                    return "";
            }
        }

        public override int GetWidth(int _parameter)
        {
            switch ((Parameter)_parameter)
            {
                case Parameter.Key:
                    return NAME_WIDTH;
                case Parameter.Value:
                    return VALUE_WIDTH;
                // An unknown index gets the same width as the key column.
                default:
                    return NAME_WIDTH;
            }
        }

        public override IViewAdapter<KeyValuePair<string, string>> Clone(KeyValuePair<string, string> _object)
        {
            return new DetailsViewAdapter(_object);
        }

        /// <summary>
        /// -1 is also the width that StandardViewAdapter.GetWidth returns by default.
        /// </summary>
        private const int NAME_WIDTH = -1;
        private const int VALUE_WIDTH = 500;
        #endregion
    }
}
