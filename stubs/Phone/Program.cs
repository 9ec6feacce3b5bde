// Stand-in for the Windows Phone device (the host's part): the terminal around Phone.Device; reads commands from stdin, prints the screen after each.
using System;

namespace Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            Device device;
            try
            {
                device = Device.Start();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("the app did not start: " + ex);
                return 1;
            }
            Console.Write(device.Screen());
            string line;
            while (!device.Closed && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                Console.Write(device.Do(line));
            }
            return 0;
        }
    }
}
