using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SYDENOR.Tests
{
    /// <summary>
    /// Runs alone: the start drives the engine's frame loop and the player's singletons.
    /// </summary>
    [CollectionDefinition(NAME, DisableParallelization = true)]
    public class StartCollection
    {
        public const string NAME = "Start";
    }

    /// <summary>
    /// The start as the README runs it, in its own process (the engine's statics live as long as the
    /// application): InitializationMain from the first scene, with the data files shipped in 001_SYDENOR.
    /// </summary>
    public class StartTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "StartTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task Start_ShowsTheFirstPage_AndQuitsThroughItsDialog()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "VTS_Player.dll"));
            start.ArgumentList.Add("240");
            start.Environment["VTS_PERSISTENT_DATA"] = _folder;
            using var process = Process.Start(start);
            var errors = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            Assert.Contains("Start: block factories built", output);
            Assert.Contains("Start: scene PlayerStartScene loaded", output);
            // No stored token: UIPlayerFirstPage's rules pick the sign-in page.
            Assert.Contains("Start: page UIPlayerConnexionPage shown", output);
            Assert.Contains("Start: quit dialog shown, answering _validateButton", output);
            Assert.Contains("(application quit)", output);
            Assert.Equal(0, process.ExitCode);
            Assert.DoesNotContain("Exception", await errors);
            Assert.Contains("Start: page UIPlayerConnexionPage shown", File.ReadAllText(Path.Combine(_folder, "Player.log")));
        }
    }
}
