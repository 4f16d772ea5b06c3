using System;
using System.Windows.Controls;
using DalvaTro.Utility;

namespace DalvaTro.View
{
    /// <summary>
    /// Log pane under the pages. Every message becomes one line; the device number is not shown.
    /// </summary>
    public partial class MessageArea : UserControl, IMessageArea
    {
        public MessageArea()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Callers on other threads are queued to the UI thread without waiting, so messages from
        /// one thread keep their order.
        /// </summary>
        public void SendMessage(int dut_no, String message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<int, String>(SendMessage), dut_no, message);
                return;
            }
            txtMessage.AppendText(message + Environment.NewLine);
            txtMessage.ScrollToEnd();
        }

        public void CleanMessage(int dut_no)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<int>(CleanMessage), dut_no);
                return;
            }
            txtMessage.Clear();
        }
    }
}
