using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ELLATRO.ControlHelper
{
    /// <summary>
    /// Gives an enum member the text that lists and captions show for it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EnumDescription : Attribute
    {
        #region private member
        private string m_Text;
        #endregion

        #region constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnumDescription(string text)
        {
            m_Text = text;
        }
        #endregion

        #region property
        public string Text
        {
            get { return m_Text; }
        }
        #endregion

        #region static function
        /// <summary>
        /// Returns the description of an enum value, or its name when the member has none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFieldText(object enumValue)
        {
            FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
            EnumDescription description = field == null ? null : (EnumDescription)GetCustomAttribute(field, typeof(EnumDescription));
            return description == null ? enumValue.ToString() : description.Text;
        }
        #endregion
    }
}
