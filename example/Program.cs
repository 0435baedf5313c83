// The host's part on the engine stand-in: sets the asset root, creates the Launcher, runs frames,
// prints the screen as text and presses the buttons named on standard input.
// The first argument, if any, is the update server's URL (a folder holding version.txt).
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

string root = AppContext.BaseDirectory;
while (!Directory.Exists(Path.Combine(root, "src", "Resources")))
{
    root = Path.GetDirectoryName(root);
}
Application.dataPath = Path.Combine(root, "src");

Launcher launcher = new GameObject("Launcher").AddComponent<Launcher>();
if (args.Length > 0)
{
    launcher.mUpdateURL = args[0];
}

string shown = "";
int frames = 0;
for (string line = ""; line != null; line = Console.ReadLine())
{
    // The button named by the line, if one is shown.
    UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == line.Trim())?.onClick.Invoke();

    // 5 s of frames of 1/60 s; the screen is printed when it has changed.
    for (int i = 0; i < 300; ++i)
    {
        Engine.RunFrame(1f / 60);
        ++frames;
        string screen = string.Join("\n", UnityEngine.Object.FindObjectsOfType<Component>()
            .Select(c => c is Text t ? t.text : c is Button ? "[" + c.name + "]" : null).Where(s => s != null));
        if (screen != shown)
        {
            Console.WriteLine($"---- screen at {frames / 60f:0.00} s ----\n" + (shown = screen));
        }
    }
}
