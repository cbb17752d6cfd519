using System;
using System.Collections.Generic;
using AgvServer;

// Route on the grid map between the two point codes given as arguments (10000*row + column).
int start = int.Parse(args[0]);
int end = int.Parse(args[1]);
DmMap map = new DmMap();
map.LockPoint(new List<int> { 20010 });
List<int> path = new List<int>();
map.FindPathTmp(start, end, path);
Console.WriteLine($"Route {start} -> {end}: {string.Join(" ", path)}");
if (start != end && !path.Contains(end))
{
    Console.WriteLine($"The route stops short of {end}.");
}

// EF status packet: pack, then read it back.
CommandEF sent = new CommandEF { CarID = 7, DataPkgID = 100, TopXbias = -12, SystemVoltage = 245 };
byte[] packet = sent.Pack();
Console.WriteLine($"Packet ({packet.Length} bytes): {BitConverter.ToString(packet)}");
CommandEF received = new CommandEF();
received.Unpack(packet);
Console.WriteLine($"CarID {received.CarID}, DataPkgID {received.DataPkgID}, TopXbias {received.TopXbias}, SystemVoltage {received.SystemVoltage}");
