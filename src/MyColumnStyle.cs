/*
 * Declares a DataGridColumnStyle subclass whose only member is an empty constructor.
 */
using System.Windows.Forms;

namespace SmsVoter
{
    public class MyColumnStyle : DataGridColumnStyle
    {
        /// <summary>
        /// Does nothing itself; the base parameterless constructor runs implicitly.
        /// </summary>
        public MyColumnStyle()
        {
        }
    }    
}
