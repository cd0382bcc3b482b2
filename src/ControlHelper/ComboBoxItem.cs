using System;
using System.Runtime.CompilerServices;

namespace ELLATRO.ControlHelper
{
    /// <summary>
    /// One combo box entry: the combo shows Text, and Value is what the caller reads back.
    /// </summary>
    public class ComboBoxItem
    {
        #region constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ComboBoxItem(string text, string value)
        {
            Text = text;
            Value = value;
        }
        #endregion

        #region property
        public string Text { get; set; }

        public string Value { get; set; }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return Text;
        }
    }
}
