using System.Windows.Forms;

namespace GloveboxLib
{
    /// <summary>
    /// The base of the program's forms. As on the Compact Framework, a MasterForm has its window
    /// once it is constructed, so that another thread may Invoke on it before it is shown.
    /// </summary>
    public class MasterForm : Form
    {
        public MasterForm()
        {
            CreateHandle();
        }

        /// <summary>
        /// Shows the form modally over its owner.
        /// </summary>
        public DialogResult ShowDialogEx(Form owner)
        {
            return ShowDialog(owner);
        }
    }
}
