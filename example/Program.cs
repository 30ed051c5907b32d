// Starts the game the way Unity starts its first scene, then reads one command a line.
using System;
using System.Linq;
using UnityEngine;

Host.Start(args.Contains("--autosolve"));
string line;
while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
{
    if (line.Trim() == "quit") break;
    Console.Write(Host.Run(line));
}
