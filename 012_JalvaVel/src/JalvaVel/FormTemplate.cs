using System;
using System.Windows.Forms;

namespace JalvaVel
{
    /// <summary>
    /// The base of the Lordalia windows.
    /// </summary>
    public class FormTemplate : Form
    {
        public FormTemplate()
        {
        }
    }
}
