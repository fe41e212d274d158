// Stand-in for the board. The board is a device and is not rebuilt here: this plays it on a
// pseudo-terminal, so that the library's own code runs end to end with no hardware. The SDK opens
// the slave side as its serial port; this class reads request frames from the master side.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class Board : IDisposable
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int Master, out int Slave, byte[] Name, IntPtr Termios, IntPtr WinSize);

        [DllImport("libc")]
        private static extern nint read(int Fd, byte[] Buffer, nint Count);

        [DllImport("libc")]
        private static extern nint write(int Fd, byte[] Buffer, nint Count);

        [DllImport("libc")]
        private static extern int close(int Fd);

        private readonly int Master;
        private readonly int Slave;

        public string Port { get; }
        public byte Address { get; }

        /// <summary>
        /// Every request frame that the board accepted and answered, in order.
        /// </summary>
        public List<byte[]> Accepted { get; } = new List<byte[]>();

        public Board(byte Address)
        {
            this.Address = Address;
            var Name = new byte[256];
            if (openpty(out Master, out Slave, Name, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
            }
            Port = Encoding.ASCII.GetString(Name, 0, Array.IndexOf(Name, (byte)0));
            // The slave side stays open here, so the master side keeps working between the SDK's calls.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            var Frame = new List<byte>();
            var Chunk = new byte[64];
            nint Count;
            // Reading ends with an error once Dispose has closed the slave side.
            while ((Count = read(Master, Chunk, Chunk.Length)) > 0)
            {
                for (int i = 0; i < Count; i++) Frame.Add(Chunk[i]);
                while (Frame.Count >= 11)
                {
                    var Request = Frame.GetRange(0, 11).ToArray();
                    Frame.RemoveRange(0, 11);
                    Answer(Request);
                }
            }
            close(Master);
        }

        /// <summary>
        /// Answers only a frame with the EF 01 header, this board's address and the right sum of
        /// bytes 2..8; anything else gets no answer, as on a bus.
        /// </summary>
        private void Answer(byte[] Request)
        {
            if (Request[0] != 0xEF || Request[1] != 0x01 || Request[2] != Address) return;
            if ((Request[9] << 8 | Request[10]) != Sum(Request, 2, 7)) return;
            lock (Accepted) Accepted.Add(Request);
            Console.WriteLine($"channel {Request[6]} open for {Request[7] << 8 | Request[8]}");
            // A real board's turnaround: the SDK discards its input just after the frame is out.
            Thread.Sleep(20);
            var Reply = new byte[] { 0xEF, 0x01, Address, 0x00, 0x01, 0x00, 0x00, 0x00 };
            var Check = Sum(Reply, 2, 4);
            Reply[6] = (byte)(Check >> 8);
            Reply[7] = (byte)Check;
            write(Master, Reply, Reply.Length);
        }

        private static ushort Sum(byte[] Bytes, int Start, int Count)
        {
            ushort Result = 0;
            for (int i = Start; i < Start + Count; i++) Result += Bytes[i];
            return Result;
        }

        public void Dispose()
        {
            close(Slave);
        }

        public static void Main(string[] Args)
        {
            using var Board = new Board(byte.Parse(Args[0]));
            Console.WriteLine(Board.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
