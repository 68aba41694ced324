/*
 * Turns Leap frames into cube images. Each frame it clears the shared grid and marks the voxel
 * under the index fingertip. A pinch draws into a persistent canvas and an index-middle touch
 * erases from it; then it merges the canvas and pushes the result.
 */
using System;
using Leap;

namespace LeapCube
{

	public class LeapListener : Listener
	{
		private byte x;
		private byte y;
		private Cube cube;
		private byte z = 0;
		
		private byte[,] canvas = new byte[8,8];
		
		private Finger indexFinger = new Finger();
        private Finger middleFinger = new Finger();
		private Finger thumb = new Finger();
		
		private object thisLock = new object();
		
		public LeapListener ()
		{
		}
		
		
		
		private void SafeWriteLine(String line)
		{
			lock(thisLock)
			{
				Console.WriteLine(line);
			}
		}
		
		public override void OnInit(Controller controller) 
		{
			SafeWriteLine("Initialized");
			// Main assigns MainClass.cube before it adds the listener, so the cube already exists
			// here.
			cube = MainClass.cube;
		}

		public override void OnConnect(Controller controller) 
		{
			SafeWriteLine("Connected");
		}

		public override void OnDisconnect(Controller controller) 
		{
			SafeWriteLine("Disconnected");
		}

		public override void OnExit(Controller controller)
		{
			SafeWriteLine("Exited");
		}
		
		private void DrawOnCanvas(byte x, byte y, byte z){
			if(x < 8 && y < 8 && z < 255){
				canvas[y,x] |= z;
				SafeWriteLine("canvas:" + "\tx=" + x + "\ty=" + y + "\tz" + z);
			}
		}
		private void EraseFromCanvas(byte x, byte y, byte z){
			if(x < 8 && y < 8 && z < 255){
				// Inverting the mask keeps every other layer, so 16 becomes 0xEF.
				z = (byte)~z;
				canvas[y,x] &= z;
				SafeWriteLine("erasing");
			}
				
		}
		
		public override void OnFrame(Controller controller)
		{
			
			
			cube.ClearFrameBuffer();
             
			Frame frame = controller.Frame();
			
			foreach (Hand hand in frame.Hands)
			{
					
				foreach(Finger finger in hand.Fingers){
					if(finger.Type == Finger.FingerType.TYPE_INDEX)
						indexFinger = finger;
					if(finger.Type == Finger.FingerType.TYPE_MIDDLE)
						middleFinger = finger;
					if(finger.Type == Finger.FingerType.TYPE_THUMB)
						thumb = finger;
					
					
					// Uses 22.5 mm cells over 180 mm, so a tip at x = 0 gives floor(90/22.5) = 4.
					x = (byte)Math.Floor((indexFinger.TipPosition.x + 90)* (1/22.5f));
					
					
					// Height is shifted down by minDistance first, so y = 200 gives row 4 and y =
					// 290 gives 8, which the range checks reject.
					y = (byte)Math.Floor((indexFinger.TipPosition.y + 90 - MainClass.minDistance)* (1/22.5f));
					
					// Depth is inverted and turned into a one-bit layer mask, so z = 0 gives 1<<4
					// = 16.
					z = (byte)( 1<<(byte)Math.Floor((indexFinger.TipPosition.z * (-1) + 90) * (1/22.5f)) );
					
               		cube.WriteToFrameBuffer(x, y, z);
					
					
				}
			}
			
			
			// Index and thumb tips within 20 mm on every axis draw the current voxel.
			if(indexFinger.TipPosition.x - thumb.TipPosition.x < 20
				&& indexFinger.TipPosition.x - thumb.TipPosition.x > -20
				&& indexFinger.TipPosition.y - thumb.TipPosition.y < 20
				&& indexFinger.TipPosition.y - thumb.TipPosition.y > -20
				&& indexFinger.TipPosition.z - thumb.TipPosition.z < 20
				&& indexFinger.TipPosition.z - thumb.TipPosition.z > -20
				&& x < 8 && y < 8){
				
				DrawOnCanvas(x,y,z);
				
			}
			// Runs after drawing, so if both touches happen in one frame, the voxel ends up
			// erased.
			if(indexFinger.TipPosition.x - middleFinger.TipPosition.x < 20
				&& indexFinger.TipPosition.x - middleFinger.TipPosition.x > -20
				&& indexFinger.TipPosition.y - middleFinger.TipPosition.y < 20
				&& indexFinger.TipPosition.y - middleFinger.TipPosition.y > -20
				&& indexFinger.TipPosition.z - middleFinger.TipPosition.z < 20
				&& indexFinger.TipPosition.z - middleFinger.TipPosition.z > -20
				&& x < 8 && y < 8){
				
				EraseFromCanvas(x,y,z);
				
			}
			cube.CubePushCanvas(canvas);
			cube.CubePushFrameBuffer();
			
		}
		
		
	}
}
