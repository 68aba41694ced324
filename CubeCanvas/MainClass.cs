/*
 * Sets up the serial link and the Leap controller, then runs until Enter is pressed. The port is
 * configured before Connect opens it, and the port closes only after the listener is removed and
 * the controller disposed.
 */
using System;

namespace LeapCube
{
	class MainClass
	{
		static bool run = true;
		public static Cube cube;
		
		static string _portName = "/dev/ttyUSB0";
		static int _portBaudRate = 38400;
		static System.IO.Ports.Parity _parity = System.IO.Ports.Parity.None;
		static System.IO.Ports.StopBits _stopBits = System.IO.Ports.StopBits.One;
		/// <summary>
		/// LeapListener subtracts this height, in millimetres, before it maps y to a cube row.
		/// </summary>
		public static int minDistance = 200;
		public MainClass ()
		{
		}
		
		public static void Main (string[] args)
		{
			// This has to happen before the listener's OnInit reads MainClass.cube.
			cube = new Cube ();
			
			cube.serialPort.PortName = _portName;
			cube.serialPort.BaudRate = _portBaudRate;
			cube.serialPort.Parity = _parity;
            cube.serialPort.StopBits = _stopBits;
            cube.serialPort.ReadTimeout = 500;
            cube.serialPort.WriteTimeout = 500;
			
			cube.Connect();
			
			MainClass mc= new MainClass();
			Console.WriteLine("Getting serial ports.");
			mc.GetSerialPorts();

			LeapListener listener = new LeapListener();
			Leap.Controller controller = new Leap.Controller();

			controller.AddListener(listener);

			Console.WriteLine("Press Enter to quit...");
			Console.ReadLine();

			controller.RemoveListener(listener);
			controller.Dispose();
			
			
			

			cube.Disconnect();
			
		}
		
		void GetSerialPorts()
        {
            string [] ports = null;
            int index = -1;
            string name = null;
           
            ports = System.IO.Ports.SerialPort.GetPortNames();

            // Prints names from index 0 onward; since name stays null, the upper-bound test is
            // what ends the loop.
            do 
            {
                index += 1;
                Console.WriteLine(ports[index]);

            } while ((ports[index] != name) && (index != ports.GetUpperBound(0)));          
        }

	}
}
