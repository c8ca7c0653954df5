using System.Windows.Forms;

namespace GloveboxLib.ControlEx
{
    /// <summary>
    /// A text field.
    /// </summary>
    public class FieldText : TextBox
    {
    }

    /// <summary>
    /// A phone number field: takes only digits and a leading '+'.
    /// </summary>
    public class FieldNumeric : TextBox
    {
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            bool leadingPlus = e.KeyChar == '+' && SelectionStart == 0 && !Text.StartsWith("+");
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && !leadingPlus)
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }
}
