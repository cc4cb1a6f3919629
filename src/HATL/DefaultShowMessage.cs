using System.Windows.Forms;

namespace HATL.TaxStar.Control.Common
{
    /// <summary>
    /// Shows a message to the user in a message box.
    /// </summary>
    public class DefaultShowMessage
    {
        public void Show(string text)
        {
            MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
