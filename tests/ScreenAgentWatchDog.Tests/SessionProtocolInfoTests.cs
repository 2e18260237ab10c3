/*
 * Pins the protocol name mapping: ids 0, 1 and 2 name Console, ICA and RDP.
 */
using ScreenAgentWatchDog;
using Xunit;

namespace ScreenAgentWatchDog.Tests
{
    public class SessionProtocolInfoTests
    {
        [Fact]
        public void NamesTheKnownProtocolsAndUnknownForTheRest()
        {
            Assert.Equal("Console", SessionProtocolInfo.GetProtocolType(0));
            Assert.Equal("ICA", SessionProtocolInfo.GetProtocolType(1));
            Assert.Equal("RDP", SessionProtocolInfo.GetProtocolType(2));
            // 3 stands for every id outside the known three.
            Assert.Equal("Unknown", SessionProtocolInfo.GetProtocolType(3));
        }
    }
}
