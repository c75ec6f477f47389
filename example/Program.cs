/*
 * Loads the scene, then runs every stdin line as a command.
 */
using System;
using System.Text;

Console.OutputEncoding = Encoding.UTF8;
Scene scene = Scene.Load();
for (string line; (line = Console.ReadLine()) != null;)
{
    scene.Run(line);
}
