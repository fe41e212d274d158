/*
 * Sends an open request to one device over a serial port and judges success by an eight-byte
 * reply. GenerateBytes frames the request as a fixed header, the low byte of Address, fixed length
 * bytes, Index, Time and a checksum. Execute opens the port, writes that frame through
 * Helper.Write, reads exactly eight bytes through Helper.Read and checks the reply byte by byte
 * before closing the port.
 */
using PLC0222.Port;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace PLC0222.Command
{
    internal class Open
    {
        public uint Address { get; set; }
        public byte Index { get; set; }
        public ushort Time { get; set; }

        public Open(uint Address, byte Index, ushort Time)
        {
            this.Address = Address;
            this.Index = Index;
            this.Time = Time;
        }

        private List<byte> GenerateBytes()
        {
            var Result = new List<byte>();
            Result.Add(0xEF);
            Result.Add(0x01);
            Result.Add((byte)Address);
            Result.Add(0x00);
            Result.Add(0x04);
            Result.Add(0x00);
            Result.Add(Index);
            // Time goes high byte first, so 500 (0x01F4) becomes 01 F4.
            Result.Add((byte)(Time >> 8));
            Result.Add((byte)Time);
            // The checksum is a 16-bit sum of every byte after the two-byte header, appended high
            // byte first; Address 1, Index 2, Time 500 sums 01+00+04+00+02+01+F4 to 0x00FC, giving
            // 00 FC.
            ushort Sum = 0x0000;
            for (int i = 2; i < Result.Count; i++)
            {
                Sum += Result[i];
            }
            Result.Add((byte)(Sum >> 8));
            Result.Add((byte)Sum);
            return Result;
        }

        public bool Execute(string Port, int BaudRate)
        {
            SerialPort port = null;
            try
            {
                port = new SerialPort(Port, BaudRate, Parity.None, 8, StopBits.One);
                port.Open();
                System.Threading.Thread.Sleep(100);
                var Send = GenerateBytes().ToArray();
                if (!Helper.Write(port, 1000, Send)) return false;
                System.Threading.Thread.Sleep(100);
                byte[] Received;
                if (!Helper.Read(port, 1000, 8, out Received)) return false;
                if (Received[0] != 0xEF || Received[1] != 0x01)
                {
                    return false;
                }
                if (Received[2] != (byte)Address)
                {
                    return false;
                }
                if (Received[3] != 0x00 || Received[4] != 0x01)
                {
                    return false;
                }
                if (Received[5] != 0x00)
                {
                    return false;
                }
                // These two bytes follow the same sum rule over reply bytes 2 to 5, so Address 3
                // expects 00 04.
                if (Received[6] != 0x00 || Received[7] != (byte)(Address + 1))
                {
                    return false;
                }
                return true;            
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                // This runs on every exit path, so each call leaves the port closed.
                if (port != null && port.IsOpen) port.Close();
                port = null;
            }
            return false;
        }
    }
}
