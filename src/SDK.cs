/*
 * Public entry point holding the port name, baud rate and device address; each Open call builds a
 * fresh request and runs it, opening and closing the port.
 */
using System;
using System.IO.Ports;

namespace PLC0222
{
    public class SDK
    {
        public string Port { get; set; }
        public int BaudRate { get; set; }
        public byte Address { get; set; }

        public SDK(string Port, int BaudRate, byte Address)
        {
            this.Port = Port;
            this.BaudRate = BaudRate;
            this.Address = Address;
        }

        public bool Open(byte Index, ushort Time)
        {
            var Request = new Command.Open(Address, Index, Time);
            return Request.Execute(this.Port, this.BaudRate);
        }
    }
}
