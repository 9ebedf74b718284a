/*
 * Starts the AppHost build as a separate dotnet process so tests exercise real HTTP handling and
 * configuration loading. The constructor writes the settings and files into a fresh temporary
 * directory, reserves a loopback port, launches the process on that URL and polls until the host
 * answers. If the host exits or never answers, it cleans up and throws with the collected output.
 * Dispose stops the process tree and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace zalnera.AppHost.Tests
{
    /// <summary>
    /// Runs the built AppHost.dll as a child process in a temporary working directory holding the
    /// given appsettings.json and files, on a free loopback port.
    /// </summary>
    public class HostProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public HostProcess(string settings, params (string path, string content)[] files)
        {
            WorkingDirectory = Path.Combine(Path.GetTempPath(), "apphost-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkingDirectory);
            File.WriteAllText(Path.Combine(WorkingDirectory, "appsettings.json"), settings);
            foreach (var (path, content) in files)
            {
                var filePath = Path.Combine(WorkingDirectory, path);
                // Creates parent folders for nested paths such as wwwroot/shop/en/index.html.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllText(filePath, content);
            }
            // Port 0 lets the OS pick a free port; the listener is stopped at once so the child
            // process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = WorkingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.ArgumentList.Add(typeof(Startup).Assembly.Location);
            info.Environment["ASPNETCORE_URLS"] = url;
            _process = Process.Start(info);
            // The output and error callbacks arrive on pool threads, so each append and the Output
            // getter lock the same builder.
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // Redirects are not followed so tests can assert the 302 status and its Location
            // header.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(url) };

            // Up to 300 attempts 100 ms apart, about 30 seconds; any HTTP response, even an error
            // status, counts as an answer.
            for (var tries = 0; tries < 300; tries++)
            {
                if (_process.HasExited)
                {
                    // Waiting without a timeout lets the asynchronous readers finish, so Output
                    // holds the whole exit log.
                    _process.WaitForExit();
                    Dispose();
                    throw new InvalidOperationException("AppHost exited: " + Output);
                }
                try
                {
                    // .Result wraps a refused connection in an AggregateException, which the catch
                    // treats as not ready yet.
                    Client.GetAsync("/").Result.Dispose();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(100);
                }
            }
            Dispose();
            throw new TimeoutException("AppHost did not answer: " + Output);
        }

        public string WorkingDirectory { get; }
        public HttpClient Client { get; }
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public HttpResponseMessage Get(string url) => Client.GetAsync(url).Result;

        public string GetString(string url) => Client.GetStringAsync(url).Result;

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // true kills the whole process tree, not only the dotnet launcher.
                _process.Kill(true);
                _process.WaitForExit();
            }
            Client.Dispose();
            Directory.Delete(WorkingDirectory, true);
        }
    }
}
