/*
 * Runs the rain show one timer tick at a time, with Raining picking a stage from canRain and
 * stopperPulled. First, drops from the hand's cloud fall onto a rising water surface until it
 * reaches level 7. Then bubbles and fish swim while a timer sets pullStopper. Once fingers are
 * seen after that, a spinning vortex sinks and a last fish rises, spins and calls MainClass.Quit.
 * Drawing edits the shared frame buffer under a lock on the cube, and LeapListener.OnFrame sends
 * it.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace LeapCube
{
    public class Rain
    {
        /// <summary>
        /// Each 32 drops raise the water one level, so 224 drops reach level 7.
        /// </summary>
        public int water; // Amount of water in cube
        public byte waterLevel;
        public bool canRain = true;
        public List<byte[]> raincloud;
        Mesh bubble, fish, vortex;
        static List<Mesh> bubbles = new List<Mesh>();
        static List<Mesh> fishes = new List<Mesh>();
        static bool spawnFish = false;
        static Timer fishSpawnTimer = new Timer();
        static Timer vortexTimer = new Timer();
        static int fishSpawnDelay = 5000;
        int bubbleCount;
        Random rnd;
        /// <summary>
        /// Shared by the drop pacing and by MakeBubbles; both reset it to 0.
        /// </summary>
        int iterations;
        float vortexHeight = 8;
        float vortexSpeed = 2;
        public static bool pullStopper = false;
        /// <summary>
        /// pullStopper is set by the fish timer and tells OnFrame to stop drawing the cloud;
        /// stopperPulled is then set by OnFrame when fingers are seen, which switches Raining to
        /// the vortex.
        /// </summary>
        public static bool stopperPulled = false;

        public Rain()
        {
            raincloud = new List<byte[]>();
            rnd = new Random();
            bubble = MeshImporter.Import("sphere.obj");
            fish = MeshImporter.Import("fish.obj");
            fish.pos_x = 4.0f;
            fish.pos_y = -4.0f;
            fish.pos_z = 4.0f;
            fish.rot_x = 90.0f;
            fish.rot_z = -90.0f;
            vortex = MeshImporter.Import("vortex.obj");
            iterations = 0;
        }

        public void Raining()
        {
            if (canRain) // Do water then bubbles
            {
                // LeapListener.OnFrame fills the rain cloud and the frame buffer on the tracking thread
                lock (MainClass.cube)
                {
                    Draw.clearplane_z(7);
                    // This tests the level from the previous tick, so the tick that raises it to 7
                    // still draws, and the next tick ends the rain stage.
                    if (waterLevel <= 6)
                    {
                        waterLevel = (byte)(water / 32);
                        // Drops move down one level, and the surface level keeps what it holds
                        // plus what lands on it.
                        Draw.shift(axis.AXIS_Z, -1, waterLevel, 6, true);
                        if (waterLevel > 0)
                        {
                            Draw.setplane_z(waterLevel);
                            // Clears every level under the surface: a waterLevel of 3 clears 0, 1
                            // and 2 and sets 3, so the water shows as a single plane.
                            for (int i = waterLevel - 1; i >= 0; i--)
                            {
                                Draw.clearplane_z(waterLevel - i - 1);
                            }
                        }

                        // Create rain from hand
                        if (raincloud.Count > 2)
                        {
                            byte[] drop = raincloud[rnd.Next(raincloud.Count)];
                            iterations++;
                            if (iterations % 3 == 0)
                            {
                                MainClass.cube.WriteToFrameBuffer(drop[0], 6, drop[1]);
                                water = (water + 1) % 512;
                                iterations = 0;
                            }
                        }
                    }
                    else
                    {
                        // Shifts everything up once, which clears level 0, then starts the fish
                        // timer; later ticks take the bubble branch.
                        Draw.shift(axis.AXIS_Z, 1, 0, 7, false);
                        canRain = false;
                        SetTimer();
                    }
                }
            }
            else
            {
                if (!stopperPulled)
                {
                    lock (MainClass.cube)
                    {
                        MakeBubbles(21);
                    }
                }
                else
                {
                    ShowVortex();
                }
            }
        }

        static void SetTimer()
        {
            // The first fish and pullStopper come after fishSpawnDelay, which is 5 s.
            fishSpawnTimer = new Timer(fishSpawnDelay);
            if (stopperPulled)
            {
                vortexTimer = new Timer(50);
            }
            fishSpawnTimer.Elapsed += OnTimedEvent;
            fishSpawnTimer.AutoReset = true;
            fishSpawnTimer.Enabled = true;
        }

        static void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            spawnFish = true;
            if (!pullStopper)
            {
                pullStopper = true;
            }
        }

        void MakeBubbles(int delay) 
        {
            iterations++;
            if (iterations % delay == 0) 
            {
                // Bubbles start on level 0 in a random column, and the scale of 1e-7 gives 0.1
                // voxels per mesh unit.
                bubbles.Add(new Mesh(bubble.vertices, 1e-07f, rnd.Next(8), 0, rnd.Next(8), 0, 0, 0));
                iterations = 0;
            }

            if (spawnFish)
            {
                int fishSide = rnd.Next(2);
                if (fishSide == 1)
                {
                    // Fish from side 1 start at x = −4 with rot_y 180 and move +1 per draw; the
                    // others start at x = 12 with rot_y 0 and move −1. Their height is 3 to 5.
                    fishes.Add(new Mesh(fish.vertices, 1.5e-06f, -4.0f, rnd.Next(3, 6), rnd.Next(8), 90, 180, 0));
                }
                else
                {
                    fishes.Add(new Mesh(fish.vertices, 1.5e-06f, 12.0f, rnd.Next(3, 6), rnd.Next(8), 90, 0, 0));
                }
                delay = 99;
                fishSpawnTimer.Interval = 2000;
                spawnFish = false;
            }

            // Redraws after clearing on every third call, and on any call that spawns a bubble.
            if (iterations % 3 == 0)
            {
                MainClass.cube.ClearFrameBuffer();
                for (int i = 0; i < bubbles.Count; i++)
                {
                    foreach(Vertex v in bubbles[i].vertices)
                    {
                        MainClass.cube.FBWrite((byte) (bubbles[i].pos_x + (v.x * (bubbles[i].scale))),
                                               (byte) (bubbles[i].pos_y + (v.y * (bubbles[i].scale))),
                                               (byte) (bubbles[i].pos_z + (v.z * (bubbles[i].scale))));
                    }
                    // Rebuilt because the list holds struct copies; each draw lifts the bubble one
                    // level and grows its scale by 3e-7.
                    bubbles[i] = new Mesh(bubbles[i].vertices, bubbles[i].scale + 3e-07f, bubbles[i].pos_x, bubbles[i].pos_y + 1, bubbles[i].pos_z, bubbles[i].rot_x, bubbles[i].rot_y, bubbles[i].rot_z);
                    if (bubbles[i].pos_y > 8)
                    {
                        bubbles.Remove(bubbles[i]);
                    }
                }

                for (int i = 0; i < fishes.Count; i++)
                {
                    foreach(Vertex v in fishes[i].vertices)
                    {
                        Vertex rotVertex = Graphx3D.Rotate(v, new Vertex(fishes[i].rot_x, fishes[i].rot_y, fishes[i].rot_z));
                        MainClass.cube.FBWrite((byte) (fishes[i].pos_x + (rotVertex.x * (fishes[i].scale))),
                                               (byte) (fishes[i].pos_y + (rotVertex.y * (fishes[i].scale))),
                                               (byte) (fishes[i].pos_z + (rotVertex.z * (fishes[i].scale))));
                    }

                    int direction = 1;
                    if (fishes[i].rot_y == 0.0f) 
                    { 
                        direction = -1; 
                    }
                    if (fishes[i].pos_x <= 12.0f && fishes[i].pos_x >= -4.0f)
                    {
                        fishes[i] = new Mesh(fishes[i].vertices, fishes[i].scale, fishes[i].pos_x + direction, fishes[i].pos_y, fishes[i].pos_z, fishes[i].rot_x, fishes[i].rot_y, fishes[i].rot_z);
                    }
                    else
                    {
                        fishes.RemoveAt(i);
                    }
                }
            }
        }

        void ShowVortex()
        {
            // Sinking from height 8 to −24 by 0.05 a tick takes 640 ticks, about 32 s at 50 ms,
            // while the spin grows by 0.05 degrees a tick to about 34.
            if (vortexHeight > -24.0f)
            {
                lock (MainClass.cube)
                {
                    MainClass.cube.ClearFrameBuffer();
                    foreach (Vertex v in vortex.vertices)
                    {
                        Vertex rotVertex = Graphx3D.Rotate(v, axis.AXIS_Y, vortex.rot_y);
                        MainClass.cube.FBWrite((byte) (4 + (rotVertex.x * 5e-6f)),
                                               (byte) (vortexHeight + (rotVertex.y * 5e-6f)),
                                               (byte) (4 + (rotVertex.z * 5e-6f)));
                    }
                    vortexHeight -= 0.05f;
                    vortexSpeed += 0.05f;
                    vortex.rot_y += vortexSpeed;
                }
            }
            else
            {
                flyingFish();
            }
        }

        void flyingFish()
        {
            // Not around MainClass.Quit below, which waits for the tracking thread
            lock (MainClass.cube)
            {
                MainClass.cube.ClearFrameBuffer();

                foreach (Vertex v in fish.vertices)
                {
                    Vertex rotVertex = Graphx3D.Rotate(v, new Vertex(fish.rot_x, fish.rot_y, fish.rot_z));
                    MainClass.cube.FBWrite((byte) (fish.pos_x + (rotVertex.x * (1.5e-6f))),
                                           (byte) (fish.pos_y + (rotVertex.y * (1.5e-6f))),
                                           (byte) (fish.pos_z + (rotVertex.z * (1.5e-6f))));
                }
            }

            // The fish rises 0.25 a tick from −4 to 4 (32 ticks), spins rot_z from −90 to 990,
            // three turns in 72 ticks, then rises to 16 (48 ticks) and quits.
            if (fish.pos_y < 16.0f)
            {
                if (fish.pos_y < 4.0f)
                {
                    fish.pos_y += 0.25f;
                }
                else if (fish.rot_z < 990.0f)
                {
                    fish.rot_z += 15;
                }
                else
                {
                    fish.pos_y += 0.25f;
                }
            }
            else
            {
                MainClass.Quit();
            }

        }
    }
}
