using System;
using Leap;

namespace LeapCube
{
    public class LeapListener : Listener
    {

        // Used for mapping hand or finger position to display coordinates.
	private const float PALM_POS_MAX = 90;
	/// <summary>
	/// DISP_RES_MULT is 8/180, so a coordinate in -90..90 maps onto 0..8 after flooring. For
	/// example, 0 gives 4 and -45 gives 2.
	/// </summary>
	private const float DISP_RES_MULT = 0.044444446f;


        private byte x, y, z;
        private Cube cube;
        private Object thisLock = new Object();

        private void SafeWriteLine(String line)
        {
            // The lock keeps lines from different callbacks from interleaving.
            lock (thisLock)
            {
                Console.WriteLine(line);
            }
        }

        public override void OnInit(Controller controller)
        {
            SafeWriteLine("Initialized");
            // OnFrame uses cube, so MainClass.cube must already be set when the controller
            // initializes this listener.
            cube = LeapCube.MainClass.cube;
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

        public override void OnFrame(Controller controller)
        {
            // Get the most recent frame
            Frame frame = controller.Frame();
            // Clearing first means only this frame's points are shown, and the buffer is pushed
            // only after all of them are written.
            cube.ClearFrameBuffer();

	    foreach(Hand hand in frame.Hands) {
                x = (byte) Math.Floor( ( hand.PalmPosition.x + PALM_POS_MAX ) * DISP_RES_MULT );
                // minDistance shifts the vertical range so it starts at that height instead of at
                // the device.
                y = (byte) Math.Floor( ( hand.PalmPosition.y + PALM_POS_MAX - LeapCube.MainClass.minDistance ) * DISP_RES_MULT );
                // Unlike x and y, z is stored as a single set bit, not an index. The sign is
                // flipped, so larger Leap z gives a lower bit. For example, z = 0 gives index 4,
                // value 16.
                z = (byte) ( 1 << (byte) Math.Floor( ( hand.PalmPosition.z * -1 + PALM_POS_MAX ) * DISP_RES_MULT ) );

                cube.WriteToFrameBuffer(x, y, z);

                foreach(Finger finger in hand.Fingers) {
                    x = (byte) Math.Floor( ( finger.TipPosition.x + PALM_POS_MAX ) * DISP_RES_MULT );
                    y = (byte) Math.Floor( ( finger.TipPosition.y + PALM_POS_MAX - LeapCube.MainClass.minDistance ) * DISP_RES_MULT );
                    z = (byte) ( 1 << (byte)Math.Floor( ( finger.TipPosition.z  * -1 + PALM_POS_MAX ) * DISP_RES_MULT ) );

                    cube.WriteToFrameBuffer(x, y, z);

                    // Draw the individual bones
                    if(LeapCube.MainClass.showBones) {
                        foreach(Bone.BoneType boneType in Enum.GetValues(typeof(Bone.BoneType))) {
                            Bone bone = finger.Bone(boneType);

                            x = (byte) Math.Floor( ( bone.Center.x + PALM_POS_MAX ) * DISP_RES_MULT );
                            y = (byte) Math.Floor( ( bone.Center.y + PALM_POS_MAX - LeapCube.MainClass.minDistance ) * DISP_RES_MULT );
                            z = (byte) ( 1 << (byte)Math.Floor( ( bone.Center.z  * -1 + PALM_POS_MAX ) * DISP_RES_MULT ) );

                            cube.WriteToFrameBuffer(x, y, z);
                        }
                    }
                }
            }

            cube.CubePushFrameBuffer();
        }
    }
}
