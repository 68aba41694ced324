/*
 * Keeps an 8x8 grid of bytes, one per (y, x) cell, and sends it over a serial port to drive the
 * cube. WriteToFrameBuffer ORs z values into a cell. CubePushFrameBuffer sends the grid as a
 * packet: 255, then 0, then the 64 cell bytes in row order, with each 255 sent twice. The grid is
 * static, so every Cube instance shares it. Connect must open the port before any push.
 */
using Leap;
using System.IO.Ports;

namespace LeapCube
{
    public class Cube
    {
        public SerialPort serialPort;

        /// <summary>
        /// Indexed [y, x]. Each constructor call replaces it with an all-zero grid.
        /// </summary>
        public static byte[,] frameBuffer;

        public Cube()
        {
            serialPort = new SerialPort();
            ClearFrameBuffer();
        }

        public void Connect()
        {
            serialPort.Open();
        }

        public void Disconnect()
        {
            serialPort.Close();
        }

        public void ClearFrameBuffer()
        {
            frameBuffer = new byte[8,8];
        }

        public void WriteToFrameBuffer(byte x, byte y, byte z)
        {
            // Writes with x or y of 8 or more are dropped, and so is a z of 255.
            if(x < 8 && y < 8 && z < 255)
            {
                // Either branch leaves the cell as old OR z. For example, a cell holding 1 that
                // gets z = 4 ends up holding 5.
                if(frameBuffer[y, x] == 0)
                {
                    frameBuffer[y, x] = z;
                } else {
                    frameBuffer[y, x] |= z;
                }
            }
        }

        public void CubePushFrameBuffer()
        {
            CubePush(frameBuffer);
        }

        public void CubePush(byte[,] data)
        {
            int row, column;
            int index = 0;

            // The largest packet is 2 + 64 * 2 = 130 bytes, when every cell is 255, so 200 is
            // enough.
            byte[] buffer = new byte[200];

            // Data packet
            buffer[index++] = 255;    // Sync byte
            buffer[index++] = 0;      // Default command

            // Iterate through the rows
            for(row = 0; row < 8; row++)
            {
                // Iterate through the columns
                for(column = 0; column < 8; column++)
                {
                    buffer[index++] = data[row, column];

                    // If there is a sync byte, write the duplicate byte
                    if(data[row, column] == 255)
                    {
                        // Each 255 in the data is sent twice, so the receiver can tell a data
                        // value from a sync byte. A cell of 255 goes out as 255, 255.
                        buffer[index++] = data[row, column];
                    }
                }
            }

            // Only the filled bytes are sent: 66 when no cell is 255.
            serialPort.Write(buffer, 0, index);
        }
    }
}
