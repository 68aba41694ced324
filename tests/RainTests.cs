/*
 * Tests the rain program. A Leap hand shows its palm, and its fingertips become a rain cloud on
 * the top level. Each call to Rain.Raining is one tick: water fills the cube level by level,
 * bubbles rise and fish swim in. Once the stopper is pulled, a vortex runs down and fish fly out
 * until the program ends. State lives in statics of MainClass and Rain, so each test sets what it
 * relies on. Private fields and the timer handler are reached through Setup.Get, Setup.Set and
 * reflection.
 */
extern alias LeapCubeRain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Timers;
using Leap;
using LeapCubeRain::LeapCube;
using Xunit;

public class RainTests
{
    // Palms at level 4, row 4, LED 4; ten fingertips along row 4, LEDs 0 to 7.
    const string TwoHands = "-10 210 11 -10 250 -79 -10 250 -56 -10 250 -34 -10 250 -11 -10 250 11;"
                          + "-10 210 11 -10 250 34 -10 250 56 -10 250 79";

    static Cube Connect(CubePort port)
    {
        MainClass.cube = new Cube();
        MainClass.cube.serialPort.PortName = port.Link;
        MainClass.cube.Connect();
        return MainClass.cube;
    }

    /// <summary>
    /// Levels and Rows list, in ascending order, the levels or the rows that hold at least one lit
    /// LED anywhere in the cube.
    /// </summary>
    static int[] Levels(Cube cube) => Enumerable.Range(0, 8).Where(level => Enumerable.Range(0, 8).Any(row => cube.frameBuffer[level, row] != 0)).ToArray();

    static int[] Rows(Cube cube) => Enumerable.Range(0, 8).Where(row => Enumerable.Range(0, 8).Any(level => cube.frameBuffer[level, row] != 0)).ToArray();

    [Fact]
    public void StartsAndQuitsOnAnEmptyLineClearingTheCube()
    {
        using var port = new CubePort();
        // run is a private static and keeps its value between tests, so it is set to true before
        // Main is invoked.
        Setup.Set(typeof(MainClass), "run", true);
        // The first input line is not empty and is passed over. The empty second line quits and
        // leaves the cube dark.
        string output = Setup.Run(typeof(MainClass), port, "not empty\n\n", TwoHands);
        Assert.Equal("Initialized\nConnected\nPress enter to quit.\nExited\n", output);
        Assert.Null(Console.In.ReadLine());
        Assert.Equal(new byte[64], port.Frames().Last());
        Assert.False(MainClass.cube.serialPort.IsOpen);
    }

    [Fact]
    public void StartsWithoutTheCube()
    {
        StringWriter output = Setup.Output();
        var cube = new Cube();
        cube.serialPort.PortName = Path.Combine(Path.GetTempPath(), "no-cube");
        // The port path does not exist, so connecting fails and prints a message. Pushing a frame
        // afterwards must still return without throwing.
        cube.Connect();
        Assert.StartsWith("Cube not connected. Error:", output.ToString());
        cube.CubePushFrameBuffer();
    }

    [Fact]
    public void HandShowsPalmAndFingertipsAsRainCloudOnTheTopLevel()
    {
        using var port = new CubePort();
        Connect(port);
        // With pullStopper false, the fingertips form a cloud instead of pulling the stopper.
        Rain.pullStopper = false;
        Setup.Feed(new LeapListener(), TwoHands);
        // Both palms land on LED 4 of row 4 on level 4. The eight tips, 22 to 23 mm apart in z,
        // each light one LED of row 4 on level 7.
        Assert.Equal(Setup.Frame((4, 4, 1 << 4), (7, 4, 0xFF)), port.Frames().Last());
    }

    [Fact]
    public void RainAndTrackingFramesDoNotRunIntoEachOther()
    {
        // The timer's rain while the tracking thread redraws the cloud: no throw, and each pushed frame holds it all.
        using var port = new CubePort();
        Connect(port);
        Rain.pullStopper = false;
        var listener = new LeapListener();
        Controller hand = Setup.Leap(TwoHands);
        listener.OnInit(hand);
        var rain = (Rain) Setup.Get(typeof(LeapListener), "rain", listener);
        bool tracking = true;
        // This second thread calls OnFrame without pause until the loop below ends.
        var frames = new System.Threading.Thread(() => { while (tracking) listener.OnFrame(hand); });
        frames.Start();
        try
        {
            for (int i = 0; i < 100000; i++)
            {
                // Resetting water and waterLevel on every tick keeps the water from building up
                // over the 100000 ticks.
                rain.water = rain.waterLevel = 0;
                rain.Raining();
            }
        }
        finally
        {
            tracking = false;
            // The finally block stops the thread even when Raining throws, so the exception fails
            // the test rather than leaving the thread running.
            frames.Join();
        }
        // Every frame that reached the port must still hold the whole cloud: byte 0xFF at level 7,
        // row 4.
        Assert.All(port.Frames(), frame => Assert.Equal(0xFF, frame[7 * 8 + 4]));
    }

    [Fact]
    public void RainFillsTheWaterLevelByLevelThenTheCubeShiftsUp()
    {
        using var port = new CubePort();
        Cube cube = Connect(port);
        Rain.pullStopper = false;
        var listener = new LeapListener();
        // One hand whose three tips sit at z -79, -56 and -34, which are LEDs 0, 1 and 2 of row 4,
        // forms the cloud.
        Setup.Feed(listener, "-10 210 11 -10 250 -79 -10 250 -56 -10 250 -34");
        var rain = (Rain) Setup.Get(typeof(LeapListener), "rain", listener);
        // Clearing the cube leaves only the rain drawn from here on.
        cube.ClearFrameBuffer();
        rain.Raining();
        rain.Raining();
        rain.Raining();
        // After three ticks a drop hangs at level 6 under one of the three tips, so its byte is 1,
        // 2 or 4. One more tick moves it to level 5.
        byte drop = cube.frameBuffer[6, 4];
        Assert.Contains(drop, new byte[] { 1, 2, 4 });
        rain.Raining();
        Assert.Equal((0, drop), (cube.frameBuffer[6, 4], cube.frameBuffer[5, 4]));

        var planes = new List<int>();
        // Ticks until waterLevel passes 6, at most 1000 times, noting each level the first time
        // all 64 of its LEDs are lit.
        for (int i = 0; i < 1000 && rain.waterLevel <= 6; i++)
        {
            rain.Raining();
            planes.AddRange(Enumerable.Range(0, 8).Where(level => !planes.Contains(level) && Enumerable.Range(0, 8).All(row => cube.frameBuffer[level, row] == 0xFF)));
        }
        // Levels are expected to fill in order, from 1 up to 7.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, planes);
        // With the cube full, one more tick shifts everything up a level: the marker byte 0x81
        // moves from level 3 to level 4. Raining has also stopped.
        cube.frameBuffer[3, 0] = 0x81;
        rain.Raining();
        Assert.Equal((0, 0x81), (cube.frameBuffer[3, 0], cube.frameBuffer[4, 0]));
        Assert.False(rain.canRain);
        // fishSpawnTimer is a private static timer that is now running. It is stopped so it cannot
        // add fish during later tests.
        var fishTimer = (Timer) Setup.Get(typeof(Rain), "fishSpawnTimer");
        Assert.True(fishTimer.Enabled);
        fishTimer.Stop();
    }

    [Fact]
    public void BubblesRiseAndGrowThenFishSwimInFromEitherSide()
    {
        Cube cube = MainClass.cube = new Cube();
        // Each of these statics is reset: the stopper is in and the bubble and fish lists start
        // empty. The cube is never connected, since only frameBuffer is read.
        Rain.stopperPulled = false;
        var bubbles = (IList) Setup.Get(typeof(Rain), "bubbles");
        var fishes = (IList) Setup.Get(typeof(Rain), "fishes");
        bubbles.Clear();
        fishes.Clear();
        var rain = new Rain { canRain = false };
        // With rain off, 21 ticks light level 0 only, and nine more show bubbles on levels 2 to 4.
        for (int i = 0; i < 21; i++)
            rain.Raining();
        Assert.Equal(new[] { 0 }, Levels(cube));
        for (int i = 0; i < 9; i++)
            rain.Raining();
        Assert.Equal(new[] { 2, 3, 4 }, Levels(cube));

        // Each fish enters at row 0 or row 7 and comes a row further each third tick.
        var sides = new HashSet<int>();
        // Up to 64 fish are started, each with empty lists and a new Rain, until both entry rows 0
        // and 7 have been seen.
        for (int fish = 0; fish < 64 && sides.Count < 2; fish++)
        {
            bubbles.Clear();
            fishes.Clear();
            rain = new Rain { canRain = false };
            // OnTimedEvent is the private static timer handler. It is called directly, with null
            // sender and arguments, to add a fish at once.
            typeof(Rain).GetMethod("OnTimedEvent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });
            int side = -1;
            for (int tick = 3; tick <= 18; tick += 3)
            {
                rain.Raining();
                rain.Raining();
                rain.Raining();
                if (tick < 9)
                    continue;
                int[] rows = Rows(cube);
                if (tick == 9)
                    side = rows.Single();
                // Coming from row 0, the leading row is tick/3 - 3, giving rows 0, 1, 2 and 3 at
                // ticks 9, 12, 15 and 18. Coming from row 7, it is 10 - tick/3, giving rows 7, 6,
                // 5 and 4. Every lit level stays between 1 and 6.
                Assert.Equal(side == 0 ? tick / 3 - 3 : 10 - tick / 3, side == 0 ? rows.Max() : rows.Min());
                Assert.All(Levels(cube), level => Assert.InRange(level, 1, 6));
            }
            sides.Add(side);
        }
        Assert.Equal(new HashSet<int> { 0, 7 }, sides);
    }

    [Fact]
    public void FingersPullTheStopperThenVortexAndFlyingFishEndTheProgram()
    {
        using var port = new CubePort();
        Cube cube = Connect(port);
        StringWriter output = Setup.Output();
        // hand is a controller whose one frame is a palm and a thumb tip. Clearing the variable
        // afterwards means the next Controller finds no frames file. Its AddListener therefore
        // only calls OnInit, and OnFrame is left to this test.
        Controller hand = Setup.Leap("-10 210 11 -10 250 -79");
        Environment.SetEnvironmentVariable("LEAP_FRAMES", null);
        var controller = new Controller();
        var listener = new LeapListener();
        // The private statics controller and listener of MainClass are set to these objects before
        // the program is driven to its end below.
        Setup.Set(typeof(MainClass), "controller", controller);
        Setup.Set(typeof(MainClass), "listener", listener);
        controller.AddListener(listener);
        Rain.pullStopper = true;
        Rain.stopperPulled = false;
        // With pullStopper set, the fingertip pulls the stopper instead of forming a cloud, so
        // only the palm shows.
        listener.OnFrame(hand);
        Assert.True(Rain.stopperPulled);
        Assert.Equal(Setup.Frame((4, 4, 1 << 4)), port.Frames().Last());

        var rain = (Rain) Setup.Get(typeof(LeapListener), "rain", listener);
        rain.canRain = false;
        var lowest = new List<int>();
        // Over 600 ticks the lowest lit level, noted when first seen, runs from 7 down to 0 as the
        // vortex descends.
        for (int i = 0; i < 600; i++)
        {
            rain.Raining();
            int[] levels = Levels(cube);
            if (levels.Length > 0 && !lowest.Contains(levels[0]))
                lowest.Add(levels[0]);
        }
        Assert.Equal(new[] { 7, 6, 5, 4, 3, 2, 1, 0 }, lowest);
        bool flownOut = false;
        // Ticks until the port closes, at most 1000 times. flownOut is set once all lit LEDs are
        // on level 5 or above; an empty cube does not count, since DefaultIfEmpty gives 0.
        for (int i = 0; i < 1000 && cube.serialPort.IsOpen; i++)
        {
            rain.Raining();
            flownOut |= Levels(cube).DefaultIfEmpty(0).Min() >= 5;
        }
        Assert.True(flownOut);
        Assert.EndsWith("Exited\n", output.ToString());
        // The program ends by printing Exited and pushing a dark frame.
        Assert.Equal(new byte[64], port.Frames().Last());
    }

    [Fact]
    public void MeshImporterReadsOnlyVertexLines()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "# mesh\nv 1 -0.5 2.25\nvn 0 1 0\nvt 0.5 0.5\nf 1 2 3\nv 0 0 -1\n");
        // Only lines beginning with v become vertices, each coordinate multiplied by 1e6, while
        // vn, vt, f and comment lines are skipped. The scale comes out as 1 and the position as 4,
        // 4, 4.
        Mesh mesh = MeshImporter.Import(path);
        Assert.Equal(new[] { new Vertex(1e6f, -0.5e6f, 2.25e6f), new Vertex(0, 0, -1e6f) }, mesh.vertices);
        Assert.Equal((1f, 4f, 4f, 4f), (mesh.scale, mesh.pos_x, mesh.pos_y, mesh.pos_z));
    }

    [Fact]
    public void ShiftMovesLevelsDownOntoTheWaterOrUpClearingTheBottom()
    {
        Cube cube = MainClass.cube = new Cube();
        cube.frameBuffer[2, 0] = 0x01;
        cube.frameBuffer[3, 0] = 0x02;
        cube.frameBuffer[6, 1] = 0x04;
        // Shifts levels 2 to 6 down by 1 with true. Level 2's 0x01 goes to level 1, and level 3's
        // 0x02 ends on level 2 together with the 0x01, giving 0x03. Level 6's 0x04 goes to level
        // 5, leaving level 6 empty.
        Draw.shift(axis.AXIS_Z, -1, 2, 6, true);
        Assert.Equal(Setup.Frame((1, 0, 0x01), (2, 0, 0x03), (5, 1, 0x04)), cube.frameBuffer.Cast<byte>());
        // Shifts all levels up by 1 with false, leaving level 0 dark.
        Draw.shift(axis.AXIS_Z, 1, 0, 7, false);
        Assert.Equal(Setup.Frame((2, 0, 0x01), (3, 0, 0x03), (6, 1, 0x04)), cube.frameBuffer.Cast<byte>());
    }

    [Fact]
    public void RotateTurnsAboutEachAxisByDegrees()
    {
        // Angles are in degrees. A turn of 90 about X takes +y to +z, about Y takes +x to -z, and
        // about Z takes +x to +y, leaving the coordinate on the turning axis as it was. In the
        // vertex form, -x turned by 90 about X and -90 about Z ends at +y.
        var cases = new[]
        {
            (Graphx3D.Rotate(new Vertex(0, 1e6f, 0), axis.AXIS_X, 90), new Vertex(0, 0, 1e6f)),
            (Graphx3D.Rotate(new Vertex(1e6f, 5, 0), axis.AXIS_Y, 90), new Vertex(0, 5, -1e6f)),
            (Graphx3D.Rotate(new Vertex(1e6f, 0, 7), axis.AXIS_Z, 90), new Vertex(0, 1e6f, 7)),
            (Graphx3D.Rotate(new Vertex(-1.5e6f, 0, 0), new Vertex(90, 0, -90)), new Vertex(0, 1.5e6f, 0)),
        };
        foreach (var (turned, expected) in cases)
        {
            // A tolerance of 2 on values near a million absorbs float rounding.
            Assert.Equal(expected.x, turned.x, 2.0);
            Assert.Equal(expected.y, turned.y, 2.0);
            Assert.Equal(expected.z, turned.z, 2.0);
        }
    }
}
