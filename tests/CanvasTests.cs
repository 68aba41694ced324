extern alias CubeCanvas;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using CubeCanvas::LeapCube;
using Xunit;

public class CanvasTests
{
    static void Connect(CubePort port)
    {
        // The listener works on the static MainClass.cube, so each test replaces it with a Cube
        // whose port is this test's pty.
        MainClass.cube = new Cube();
        MainClass.cube.serialPort.PortName = port.Link;
        MainClass.cube.Connect();
    }

    // The index tip at (x, 210, z), level 4; the thumb and middle tips that far from it in x.
    static string Hand(float x, float z, float thumb = -60, float middle = 60) =>
        FormattableString.Invariant($"{x} 180 {z} {x + thumb} 210 {z} {x} 210 {z} {x + middle} 210 {z}");

    [Fact]
    public void StartsListsThePortsAndQuitsOnEnter()
    {
        using var port = new CubePort();
        // One frame and a single empty line of input: Main is expected to start, connect and quit
        // on that line.
        string output = Setup.Run(typeof(MainClass), port, "\n", Hand(10, 79));
        string ports = string.Concat(SerialPort.GetPortNames().Select(name => name + "\n"));
        Assert.StartsWith("DataBits: 8\nHandshake: None\nPortname: ", output);
        Assert.EndsWith("\nGetting serial ports.\n" + ports + "Initialized\nConnected\nPress Enter to quit...\nExited\n", output);
        // Leaving Main closes the serial port.
        Assert.False(MainClass.cube.serialPort.IsOpen);
    }

    [Fact]
    public void IndexTipIsTheCursor()
    {
        using var port = new CubePort();
        Connect(port);
        // A z of 79 lights LED 0 and a z of -79 lights LED 7 of row 4 on level 4. The thumb and
        // middle tips stay 60 mm off, so nothing is drawn.
        Setup.Feed(new LeapListener(), Hand(10, 79), Hand(10, -79), Hand(10, -79));
        List<byte[]> frames = port.Frames(3);
        Assert.Equal(Setup.Frame((4, 4, 0x01)), frames[0]);
        Assert.Equal(Setup.Frame((4, 4, 0x80)), frames[2]);
    }

    [Fact]
    public void PinchDrawsOnTheCanvasWhichStays()
    {
        using var port = new CubePort();
        Connect(port);
        StringWriter output = Setup.Output();
        // With the thumb 5 mm from the index, the hand pinches at z 79, 56.5, 34 and so on down to
        // -78.5. That is one 22.5 mm step per LED, so the eight pinches fill row 4 of level 4.
        IEnumerable<string> pinches = Enumerable.Range(0, 8).Select(led => Hand(10, 79 - 22.5f * led, thumb: 5));
        Setup.Feed(new LeapListener(), pinches.Append(Hand(-50, 79)).Append(Hand(-50, 79)).ToArray());
        Assert.Equal(8, output.ToString().Split("canvas:").Length - 1);
        // Ten frames give ten pushes. After the hand moves to x -50 (row 1), the drawn row stays
        // at 0xFF and the cursor shows alone at row 1.
        Assert.Equal(Setup.Frame((4, 4, 0xFF), (4, 1, 0x01)), port.Frames(10).Last());
    }

    [Fact]
    public void IndexAndMiddleTogetherErase()
    {
        using var port = new CubePort();
        Connect(port);
        StringWriter output = Setup.Output();
        // Draws one LED, erases it with the middle tip at the same point, then moves away, so only
        // the cursor at row 1 is left.
        Setup.Feed(new LeapListener(), Hand(10, 79, thumb: 5), Hand(10, 79, middle: 5), Hand(-50, 79), Hand(-50, 79));
        Assert.Contains("\nerasing\n", output.ToString());
        Assert.Equal(Setup.Frame((4, 1, 0x01)), port.Frames(4).Last());
    }

    /// <summary>
    /// Tips meet when every axis differs by less than 20 mm. A difference of 19 mm on all three
    /// axes, about 32.9 mm in a straight line, still meets, while exactly 20 mm on one axis does
    /// not. In the last case all the tips are at x 100, outside the cube.
    /// </summary>
    [Theory]
    [InlineData("10 180 79 29 229 98 10 210 79", "canvas:")]
    [InlineData("10 180 79 30 210 79 10 210 79", "")]
    [InlineData("10 180 79 10 210 59 10 210 79", "")]
    [InlineData("10 180 79 -50 210 79 10 210 79 -9 191 60", "erasing")]
    [InlineData("10 180 79 -50 210 79 10 210 79 -10 210 79", "")]
    [InlineData("100 180 79 100 210 79 100 210 79", "")]
    public void TipsMeetWithinTwentyMillimetresInsideTheCube(string hand, string printed)
    {
        using var port = new CubePort();
        Connect(port);
        StringWriter output = Setup.Output();
        Setup.Feed(new LeapListener(), hand);
        // The second field of the output, split at newlines and tabs, is the word printed for this
        // frame; it is empty when the frame neither draws nor erases.
        Assert.Equal(printed, output.ToString().Split('\n', '\t')[1]);
    }

    [Fact]
    public void CubePushCanvasMergesTheCanvasIntoTheFrame()
    {
        var cube = new Cube();
        cube.WriteToFrameBuffer(4, 4, 0x01);
        var canvas = new byte[8, 8];
        canvas[4, 4] = 0x80;
        canvas[0, 7] = 0x02;
        // Canvas bytes are ORed into the frame buffer at the same level and row, so 0x01 with 0x80
        // gives 0x81.
        cube.CubePushCanvas(canvas);
        Assert.Equal(Setup.Frame((4, 4, 0x81), (0, 7, 0x02)), Cube.frameBuffer.Cast<byte>());
        StringWriter output = Setup.Output();
        // A canvas larger than 8 by 8 is refused with a message.
        cube.CubePushCanvas(new byte[9, 9]);
        Assert.Equal("Error: canvas array out of bounds.\n", output.ToString());
    }
}
