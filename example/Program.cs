// The console host: loads the level map, builds the scene, prints the screen, then takes typed commands.
using System;
using System.IO;
using UnityEngine;

// LoadImage replaces the 2 by 2 size with the image's own width and height; the path is the first
// argument, else level.png beside the program.
var levelMap = new Texture2D(2, 2);
levelMap.LoadImage(File.ReadAllBytes(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "level.png")));
var scene = Scene.Load(levelMap);
// One frame runs before the first print so that every Start has run and the grid has laid out the
// map that Show reads.
Engine.RunFrame();
Console.Write(scene.Show());
string line;
// The loop ends at the end of input, or once a script has asked to quit.
while (!Application.quitRequested && (line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.Length > 0 ? words[0] : "")
    {
        case "quit":
            return;
        case "key" when words.Length == 2:
            scene.Key(words[1]);
            break;
        // A wrong word count or a number that does not parse falls through to the usage line, and
        // so does a blank line, whose command is empty.
        case "click" when words.Length == 3 && int.TryParse(words[1], out var i) && int.TryParse(words[2], out var j):
            scene.Click(i, j);
            break;
        case "pan" when words.Length == 3 && float.TryParse(words[1], out var dx) && float.TryParse(words[2], out var dy):
            scene.Pan(dx, dy);
            break;
        case "wait" when words.Length == 2 && float.TryParse(words[1], out var seconds):
            scene.Wait(seconds);
            break;
        case "show":
            Console.Write(scene.Show());
            break;
        default:
            Console.WriteLine("usage: key NAME | click I J | pan DX DY | wait S | show | quit");
            break;
    }
}
