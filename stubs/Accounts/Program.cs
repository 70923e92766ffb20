// Stand-in for the accounts server: starts AccountsServer on the prefix given as the argument,
// http://localhost:5080/ by default, and serves until the process is ended.
using System;
using System.Threading;

namespace Accounts
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
            new AccountsServer().Start(prefix);
            Console.WriteLine("Accounts stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
