using System;

namespace PLC0222.Example
{
    class Program
    {
        /// <summary>
        /// Arguments: PORT BAUD ADDRESS CHANNEL TIME. Opens the channel once and prints the result.
        /// </summary>
        static void Main(string[] Args)
        {
            var Sdk = new SDK(Args[0], int.Parse(Args[1]), byte.Parse(Args[2]));
            Console.WriteLine(Sdk.Open(byte.Parse(Args[3]), ushort.Parse(Args[4])));
        }
    }
}
