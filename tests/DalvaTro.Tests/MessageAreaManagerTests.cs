/*
 * Checks that the shared MessageAreaManager drops messages while no area is set. Once an area is
 * set, it should pass on plain messages and clean calls but not debug messages.
 */
using System.Collections.Generic;
using DalvaTro.Utility;
using Xunit;

namespace DalvaTro.Tests
{
    public class MessageAreaManagerTests
    {
        private class RecordingArea : IMessageArea
        {
            public readonly List<string> Lines = new List<string>();
            public void SendMessage(int dut_no, string message) { Lines.Add(dut_no + ":" + message); }
            public void CleanMessage(int dut_no) { Lines.Add(dut_no + ":clean"); }
        }

        [Fact]
        public void MessagesAreDroppedBeforeAnAreaIsSetAndRelayedAfter()
        {
            // The instance is shared, so its area is cleared here and again at the end to keep
            // other tests' areas out.
            MessageAreaManager.Inst.SetIMessageArea(null);
            MessageAreaManager.Inst.SendMessage(1, "lost");
            MessageAreaManager.Inst.CleanMessage(1);

            var area = new RecordingArea();
            MessageAreaManager.Inst.SetIMessageArea(area);
            MessageAreaManager.Inst.SendMessage(1, "Connect Success");
            MessageAreaManager.Inst.SendDebugMessage(1, "debug only");
            MessageAreaManager.Inst.CleanMessage(1);
            MessageAreaManager.Inst.SetIMessageArea(null);

            // Only the relayed calls appear; the lost message, the first clean and the debug line
            // leave no trace.
            Assert.Equal(new[] { "1:Connect Success", "1:clean" }, area.Lines);
        }
    }
}
