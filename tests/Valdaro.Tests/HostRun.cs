using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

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

        public void Dispose()
        {
            Directory.Delete(DataPath, true);
        }
    }
}
