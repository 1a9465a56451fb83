using System.Windows.Forms;

namespace WindowsFormsApp1
{
    /// <summary>
    /// Form2 holds one as a field only; its cards replace it.
    /// </summary>
    public class UserControl1 : UserControl
    {
    }
}
