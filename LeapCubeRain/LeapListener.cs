/*
 * A Leap Motion listener that turns tracked hands into voxels and drives the rain animation.
 * OnConnect starts a 50 ms timer whose ticks call Rain.Raining on a pool thread. OnFrame, on the
 * tracking thread, marks palm and fingertip voxels and pushes the buffer, and both paths lock the
 * shared cube. Fingertips also form the rain cloud until the fish timer sets pullStopper; after
 * that, seeing fingers starts the vortex.
 */
using System;
using System.Timers;
using Leap;
using Object = System.Object;

namespace LeapCube
{

    public class LeapListener : Listener
    {
        byte x, y, z;
        Cube cube;
        Timer timer = new Timer();
        Rain rain;

        /// <summary>
        /// Serializes console output from the Leap callback threads.
        /// </summary>
        private Object thisLock = new Object();

        private void SafeWriteLine(string line)
        {
            lock(thisLock)
            {
                Console.WriteLine(line);
            }
        }

        void SetTimer()
        {
            timer = new Timer(50);
            timer.Elapsed += OnTimedEvent;
            timer.AutoReset = true;
            timer.Enabled = true;
        }

        private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            rain.Raining();
        }

        public override void OnInit(Controller controller)
        {
            cube = MainClass.cube;
            rain = new Rain();
            SafeWriteLine("Initialized");
        }

        public override void OnConnect(Controller controller)
        {
            SafeWriteLine("Connected");
            SetTimer();
        }

        public override void OnDisconnect(Controller controller)
        {
            SafeWriteLine("Disconnected");
        }

        /// <summary>
        /// Pushes a blank frame so the cube goes dark, then stops the animation timer.
        /// </summary>
        public override void OnExit(Controller controller)
        {
            lock (cube)
            {
                cube.ClearFrameBuffer();
                cube.CubePushFrameBuffer();
            }
            timer.Stop();
            timer.Dispose();
            SafeWriteLine("Exited");
        }

        public override void OnFrame(Controller controller)
        {
            Frame frame = controller.Frame();

            // Rain.Raining draws on the timer's thread
            lock (cube)
            {
                rain.raincloud.Clear();
                foreach (Hand hand in frame.Hands)
                {
                    // One voxel spans 22.5 mm and x is flipped: a palm x of 0 gives floor(−90 ×
                    // −0.0444) = 4, and an x of 90 gives 0. Height is offset by minDistance, so a
                    // y of 110 lands on level 0 and a y of 290 reaches 8, which WriteToFrameBuffer
                    // drops.
                    x = (byte) Math.Floor((hand.PalmPosition.x - 90) * -0.044444444444444f);
                    y = (byte) Math.Floor((hand.PalmPosition.y + 90 - MainClass.minDistance) * 0.044444444444444f);
                    z = (byte) (1 << (byte) Math.Floor((hand.PalmPosition.z * -1 - 90) * -0.044444444444444f));
                    cube.WriteToFrameBuffer(x, y, z);
                    foreach (Finger finger in hand.Fingers)
                    {
                        x = (byte) Math.Floor((finger.TipPosition.x - 90) * -0.044444444444444f);
                        // Fingertips go to the top level, which Raining clears on every tick.
                        y = 7;
                        z = (byte) (1 << (byte) Math.Floor((finger.TipPosition.z * -1 - 90) * -0.044444444444444f));
                        // Create rain cloud
                        if (!Rain.pullStopper)
                        {
                            cube.WriteToFrameBuffer(x, y, z);
                            // Stores x and the z mask, matching WriteToFrameBuffer's arguments
                            // when Rain drops from the cloud.
                            rain.raincloud.Add(new byte[2] { x, z });
                        }
                        else
                        {
                            Rain.stopperPulled = true;
                        }
                    }
                }
                cube.CubePushFrameBuffer();
            }
        }

    }
}
