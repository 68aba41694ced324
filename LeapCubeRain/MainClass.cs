/*
 * The program entry point: it configures and opens the cube's serial port, attaches the Leap
 * listener, then waits on the console until an empty line calls Quit. Quit can also come from the
 * animation's timer thread. The loop only rechecks run after ReadLine returns.
 */
using System;
using System.IO.Ports;
using Leap;


namespace LeapCube
{
    class MainClass
    {
        static bool run = true;
        static string _portName = "/dev/ttyUSB0";
        static int _portBaudRate = 38400;
        /// <summary>
        /// Left at its default value, Parity.None.
        /// </summary>
        static Parity _parity;
        static StopBits _stopBits = StopBits.One;

        public static Cube cube;
        static LeapListener listener;
        static Controller controller;
        /// <summary>
        /// Subtracted from the palm height in millimetres so that height maps to the bottom level;
        /// see LeapListener.OnFrame.
        /// </summary>
        public static int minDistance = 200;

        public static void Main(string[] args)
        {
            cube = new Cube();
            cube.serialPort.PortName = _portName;
            cube.serialPort.BaudRate = _portBaudRate;
            cube.serialPort.Parity = _parity;
            cube.serialPort.StopBits = _stopBits;
            cube.serialPort.ReadTimeout = 500;
            cube.serialPort.WriteTimeout = 500;
            cube.Connect();

            listener = new LeapListener();
            controller = new Controller();

            controller.AddListener(listener);
            Console.WriteLine("Press enter to quit.");
            while (run)
            {
               string stdIn = Console.ReadLine();
               if (stdIn == String.Empty)
               {
                    Quit();
               }
           }
        }

        public static void Quit()
        {
            controller.RemoveListener(listener);
            controller.Dispose();
            cube.Disconnect();
            run = false;
        }

        /// <summary>
        /// Prints port names from the first to the last; selectedPortName stays null, so it never
        /// ends the loop early.
        /// </summary>
        void GetSerialPorts()
        {
            string[] ports = null;
            int i = -1;
            string selectedPortName = null;

            ports = SerialPort.GetPortNames();

            // display each port name to the console.
            do
            {
                ++i;
                Console.WriteLine(ports[i]);
            }
            while (ports[i] != selectedPortName && i != ports.GetUpperBound(0));
        }

    }
}
