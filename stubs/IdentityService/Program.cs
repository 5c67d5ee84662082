// Stands in for the Identity service, another program that is not in this repo.
//
// IdentityService.exe <plugin folder>
using System;
using System.IO;
using System.Threading;

namespace IdentityService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: IdentityService.exe <plugin folder>");
                return 2;
            }
            Directory.CreateDirectory(args[0]);
            Console.WriteLine("Listening on " + PipeServer.PipeName + ", plugin folder " + Path.GetFullPath(args[0]));
            new PipeServer(args[0]).Run(CancellationToken.None);
            return 0;
        }
    }
}
