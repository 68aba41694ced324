/*
 * Keeps an 8×8 grid of bytes, each byte holding eight voxels as bits, and sends it to the cube
 * over a serial port. Drawing code ORs bits into the grid and ClearFrameBuffer swaps in a blank
 * one. CubePush frames the grid as one packet, and if the port failed to open, pushes are built
 * and then dropped.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace LeapCube
{
    public class Cube
    {
        const byte DataSync = 0xFF;
        const byte SubCmdLedDataPackage = 0x00;

        public SerialPort serialPort;
        /// <summary>
        /// The first index is the level sent in CubePush's outer loop.
        /// </summary>
        public byte[,] frameBuffer;

        public Cube()
        {
            serialPort = new SerialPort();
            ClearFrameBuffer();
        }

        public void Connect()
        {
            // Only I/O and access errors are reported and swallowed here; other exception types
            // from Open reach the caller.
            try
            {
                serialPort.Open();
            }
            catch (Exception error) when (error is IOException || error is UnauthorizedAccessException)
            {
                Console.WriteLine("Cube not connected. Error:\n" + error);
            }
        }

        public void Disconnect()
        {
            serialPort.Close();
        }

        public void ClearFrameBuffer()
        {
            frameBuffer = new byte[8, 8];
        }

        /// <summary>
        /// z is a bitmask that is ORed in, so bits already set are kept; x or y above 7, or a mask
        /// of 255, is ignored.
        /// </summary>
        public void WriteToFrameBuffer(byte x, byte y, byte z)
        {
            if (x < 8 && y < 8 && z < 255)
            {
                if (frameBuffer[y, x] == 0)
                {
                    frameBuffer[y, x] = z;
                }
                else
                {
                    frameBuffer[y, x] = (byte) (frameBuffer[y, x] | z);
                }
            }
        }

        /// <summary>
        /// A z of 3 gives the mask 0x08; a z from 8 to 31 gives 0, which draws nothing.
        /// </summary>
        public void FBWrite(byte x, byte y, byte z)
        {
            WriteToFrameBuffer(x, y, (byte)(1 << z));
        }

        public void CubePushFrameBuffer()
        {
            CubePush(frameBuffer);
        }

        public void CubePush(byte[,] data)
        {
            int level, led;
            int bufferpos = 0;
            byte[] dataBuff = new byte[200];
            // The packet is 0xFF, 0x00, then the 64 grid bytes; a data byte of 0xFF is sent twice
            // so it is not taken for a sync byte, which caps the length at 130 bytes.
            dataBuff[bufferpos++] = DataSync;
            dataBuff[bufferpos++] = SubCmdLedDataPackage;

            for (level = 0; level < 8; level++)
            {
                for (led = 0; led < 8; led++)
                {
                    dataBuff[bufferpos++] = data[level, led];
                    if (data[level, led] == DataSync)
                    {
                        dataBuff[bufferpos++] = data[level, led];
                    }
                }
            }
            if (serialPort.IsOpen)
            {
                serialPort.Write(dataBuff, 0, bufferpos);
            }
        }
    }
}
