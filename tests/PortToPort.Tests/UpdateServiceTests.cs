/*
 * Runs UpdateService against a local update file server on port 5081. It compares the versions
 * carried in the served file names with the program's and the data file's own versions. Each test
 * gets new temporary served and download folders and a started server. Dispose stops the server
 * and copies the original data file back, so a downloaded data update does not reach other tests.
 * Downloads are written to ".part" files, which these tests show being resumed, pruned, or
 * replaced by a whole file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PortToPort.Services;
using UpdateServer;
using Xunit;

namespace PortToPort.Tests
{
    /// <summary>
    /// UpdateService against the update server stand-in on this machine; app.config points BaseAddress at it.
    /// The program's own version is 1.0.0 and the data file's 4.6.4.
    /// </summary>
    [Collection("PortToPort program state")]
    public class UpdateServiceTests : IDisposable
    {
        /// <summary>
        /// CreateTempSubdirectory makes a new, uniquely named folder on each call, so tests never
        /// see one another's files.
        /// </summary>
        private readonly string _served = Directory.CreateTempSubdirectory("served").FullName;
        private readonly string _downloads = Directory.CreateTempSubdirectory("downloads").FullName;
        private readonly UpdateFileServer _server = new();

        public UpdateServiceTests()
        {
            // The port must match the base address configured for UpdateService.
            _server.Start(_served, 5081);
        }

        public void Dispose()
        {
            _server.Stop();
            // Puts back the build copy of the data file, which a data download may have replaced.
            EngineDataFile.Copy();
        }

        private byte[] ServeNewerDataFile()
        {
            // Only the text "4.6.4|" in the data file becomes "4.6.5|", making it newer than the
            // installed file. The served name carries the new version with underscores.
            var data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "primer.bin")).Replace("4.6.4|", "4.6.5|");
            File.WriteAllText(Path.Combine(_served, "primer_4_6_5.bin"), data);
            // The bytes are read back so the returned array is exactly what the server sends.
            return File.ReadAllBytes(Path.Combine(_served, "primer_4_6_5.bin"));
        }

        [Fact]
        public async Task NewerApplicationIsOfferedAndOnlyTheNewestPartialDownloadIsKept()
        {
            File.WriteAllText(Path.Combine(_served, "PortToPort_1_2_0_0.exe"), "installer");
            File.WriteAllText(Path.Combine(_downloads, "PortToPort_1_0_5_0.exe.part"), "old");
            File.WriteAllText(Path.Combine(_downloads, "PortToPort_1_1_0_0.exe.part"), "newer");

            Assert.Equal(UpdateService.UpdateState.Available, await UpdateService.CheckForUpdateAvailableAsync(_downloads));
            Assert.False(File.Exists(Path.Combine(_downloads, "PortToPort_1_0_5_0.exe.part")));
            Assert.True(File.Exists(Path.Combine(_downloads, "PortToPort_1_1_0_0.exe.part")));
        }

        [Fact]
        public async Task NothingIsOfferedWhenTheProgramAndDataAreCurrent()
        {
            // Files whose versions equal the program's and the data file's give NotAvailable.
            File.WriteAllText(Path.Combine(_served, "PortToPort_1_0_0_0.exe"), "installer");
            File.WriteAllText(Path.Combine(_served, "primer_4_6_4.bin"), "data");

            Assert.Equal(UpdateService.UpdateState.NotAvailable, await UpdateService.CheckForUpdateAvailableAsync(_downloads));
        }

        [Fact]
        public async Task NewerDataIsOfferedAndOnceDownloadedReplacesTheEngineDataFile()
        {
            var served = ServeNewerDataFile();

            Assert.Equal(UpdateService.UpdateState.Available, await UpdateService.CheckForUpdateAvailableAsync(_downloads));
            var info = await UpdateService.DownloadUpdate(_downloads, null, CancellationToken.None);

            Assert.Equal(UpdateService.UpdateType.Data, info.Type);
            Assert.Equal(new Version(4, 6, 5), info.LatestVersion);
            // The downloaded data has been copied over the engine's data file.
            Assert.Equal(served, File.ReadAllBytes(EngineDataFile.Target));
        }

        [Fact]
        public async Task DownloadResumesFromAPartialFile()
        {
            var served = ServeNewerDataFile();
            // For example, with a 1000-byte file, 500 '#' bytes are held, and the result must be
            // those 500 plus served bytes 500 to 999. Only a request for the rest alone would give
            // that.
            var half = served.Length / 2;
            // The part held differs from the start of the served file, so a fresh download would show.
            var held = Enumerable.Repeat((byte)'#', half).ToArray();
            File.WriteAllBytes(Path.Combine(_downloads, "primer_4_6_5.bin.part"), held);

            await UpdateService.DownloadUpdate(_downloads, null, CancellationToken.None);

            Assert.Equal(held.Concat(served[half..]).ToArray(), File.ReadAllBytes(Path.Combine(_downloads, "primer_4_6_5.bin")));
            // Once the download completes, no ".part" file remains.
            Assert.False(File.Exists(Path.Combine(_downloads, "primer_4_6_5.bin.part")));
        }

        [Fact]
        public async Task ResumeStartsAfreshWhenTheServerSendsTheWholeFile()
        {
            var served = ServeNewerDataFile();
            // Two '#' bytes are held as the partial file.
            File.WriteAllBytes(Path.Combine(_downloads, "primer_4_6_5.bin.part"), new byte[] { 35, 35 });
            // In place of the stand-in, a server without range support: the whole file every time.
            _server.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:5081/");
            listener.Start();
            // The loop answers every request with the whole file and ignores any range asked for;
            // write errors on closed connections are swallowed.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var response = (await listener.GetContextAsync()).Response;
                    response.AddHeader("Content-Disposition", "attachment; filename=primer_4_6_5.bin");
                    try { response.OutputStream.Write(served); response.Close(); } catch (Exception) { }
                }
            });

            await UpdateService.DownloadUpdate(_downloads, null, CancellationToken.None);

            // The result is the served file alone, so the two held bytes were dropped, not
            // prepended.
            Assert.Equal(served, File.ReadAllBytes(Path.Combine(_downloads, "primer_4_6_5.bin")));
        }
    }
}
