// The host: makes the Unity project folder current, loads the .NET plug-ins under its Assets folder
// (as the editor does) and runs the commands read from standard input, one a line.
using System;
using System.IO;
using System.Reflection;
using UnityEditor;

if (args.Length != 1 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <unity project folder>");
    return 1;
}

// The wizard's own assembly is loaded before the plug-ins that build on it.
Assembly.Load("ModToolsBuilder");
Directory.SetCurrentDirectory(args[0]);
foreach (string dll in Directory.GetFiles("Assets", "*.dll", SearchOption.AllDirectories))
{
    try
    {
        Assembly.LoadFrom(Path.GetFullPath(dll));
    }
    catch (BadImageFormatException)
    {
        // A native plug-in: not a .NET assembly.
    }
}

string line;
while ((line = Console.ReadLine()) != null)
{
    try
    {
        string output = EditorHost.Run(line.Trim());
        if (output.Length > 0) Console.WriteLine(output);
    }
    catch (Exception e)
    {
        Console.Error.WriteLine(e.GetBaseException().Message);
    }
}
// As when the editor quits, an open window is closed.
EditorHost.Run("close");
return 0;
