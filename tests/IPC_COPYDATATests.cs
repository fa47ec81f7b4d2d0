/*
 * Checks that Send returns the length of SendData plus one when a destination handle is set, and
 * returns zero once the destination handle is 0.
 */
using Xunit;

namespace Elmerio.TD.Compiler.TDWS.Tests
{
    public class IPC_COPYDATATests
    {
        [Fact]
        public void SendHandsTheLoadAXLMessageToTheIDEOnlyWithAHandle()
        {
            IPC_COPYDATA message = new IPC_COPYDATA();
            message.DestinationHandle = 4242;
            message.SourceHandle = 17;
            message.SendData = "LOADAXL:/tmp/out/Service.axl";
            Assert.Equal(message.SendData.Length + 1, message.Send());

            message.DestinationHandle = 0;
            Assert.Equal(0, message.Send());
        }
    }
}
