// The start: loads the scene, runs a first frame, prints the screen, then carries out one command a
// line from standard input until quit or the end of input; both quit the game, saving the profile.
using System;
using UnityEngine;

var scene = Scene.Load();
Engine.Frame();
Console.WriteLine(scene.Show());
string line;
while (!Application.isQuitting && (line = Console.ReadLine()) != null)
{
    string output = scene.Command(line);
    if (output.Length > 0)
        Console.WriteLine(output);
}
if (!Application.isQuitting)
    Application.Quit();
