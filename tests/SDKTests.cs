/*
 * Checks SDK.Open against a pseudo-terminal Board: the request frame it sends, and false when
 * nothing answers.
 */
using Stubs;
using Xunit;

namespace PLC0222.Tests
{
    public class SDKTests
    {
        [Fact]
        public void OpenSendsTheFrameAndAcceptsTheBoardsReply()
        {
            using var Board = new Board(1);
            Assert.True(new SDK(Board.Port, 9600, 1).Open(2, 300));
            var Frame = Assert.Single(Board.Accepted);
            // Time 300 is 01 2C; the checksum 00 34 is the sum of bytes 2..8:
            // 01+00+04+00+02+01+2C.
            Assert.Equal(new byte[] { 0xEF, 0x01, 0x01, 0x00, 0x04, 0x00, 0x02, 0x01, 0x2C, 0x00, 0x34 }, Frame);
        }

        [Fact]
        public void OpenReturnsFalseWithoutAnAnswer()
        {
            Assert.False(new SDK("/dev/no-such-port", 9600, 1).Open(2, 300));
            using var Board = new Board(1);
            // Address 2 does not match the board's 1, so nothing replies.
            Assert.False(new SDK(Board.Port, 9600, 2).Open(2, 300));
            Assert.Empty(Board.Accepted);
        }
    }
}
