using System;
using JalmeTro.Example;

// The start: loads scene 0, then for each input line holds its keys for its seconds and prints
// what a player would see. Ends at the end of input.
Host.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0) continue;
    Host.Hold(line);
    Console.WriteLine(Host.Describe());
}
