// The example host: loads the plug-in and plays the game's side, one line of standard input at a
// time (see GameHost.Run and the README).
using System;
using System.Linq;
using System.Text;
using LiveStatsHost;

Console.OutputEncoding = Encoding.UTF8;
bool publicLobby = args.Contains("--public");
string[] rest = args.Where(a => a != "--public").ToArray();
if (rest.Length < 2)
{
    Console.Error.WriteLine("usage: LiveStatsHost <save folder> [--public] <local player> [<crew mate> ...]");
    return 2;
}

var host = new GameHost(rest[0], publicLobby, rest.Skip(1).ToArray());
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    try
    {
        Console.Write(host.Run(line));
    }
    catch (Exception e)
    {
        Console.WriteLine("(that line could not be played: " + e.Message + ")");
    }
}
return 0;
