/*
 * Drives an 8x8x8 LED cube over a serial port using an 8x8 byte grid, where each byte is a bitmask
 * of lit z layers for one column. Callers clear the grid, OR voxels and a canvas into it, and then
 * CubePush frames it and writes it out. The grid is static, so every Cube instance shares it.
 */
using System;
using System.IO.Ports;

namespace LeapCube{
	public class Cube{
		
		public SerialPort serialPort;
		public static byte [,] frameBuffer;
		
		public Cube ()
		{
			serialPort = new SerialPort();
			ClearFrameBuffer();
			Console.WriteLine("DataBits: " + serialPort.DataBits);
			Console.WriteLine("Handshake: " + serialPort.Handshake);
			Console.WriteLine("Portname: " + serialPort.PortName);
		}
		
		public void Connect(){
			serialPort.Open();
			
		}
		
		public void Disconnect(){
			serialPort.Close();
		}
		
		public void ClearFrameBuffer(){
			// A new array is all zeros, which switches every voxel off; the constructor calls this
			// so the grid exists before any write.
			frameBuffer = new byte [8,8];
		}
		
		public void WriteToFrameBuffer(byte x, byte y, byte z){
			if(x < 8 && y < 8 && z < 255){
				// z is a layer mask, so 16 lights layer 4; both branches leave the old bits ORed
				// with the new ones.
				if(frameBuffer[y,x] == 0)
					frameBuffer[y,x] = z;
				else
					frameBuffer[y,x] |= z;
			}
				
		}
		
		public void CubePushFrameBuffer(){
			this.CubePush(frameBuffer);
		}
		
				
		public void CubePushCanvas(byte [,] canvas){
			if(canvas.Length <= 64){
				for(int i = 0; i < 8; i++){
					for(int j = 0; j < 8; j++){
						// ORs the canvas into the grid, so drawn voxels add to whatever was
						// already written this frame.
						frameBuffer[i,j] |= canvas[i,j];
					}
				}
			}
			else
				Console.WriteLine("Error: canvas array out of bounds.");
			
		}
		
		public void CubePush(byte[,] data){
			int x, y;
			int index = 0;
			byte[] buffer = new byte[200];
			// The frame starts with the header pair 0xFF 0x00, followed by 64 bytes taken in
			// data[x,y] order.
			buffer[index++] = 0xFF;
            buffer[index++] = 0x00;
			for (x=0;x<8;x++) {
				for (y=0;y<8;y++) {
					buffer[index++] = data[x,y];
					// A data byte of 0xFF is sent twice so it can be told apart from the header,
					// which keeps the frame within 2 + 128 bytes.
					if (data[x,y] == 0xFF) {
                        buffer[index++] = data[x, y];
					}
				}
			}
			serialPort.Write(buffer, 0, index);
		}
		
		
		
	}
}
