// Stand-in for the vendor's installer of a new launcher version, which the update stand-in serves: it
// installs nothing and only prints what it would install.
using System;
using System.Diagnostics;
using System.Reflection;

class Program
{
    static void Main()
    {
        var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        Console.WriteLine($"SYTANOR Launcher setup: would install SYTANOR Launcher {version}.");
    }
}
