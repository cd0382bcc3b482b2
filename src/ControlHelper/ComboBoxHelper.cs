using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace ELLATRO.ControlHelper
{
    /// <summary>
    /// Fills combo boxes from enums and selects their entries by value.
    /// </summary>
    public static class ComboBoxHelper
    {
        /// <summary>
        /// Fills the combo with one ComboBoxItem per member of the enum: its EnumDescription as
        /// text and its number as decimal text as value (0x51 is "81"). With addBlankItem, an
        /// item with blankText and an empty value comes first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void BindComboBox(ComboBox comboBox, Type enumType, bool addBlankItem, string blankText)
        {
            comboBox.Items.Clear();
            if (addBlankItem)
            {
                comboBox.Items.Add(new ComboBoxItem(blankText, string.Empty));
            }
            foreach (object value in Enum.GetValues(enumType))
            {
                comboBox.Items.Add(new ComboBoxItem(EnumDescription.GetFieldText(value), Convert.ToInt64(value).ToString()));
            }
        }

        /// <summary>
        /// Selects the first item whose Value equals the given value; no match leaves the
        /// selection as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowDefaultValue(ComboBox comboBox, string value)
        {
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                ComboBoxItem item = comboBox.Items[i] as ComboBoxItem;
                if (item != null && item.Value == value)
                {
                    comboBox.SelectedIndex = i;
                    return;
                }
            }
        }
    }
}
