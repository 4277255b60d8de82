using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Valdaro.Tests
{
    /// <summary>
    /// Runs the host (the game's start) as its own process on a data folder, with typed commands, and
    /// returns what it printed: each run boots the game as the player does.
    /// </summary>
    public sealed class HostRun : IDisposable
    {
        public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "valdaro-host-" + Guid.NewGuid().ToString("N"));

        public HostRun()
        {
            Directory.CreateDirectory(DataPath);
        }

        public string Run(string commands, IDictionary<string, string> settings = null)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Valdaro.Host.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            start.Environment["VALDARO_DATA_PATH"] = DataPath;
            foreach (var setting in settings ?? new Dictionary<string, string>())
                start.Environment[setting.Key] = setting.Value;
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(300000))
                    process.Kill();
                return output + error.Result;
            }
        }

        public string ReadSave(string name) => File.ReadAllText(Path.Combine(DataPath, "Debug", name));

        public JObject Save(string name) => JObject.Parse(ReadSave(name));

        /// <summary>Puts a save file in place before a run, as an earlier play would have left it.</summary>
        public void WriteSave(string name, string content)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "Debug"));
            File.WriteAllText(Path.Combine(DataPath, "Debug", name), content);
        }

        /// <summary>The text of the n-th "look" (1-based) of a run.</summary>
        public static string Look(string output, int n) => output.Split("> look")[n].Split("\n> ")[0];

        public void Dispose()
        {
            Directory.Delete(DataPath, true);
        }
    }
}
