/*
 * Sets up the cube's serial port with a fixed device name, 38400 baud, no parity, one stop bit and
 * 500 ms read and write timeouts, then opens it. It then attaches a LeapListener to a Leap
 * Controller and reads console commands. "bones" flips the public static showBones flag. "quit"
 * removes the listener, disposes the controller, closes the port and ends the loop.
 */
using System;
using Leap;
using System.IO.Ports;

namespace LeapCube
{
    class MainClass
    {
        private static bool run = true;
        private static string _portName = "/dev/ttyUSB0";
        private static int _portBaudRate = 38400;
        private static Parity _parity = Parity.None;
        private static StopBits _stopBits = StopBits.One;
	public static int minDistance = 200;

        public static Cube cube;
	public static bool showBones;

        public static void Main(string[] args)
        {
            cube = new Cube();
            cube.serialPort.PortName = _portName;
            cube.serialPort.BaudRate = _portBaudRate;
            cube.serialPort.Parity = _parity;
            cube.serialPort.StopBits = _stopBits;
            cube.serialPort.ReadTimeout = 500;
            cube.serialPort.WriteTimeout = 500;

            // The port name and the other settings are set before this call, so the port opens
            // with them.
            cube.Connect();

            LeapListener listener = new LeapListener();
            Controller controller = new Controller();

            controller.AddListener(listener);
	    Console.WriteLine("Available commands:\nquit\tquit\nbones\ttoggle bone visibility");

	    // ReadLine blocks between commands. Any text other than "bones" or "quit" is ignored.
	    while(run) {
		string cmd = Console.ReadLine();
		if(cmd == "bones") showBones = !showBones;
		if(cmd == "quit") {
		    // Remove the listener when done
		    controller.RemoveListener(listener);
		    controller.Dispose();
		    cube.Disconnect();
		    run = false;
		}
	    }
        }

        /// <summary>
        /// Prints each port name from GetPortNames in order. ComPortName stays null, so the name
        /// comparison never matches, and the loop only stops once it has printed the last index.
        /// </summary>
        private void GetSerialPorts()
        {
            string[] ArrayComPortsNames = null;
            int index = -1;
            string ComPortName = null;

            ArrayComPortsNames = SerialPort.GetPortNames();
            do
            {
                index += 1;
                Console.WriteLine(ArrayComPortsNames[index]);
            } while (!((ArrayComPortsNames[index] == ComPortName) || (index == ArrayComPortsNames.GetUpperBound(0))));
        }
    }
}
