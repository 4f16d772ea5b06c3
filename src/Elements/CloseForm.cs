using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalvaTro.Elements
{
    /// <summary>
    /// Small modal "please wait" window with one line of text. The user cannot close it; the
    /// caller ends it with close(), which may come from any thread.
    /// </summary>
    public class CloseForm : Form
    {
        private readonly Label _lblMessage = new Label();

        public CloseForm()
        {
            _lblMessage.Dock = DockStyle.Fill;
            _lblMessage.TextAlign = ContentAlignment.MiddleCenter;

            this.Text = "Please wait";
            this.ClientSize = new Size(320, 100);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.Controls.Add(_lblMessage);
        }

        public void setMessage(string message)
        {
            _lblMessage.Text = message;
        }

        public void close()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(this.Close));
            }
            else
            {
                this.Close();
            }
        }
    }
}
