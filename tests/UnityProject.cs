using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UMod.BuildTools.Wizard;
using UnityEditor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModToolsBuilder.Tests
{
    /// <summary>
    /// A small Unity project in a temporary folder, made current, worked through the editor
    /// stand-in's screen and input as the host does.
    /// </summary>
    public sealed class UnityProject : IDisposable
    {
        /// <summary>
        /// This is the process-wide state that a project replaces, which Dispose puts back.
        /// </summary>
        private readonly string previousFolder = Directory.GetCurrentDirectory();
        private readonly TextWriter previousOut = Console.Out;
        private readonly TextWriter previousError = Console.Error;
        private readonly StringWriter log = new StringWriter();

        public UnityProject(bool withPlayerSettings = true)
        {
            Folder = Directory.CreateTempSubdirectory("unityproject").FullName;
            Directory.SetCurrentDirectory(Folder);
            Directory.CreateDirectory("Assets");
            // These player settings supply the company, product and version defaults that the
            // tests expect; passing false writes an empty PlayerSettings block instead.
            Add("ProjectSettings/ProjectSettings.asset", withPlayerSettings ? "PlayerSettings:\n  companyName: Acme Games\n  productName: Space Quest\n  bundleVersion: 2.1\n" : "PlayerSettings:\n");
            Console.SetOut(log);
            Console.SetError(log);
        }

        public string Folder { get; }
        public string Screen { get; private set; } = "";
        public string Log => log.ToString();
        /// <summary>
        /// The page name is the text between the first '[' and ']' on the screen's second line.
        /// </summary>
        public string CurrentPage => Screen.Split('\n')[1].Split('[', ']')[1];

        public void Add(string path, string text = "x")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
        }

        public string Do(string command)
        {
            string output = EditorHost.Run(command).Replace("\r", "");
            // Only window dumps replace Screen; any other reply leaves the last screen in place.
            if (output.StartsWith("Window:") || output.StartsWith("No window")) Screen = output;
            return output;
        }

        public void Open(string toolsName = null)
        {
            // The menu path is read from ShowWizard's MenuItem attribute, so the command keeps up
            // with any change to that path.
            Do("menu " + typeof(BuiltToolsWizardWindow).GetMethod("ShowWizard").GetCustomAttribute<MenuItem>().menuItem);
            Do("show");
            if (toolsName != null) Set("Mod Tools Name *:", toolsName);
        }

        /// <summary>
        /// The number of the first control on the (occurrence-th) line that holds the text, or
        /// after it, skipping as many controls as asked.
        /// </summary>
        public int Control(string text, int skip = 0, int occurrence = 0)
        {
            string[] lines = Screen.Split('\n');
            int start = Enumerable.Range(0, lines.Length).Where(i => lines[i].Contains(text)).Skip(occurrence).DefaultIfEmpty(-1).First();
            Assert.True(start >= 0, "Not on the screen: " + text + "\n" + Screen + "\n" + Log);
            // A negative skip counts the controls before the line: -1 is the one just before it.
            var controls = skip < 0 ? lines.Take(start).Reverse() : lines.Skip(start);
            // Control lines start with '#N ', and N is what set takes; for example, skip 2 reads
            // the third '#' line at or after the matching line.
            string control = controls.Where(line => line.StartsWith("#")).ElementAt(skip < 0 ? -skip - 1 : skip);
            return int.Parse(control.Substring(1, control.IndexOf(' ') - 1));
        }

        public void Set(string text, string value, int skip = 0, int occurrence = 0) => Do($"set {Control(text, skip, occurrence)} {value}");
        /// <summary>
        /// A click is a set with the dummy value x.
        /// </summary>
        public void Click(string text, int skip = 0, int occurrence = 0) => Set(text, "x", skip, occurrence);

        public void GoTo(string page)
        {
            // Next is clicked at most ten times, so a page that is never reached fails the assert
            // instead of looping forever.
            for (int i = 0; i < 10 && CurrentPage != page; i++) Click("Button: Next");
            Assert.Equal(page, CurrentPage);
        }

        public void Dispose()
        {
            // Any open window is closed first, so the next test starts with none.
            EditorHost.Run("close");
            Console.SetOut(previousOut);
            Console.SetError(previousError);
            Directory.SetCurrentDirectory(previousFolder);
            Directory.Delete(Folder, true);
        }
    }
}
