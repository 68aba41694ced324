extern alias LeapCubeHand;
using System;
using System.Collections.Generic;
using LeapCubeHand::LeapCube;
using Xunit;

public class HandTests
{
    // Palm and the tips of thumb and index along row 4 of level 4: LEDs 0, 7 and 4.
    const string Hand = "10 210 80 10 210 -85 10 210 -10";

    static void Connect(CubePort port)
    {
        MainClass.cube = new Cube();
        MainClass.cube.serialPort.PortName = port.Link;
        MainClass.cube.Connect();
    }

    [Fact]
    public void StartsListsTheCommandsAndQuits()
    {
        using var port = new CubePort();
        MainClass.showBones = false;
        // help lists the commands, bones flips showBones from false to true, and quit ends Main
        // with no input line left over.
        string output = Setup.Run(typeof(MainClass), port, "help\nbones\nquit\n", Hand);
        Assert.Equal("Initialized\nConnected\nAvailable commands:\nquit\tquit\nbones\ttoggle bone visibility\nExited\n", output);
        Assert.True(MainClass.showBones);
        Assert.Null(Console.In.ReadLine());
        Assert.False(MainClass.cube.serialPort.IsOpen);
    }

    [Fact]
    public void PalmAndFingertipsAreShownAndClearedEachFrame()
    {
        using var port = new CubePort();
        Connect(port);
        MainClass.showBones = false;
        // The second frame has only the palm and thumb, moved to x -50 (row 1), and nothing of row
        // 4 remains from the first frame.
        Setup.Feed(new LeapListener(), Hand, "-50 210 80 -50 210 -85");
        List<byte[]> frames = port.Frames(2);
        Assert.Equal(Setup.Frame((4, 4, 0x91)), frames[0]);
        Assert.Equal(Setup.Frame((4, 1, 0x81)), frames[1]);
    }

    [Fact]
    public void BonesShowTheFourBoneCentresOfEachFingerWhileOn()
    {
        using var port = new CubePort();
        Connect(port);
        MainClass.showBones = true;
        Setup.Feed(new LeapListener(), Hand);
        MainClass.showBones = false;
        Setup.Feed(new LeapListener(), Hand);
        List<byte[]> frames = port.Frames(2);
        Assert.Equal(Setup.Frame((4, 4, 0xFF)), frames[0]);
        Assert.Equal(Setup.Frame((4, 4, 0x91)), frames[1]);
    }
}
