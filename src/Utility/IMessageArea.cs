/*
 * Receives messages and clear requests keyed by dut_no, as forwarded by MessageAreaManager.
 */
using System;

namespace DalvaTro.Utility
{
    public interface IMessageArea
    {
        void SendMessage(int dut_no, String message);
        void CleanMessage(int dut_no);
    }
}
