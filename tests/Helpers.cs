// What the tests share: a serial port made with socat, frames files for the Leap stand-in, private fields.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Leap;
using Xunit;

// The programs keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A pty that socat makes at Link; what is written to it is collected and read back as packets.
sealed class CubePort : IDisposable
{
    /// <summary>
    /// A fresh link path per port, so one test's pty never meets another's.
    /// </summary>
    public readonly string Link = Path.Combine(Path.GetTempPath(), "cube-" + Guid.NewGuid().ToString("N"));
    readonly Process socat;
    readonly List<byte> received = new List<byte>();

    public CubePort()
    {
        // -u copies only from the pty to standard output; rawer keeps the pty from altering the
        // bytes.
        socat = Process.Start(new ProcessStartInfo("socat", $"-u PTY,link={Link},rawer STDOUT") { RedirectStandardOutput = true });
        Stream output = socat.StandardOutput.BaseStream;
        // The reader runs in the background while Frames reads received, hence the lock on both
        // sides.
        Task.Run(() =>
        {
            byte[] buffer = new byte[4096];
            int count;
            while ((count = output.Read(buffer)) > 0)
                lock (received) received.AddRange(buffer[..count]);
        });
        // Waits up to 5 s (500 × 10 ms) for socat to create the link, without failing if it never
        // does.
        for (int i = 0; i < 500 && !File.Exists(Link); i++)
            Thread.Sleep(10);
    }

    // The frames received once at least `count` came and the port went quiet, each the 64 data bytes.
    public List<byte[]> Frames(int count = 1)
    {
        // Polls every 20 ms for at most 5 s. seen starts at -1 so the first poll never stops, and
        // stopping needs two equal counts in a row.
        for (int i = 0, seen = -1; i < 250; i++)
        {
            Thread.Sleep(20);
            int now;
            lock (received) now = received.Count;
            if (now == seen && Decode().Count >= count)
                break;
            seen = now;
        }
        return Decode();
    }

    // Each packet is 0xFF 0x00 and the 64 bytes of frameBuffer[level, row], a data byte 0xFF sent twice.
    List<byte[]> Decode()
    {
        byte[] bytes;
        lock (received) bytes = received.ToArray();
        var frames = new List<byte[]>();
        int i = 0;
        // Running past the end throws IndexOutOfRangeException, and that ends the loop below.
        byte Next() => bytes[i++];
        try
        {
            while (i < bytes.Length)
            {
                Assert.Equal(0xFF, Next());
                Assert.Equal(0x00, Next());
                var frame = new byte[64];
                for (int k = 0; k < 64; k++)
                    if ((frame[k] = Next()) == 0xFF)
                        Assert.Equal(0xFF, Next());
                frames.Add(frame);
            }
        }
        catch (IndexOutOfRangeException)
        {
            // The last packet is still on its way.
        }
        return frames;
    }

    public void Dispose()
    {
        // socat is stopped and waited for before its link is removed.
        socat.Kill();
        socat.WaitForExit();
        File.Delete(Link);
    }
}

static class Setup
{
    // A Controller of the stand-in that reads these lines as its frames.
    public static Controller Leap(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        Environment.SetEnvironmentVariable("LEAP_FRAMES", path);
        return new Controller();
    }

    // Gives the listener these frames as the stand-in's thread would: OnInit, then an OnFrame a line.
    public static void Feed(Listener listener, params string[] frames)
    {
        Controller controller = Leap(frames);
        listener.OnInit(controller);
        foreach (string frame in frames)
            listener.OnFrame(controller);
    }

    // Runs a program's Main on the port with these frames and this standard input; returns what it printed.
    public static string Run(Type mainClass, CubePort port, string input, params string[] frames)
    {
        Set(mainClass, "_portName", port.Link);
        Leap(frames);
        StringWriter output = Output();
        Console.SetIn(new StringReader(input));
        // Main takes a string array; null is passed for it.
        mainClass.GetMethod("Main").Invoke(null, new object[] { null });
        return output.ToString();
    }

    public static StringWriter Output()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        return output;
    }

    // A frame with these bytes set: (level, row, the byte of 8 LEDs).
    public static byte[] Frame(params (int level, int row, int leds)[] bytes)
    {
        var frame = new byte[64];
        foreach (var (level, row, leds) in bytes)
            frame[level * 8 + row] = (byte) leds;
        return frame;
    }

    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    public static object Get(Type type, string name, object target = null) => type.GetField(name, Private).GetValue(target);

    /// <summary>
    /// Only static fields: the target is always null.
    /// </summary>
    public static void Set(Type type, string name, object value) => type.GetField(name, Private).SetValue(null, value);
}
