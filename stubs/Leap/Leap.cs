// Stand-in for the Leap Motion controller and its C# SDK (namespace Leap), which no registry serves.
// It holds only the members the three programs call. Frames come from the text file named by the
// environment variable LEAP_FRAMES, read when the Controller is made: one line a frame, hands separated
// by ';', each hand the palm "x y z" then the tip "x y z" of thumb, index, middle, ring and pinky, in
// millimetres. Without that file there is no device, and AddListener calls OnInit only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Leap
{
    public struct Vector
    {
        public float x, y, z;

        public Vector(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Bone
    {
        public enum BoneType { TYPE_METACARPAL, TYPE_PROXIMAL, TYPE_INTERMEDIATE, TYPE_DISTAL }

        public Vector Center { get; }

        internal Bone(Vector center)
        {
            Center = center;
        }
    }

    public class Finger
    {
        public enum FingerType { TYPE_THUMB, TYPE_INDEX, TYPE_MIDDLE, TYPE_RING, TYPE_PINKY }

        readonly Vector palm;

        public Vector TipPosition { get; }
        public FingerType Type { get; }

        public Finger()
        {
        }

        internal Finger(FingerType type, Vector palm, Vector tip)
        {
            Type = type;
            this.palm = palm;
            TipPosition = tip;
        }

        // The bones lie on the line from palm to tip, their centres at 1/8, 3/8, 5/8 and 7/8 of the way.
        public Bone Bone(Bone.BoneType type)
        {
            float t = (2 * (int) type + 1) / 8f;
            return new Bone(new Vector(palm.x + (TipPosition.x - palm.x) * t,
                                       palm.y + (TipPosition.y - palm.y) * t,
                                       palm.z + (TipPosition.z - palm.z) * t));
        }
    }

    public class Hand
    {
        public Vector PalmPosition { get; }
        public List<Finger> Fingers { get; } = new List<Finger>();

        // "palm x y z" then a tip "x y z" for each finger, thumb first.
        internal Hand(float[] numbers)
        {
            PalmPosition = new Vector(numbers[0], numbers[1], numbers[2]);
            for (int i = 3; i + 2 < numbers.Length; i += 3)
            {
                Fingers.Add(new Finger((Finger.FingerType) (i / 3 - 1), PalmPosition,
                                       new Vector(numbers[i], numbers[i + 1], numbers[i + 2])));
            }
        }
    }

    public class Frame
    {
        public List<Hand> Hands { get; } = new List<Hand>();

        public Frame()
        {
        }

        internal Frame(string line)
        {
            foreach (string hand in line.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                Hands.Add(new Hand(hand.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                       .Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray()));
            }
        }
    }

    public class Listener
    {
        public virtual void OnInit(Controller controller) { }
        public virtual void OnConnect(Controller controller) { }
        public virtual void OnDisconnect(Controller controller) { }
        public virtual void OnExit(Controller controller) { }
        public virtual void OnFrame(Controller controller) { }
    }

    // The device: calls OnFrame of each listener every 20 ms on a thread of its own. The callbacks never
    // overlap, and none comes after RemoveListener or Dispose has returned.
    public class Controller : IDisposable
    {
        readonly object gate = new object();
        readonly List<Listener> listeners = new List<Listener>();
        readonly Frame[] frames;
        int next;
        Thread thread;
        bool stopped;

        public Controller()
        {
            string path = Environment.GetEnvironmentVariable("LEAP_FRAMES");
            if (File.Exists(path))
            {
                frames = File.ReadAllLines(path).Select(line => new Frame(line)).ToArray();
            }
        }

        // The frame of the next line at each call, the last one again once the file has ended.
        public Frame Frame()
        {
            lock (gate)
            {
                if (frames == null || frames.Length == 0)
                    return new Frame();
                Frame frame = frames[next];
                if (next < frames.Length - 1)
                    next++;
                return frame;
            }
        }

        public void AddListener(Listener listener)
        {
            lock (gate)
            {
                listeners.Add(listener);
                listener.OnInit(this);
                if (frames == null)
                    return;
                listener.OnConnect(this);
                if (thread == null)
                {
                    thread = new Thread(Run) { IsBackground = true };
                    thread.Start();
                }
            }
        }

        public void RemoveListener(Listener listener)
        {
            lock (gate)
            {
                if (listeners.Remove(listener))
                    listener.OnExit(this);
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                stopped = true;
            }
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
        }

        void Run()
        {
            while (true)
            {
                Thread.Sleep(20);
                lock (gate)
                {
                    if (stopped)
                        return;
                    foreach (Listener listener in listeners.ToArray())
                        listener.OnFrame(this);
                }
            }
        }
    }
}
