// The start: `dotnet run --project example [--server]`, then one line of input a frame (see README).
using System.IO;

namespace QuaraVel.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new Host(System.Array.IndexOf(args, "--server") >= 0, System.Console.Out);
            host.Start(Directory.GetCurrentDirectory());
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                host.RunLine(line);
            }

            host.Stop();
        }
    }
}
