/*
 * Runs the server and phone apps as separate dotnet processes so tests can script phone launches
 * against a private server. A Stand takes a free loopback port, starts the server with a data file
 * that each test may edit, and collects the server's output into a log until it is disposed. Each
 * Phone call starts the phone app with environment variables naming that server and a settings
 * file in the Stand's temp directory, so settings carry over between launches of one Stand. Token
 * and Approve call the server over HTTP as a separate client. The assembly attribute limits xunit
 * to two parallel threads.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

[assembly: CollectionBehavior(MaxParallelThreads = 2)]

namespace ActionCenter.Tests;

// A fresh stand-in server (own data and state) and one phone's settings file; each Phone call is one launch.
public sealed class Stand : IDisposable
{
    private static readonly string Bin = AppContext.BaseDirectory;
    private readonly Process _server;
    private readonly List<string> _log = new();
    /// <summary>
    /// This temp directory belongs to the Stand and holds the settings file and any edited data
    /// file; Dispose deletes it.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("actest").FullName;
    public readonly string Base;

    /// <summary>
    /// Phone reads this on every launch, so tests set it in an object initializer.
    /// </summary>
    public string Platform = "Android";
    public readonly Dictionary<string, string> Env = new();
    private string SettingsFile => Path.Combine(_dir, "settings.json");

    public Stand(Action<JObject> edit = null)
    {
        var data = Path.Combine(Bin, "data.json");
        // With an edit, the parsed data is written to this Stand's own directory, so the shipped
        // data.json stays unchanged for other Stands.
        if (edit != null)
        {
            var json = JObject.Parse(File.ReadAllText(data));
            edit(json);
            data = Path.Combine(_dir, "data.json");
            File.WriteAllText(data, json.ToString());
        }
        // Port 0 lets the OS assign a free port. The listener is stopped so the server can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Base = $"http://127.0.0.1:{port}";
        var ready = new ManualResetEventSlim();
        _server = Start("Server.dll", $"{port} \"{data}\"", new());
        // The server signals readiness with a "listening on" line. Every line, that one included,
        // is added to the log under the same lock that the Log getter takes.
        _server.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null)
                return;
            lock (_log)
                _log.Add(e.Data);
            if (e.Data.StartsWith("listening on"))
                ready.Set();
        };
        _server.BeginOutputReadLine();
        // Stderr is read with no handler, so it never reaches the log.
        _server.BeginErrorReadLine();
        // If the server has not signalled within 30 seconds, it is killed and the directory is
        // removed before the constructor throws.
        if (!ready.Wait(30000))
        {
            Dispose();
            throw new Exception("server did not start");
        }
    }

    public string Log
    {
        get { lock (_log) return string.Join("\n", _log); }
    }

    /// <summary>
    /// A missing settings file reads as an empty object, so Set works before any launch.
    /// </summary>
    public JObject Settings => File.Exists(SettingsFile) ? JObject.Parse(File.ReadAllText(SettingsFile)) : new JObject();

    public void Set(object values)
    {
        var settings = Settings;
        // Merge replaces properties with the same name and keeps the others. For example, setting
        // ExternalToken leaves the other stored settings in place.
        settings.Merge(JObject.FromObject(values));
        File.WriteAllText(SettingsFile, settings.ToString());
    }

    // One launch: steps are input lines, arrays of them, or actions run once the phone has finished the lines before.
    public string Phone(params object[] steps)
    {
        // Entries from a test's Env pass through, but the fixed keys always point at this Stand
        // and overwrite any test entry with the same name.
        var env = new Dictionary<string, string>(Env)
        {
            ["ACTIONCENTER_SERVER"] = Base,
            ["ACTIONCENTER_SETTINGS_FILE"] = SettingsFile,
            ["ACTIONCENTER_PLATFORM"] = Platform,
            ["LANG"] = "C.UTF-8",
            ["LC_ALL"] = "C.UTF-8"
        };
        var output = new StringBuilder();
        var read = 0;
        using var phone = Start("Phone.dll", "", env);
        phone.OutputDataReceived += (_, e) =>
        {
            if (e.Data == null)
                return;
            lock (output)
            {
                output.AppendLine(e.Data);
                // The phone echoes each input line it reads with a "> " prefix, so read counts the
                // inputs it has consumed.
                if (e.Data.StartsWith("> "))
                    read++;
            }
        };
        phone.BeginOutputReadLine();
        phone.BeginErrorReadLine();
        var sent = 0;
        var clock = Stopwatch.StartNew();
        // Writing to a phone that has already exited throws IOException. The exception is
        // swallowed so the output so far is still checked or returned.
        try
        {
            // Arrays are flattened one level, so a SignIn(...) pair can sit among plain lines.
            foreach (var step in steps.SelectMany(s => s as object[] ?? new[] { s }))
            {
                if (step is Action action)
                {
                    // Before an action, an empty line is sent and the loop waits until it is
                    // echoed, which means read has caught up with sent. The wait ends after 60 s
                    // from launch start or when the phone exits, and the action runs either way.
                    phone.StandardInput.WriteLine();
                    sent++;
                    while (Volatile.Read(ref read) < sent && clock.ElapsedMilliseconds < 60000 && !phone.HasExited)
                        Thread.Sleep(20);
                    action();
                }
                else
                {
                    phone.StandardInput.WriteLine((string)step);
                    sent++;
                }
            }
            // Closing stdin gives the phone end of input.
            phone.StandardInput.Close();
        }
        catch (IOException)
        {
        }
        if (!phone.WaitForExit(60000))
        {
            phone.Kill(true);
            throw new TimeoutException("phone did not finish:\n" + output);
        }
        // The untimed wait after the timed one lets the redirected output finish arriving, and the
        // sleep adds a margin for the handler.
        phone.WaitForExit();
        Thread.Sleep(100);
        lock (output)
            return output.ToString();
    }

    /// <summary>
    /// Phone flattens arrays, so these two input lines can be passed as a single step.
    /// </summary>
    public static string[] SignIn(string user) => new[] { "type Username " + user, "tap Sign in" };

    // The screen and outputs printed after an input line: its last occurrence, or the nth from the start.
    public static string After(string output, string line, int nth = 0)
    {
        // The key spans the echo marker and both newlines, so only a whole input line matches.
        // With nth 0 the loop is skipped and LastIndexOf is used. With nth 1, start begins at -1
        // and one IndexOf from 0 finds the first match. Once a search fails, start stays -1 and
        // the assert reports the line.
        var key = "\n> " + line + "\n";
        var start = nth > 0 ? -1 : output.LastIndexOf(key, StringComparison.Ordinal);
        for (var i = 0; i < nth && (i == 0 || start >= 0); i++)
            start = output.IndexOf(key, start + 1, StringComparison.Ordinal);
        Assert.True(start >= 0, $"'{line}' not in:\n{output}");
        start += key.Length;
        // The search starts at the newline that ends the input line. If the next echo follows
        // immediately, end equals start - 1 and the result is empty.
        var end = output.IndexOf("\n> ", start - 1, StringComparison.Ordinal);
        // The +1 keeps the newline that ends the last printed line. Without a later input, the
        // rest of the output is returned.
        return end < 0 ? output.Substring(start) : output.Substring(start, end - start + 1);
    }

    /// <summary>
    /// Returns what was printed before the first input echo, including its newline, or everything
    /// if nothing was echoed.
    /// </summary>
    public static string Opening(string output)
    {
        var end = output.IndexOf("\n> ", StringComparison.Ordinal);
        return end < 0 ? output : output.Substring(0, end + 1);
    }

    public string Token(string user)
    {
        // Redirects are off so the authorize redirect can be read. The implicit-flow token sits in
        // the Location fragment, and 13 is the length of "access_token=".
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var reply = http.GetAsync($"{Base}/identity/connect/authorize?response_type=token&client_id=tests&redirect_uri=https://tests/cb&scope=actioncenter&login_hint={Uri.EscapeDataString(user)}").Result;
        var fragment = reply.Headers.Location.Fragment;
        return fragment.Split('&', '#').First(p => p.StartsWith("access_token=")).Substring(13);
    }

    // Another session of the user approves an item on the server.
    public void Approve(string instanceId, string user = "pmanager")
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new("Bearer", Token(user));
        // The property id is the second dash-separated part of the id, so "a-7-b" gives 7.
        var property = instanceId.Split('-')[1];
        var reply = http.PostAsync($"{Base}/actioncenter/api/prebillings/{instanceId}/approve",
            new StringContent($"{{\"PropertyId\":{property}}}", Encoding.UTF8, "application/json")).Result;
        reply.EnsureSuccessStatusCode();
    }

    private static Process Start(string dll, string args, Dictionary<string, string> env)
    {
        // The apps run from the test output directory, which is also their working directory.
        var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Bin, dll)}\" {args}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = Bin
        };
        // These entries are added on top of the environment inherited from the test process.
        foreach (var pair in env)
            info.Environment[pair.Key] = pair.Value;
        return Process.Start(info);
    }

    public void Dispose()
    {
        try
        {
            // Kill(true) ends the whole process tree. An InvalidOperationException here is ignored
            // so the rest of the cleanup runs.
            _server.Kill(true);
            _server.WaitForExit(5000);
        }
        catch (InvalidOperationException)
        {
        }
        _server.Dispose();
        try
        {
            // An IOException while deleting is ignored so disposal does not fail the test.
            Directory.Delete(_dir, true);
        }
        catch (IOException)
        {
        }
    }
}
