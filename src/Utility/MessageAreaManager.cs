/*
 * Holds one eagerly created, process-wide instance that forwards messages and clear requests to
 * whichever IMessageArea was last set.
 */
using System;

namespace DalvaTro.Utility
{
    public class MessageAreaManager
    {
        private static readonly MessageAreaManager _instance = new MessageAreaManager();
        private IMessageArea message_area = null;

        private MessageAreaManager()
        {
        }

        public static MessageAreaManager Inst
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Replaces any previous target. Passing null makes SendMessage and CleanMessage do
        /// nothing, which is also how they behave before any target is set.
        /// </summary>
        public void SetIMessageArea(IMessageArea message_area)
        {
            this.message_area = message_area;
        }
        public void SendMessage(int dut_no, String message)
        {
            if (message_area == null)
                return;
            message_area.SendMessage(dut_no, message);
        }
        public void SendDebugMessage(int dut_no, String message)
        {
        }
        public void CleanMessage(int dut_no)
        {
            if (message_area == null)
                return;
            message_area.CleanMessage(dut_no);
        }
    }
}
