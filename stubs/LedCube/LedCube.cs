// Stand-in for the 8x8x8 LED cube on the serial port. socat makes the port and hands on what the
// programs write to it:  socat -u PTY,link=/dev/ttyUSB0,rawer STDOUT | dotnet run --project stubs/LedCube
// Each packet is the sync byte 0xFF, a command byte (0x00: LED data) and the 64 bytes of
// frameBuffer[level, row], bit 0 first, where a data byte 0xFF is sent twice. Each frame that differs
// from the one before is printed: a header line, then line r shows row r of levels 0..7 side by side.
using System;
using System.IO;
using System.Linq;

namespace LedCube
{
    class Program
    {
        static void Main()
        {
            Stream input = Console.OpenStandardInput();
            byte[] frame = new byte[64], shown = null;
            int position = -1, count = 0, b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b == 0xFF)
                {
                    b = input.ReadByte();
                    if (b != 0xFF)
                    {
                        // Sync: an LED data packet starts, any other command is passed over.
                        position = b == 0x00 ? 0 : -1;
                        continue;
                    }
                }
                if (position < 0)
                    continue;
                frame[position++] = (byte) b;
                if (position < 64)
                    continue;
                position = -1;
                if (shown != null && frame.SequenceEqual(shown))
                    continue;
                shown = (byte[]) frame.Clone();
                Console.WriteLine("frame " + ++count + " (levels 0..7 left to right, row r on line r):");
                for (int row = 0; row < 8; row++)
                {
                    Console.WriteLine(string.Join(" ", Enumerable.Range(0, 8).Select(level =>
                        new string(Enumerable.Range(0, 8).Select(bit => (frame[level * 8 + row] >> bit & 1) == 1 ? '#' : '.').ToArray()))));
                }
            }
        }
    }
}
