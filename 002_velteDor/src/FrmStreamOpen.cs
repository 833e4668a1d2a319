// TEMPORARY compile placeholder: to be replaced by the working form.
using System.Windows.Forms;

namespace velteDor
{
    public class FrmStreamOpen : Form
    {
        public string Source { get; set; }
    }
}
