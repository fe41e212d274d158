/*
 * Wraps raw serial writes and polled reads with timeouts for the command classes. Write clears
 * pending input before and after sending and waits until the output buffer drains, so a later Read
 * sees only bytes that arrive after the request. Both Read overloads poll every millisecond and
 * grow the buffer one byte at a time; one stops at a required count, the other gathers everything
 * until its time window ends.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace PLC0222.Port
{
    abstract class Helper
    {
        public static bool Write(SerialPort SerialPort, int TimeOut, byte[] Buffer)
        {
            try
            {
                SerialPort.WriteTimeout = TimeOut;
                SerialPort.DiscardInBuffer();
                Thread.Sleep(50);
                SerialPort.Write(Buffer, 0, Buffer.Length);
                // Spins until the driver has sent every byte, so the discard below clears input
                // that arrived during transmission.
                while (SerialPort.BytesToWrite > 0) { }
                SerialPort.DiscardInBuffer();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                try
                {
                    // After a failed write the RTS line is raised; a failure there is only
                    // printed.
                    SerialPort.RtsEnable = true;
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                }
            }
            return false;
        }

        public static bool Read(SerialPort SerialPort, int TimeOut, int Length, out byte[] Buffer)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                SerialPort.ReadTimeout = 10;
                Thread.Sleep(50);
                Buffer = null;
                // Polls while elapsed milliseconds, taken modulo 10000, stay below TimeOut, so a
                // TimeOut of 1000 gives about one second of polling.
                while (stopwatch.Elapsed.TotalMilliseconds % 10000 < TimeOut)
                {
                    while (SerialPort.BytesToRead > 0)
                    {
                        Buffer = Buffer == null ? new byte[0] : Buffer;
                        Array.Resize(ref Buffer, Buffer.Length + 1);
                        Buffer[Buffer.Length - 1] = (byte)SerialPort.ReadByte();
                        Length--;
                        if (Length == 0)
                        {
                            break;
                        }
                    }
                    if (Length == 0)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }
                stopwatch.Stop();
                // Having fewer than Length bytes at the deadline counts as failure; the partial
                // reply is dropped and Buffer is null.
                if (Length > 0)
                {
                    Buffer = null;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Buffer = null;
            return false;
        }

        public static bool Read(SerialPort SerialPort, int TimeOut, out byte[] Buffer)
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                SerialPort.ReadTimeout = 10;
                // Unlike the counted overload, this one lowers RTS, reads for the whole window and
                // returns true even when nothing arrived, leaving Buffer null, so callers must
                // test for null.
                SerialPort.RtsEnable = false;
                Thread.Sleep(50);
                Buffer = null;
                while (stopwatch.Elapsed.TotalMilliseconds % 10000 < TimeOut)
                {
                    while (SerialPort.BytesToRead > 0)
                    {
                        Buffer = Buffer == null ? new byte[0] : Buffer;
                        Array.Resize(ref Buffer, Buffer.Length + 1);
                        Buffer[Buffer.Length - 1] = (byte)SerialPort.ReadByte();
                    }
                    Thread.Sleep(1);
                }
                stopwatch.Stop();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            Buffer = null;
            return false;
        }
    }
}
