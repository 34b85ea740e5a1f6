// Stand-in for an Android phone: launches the app's main activity on its own UI thread, as Android
// would, and lets a person (stdin/stdout) or an xunit test read the screen and tap, type, pick,
// pull and go back.
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace StandInPhone
{
    public sealed class Phone : IDisposable
    {
        readonly UiThread ui = new UiThread();
        readonly List<Exception> errors = new List<Exception>();

        /// <summary>Exceptions that escaped the app's code on the UI thread (logged, not thrown).</summary>
        public IReadOnlyList<Exception> Errors { get { lock (errors) return errors.ToList(); } }

        Phone()
        {
            ui.UnhandledException = e =>
            {
                lock (errors) errors.Add(e);
                Console.Error.WriteLine("! the app threw: " + e);
            };
        }

        /// <summary>Starts the app as Android does: its [Activity(MainLauncher = true)] gets OnCreate.</summary>
        public static Phone Start()
        {
            PopupNavigation.Instance.PopAllAsync(false).Wait(); // popups left by an earlier phone
            var assembly = typeof(syverel.Droid.MainActivity).Assembly;
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + assembly.GetName().Name);
            var phone = new Phone();
            try
            {
                phone.OnUi(() => { ((Activity)Activator.CreateInstance(launcher)).PerformCreate(null); return 0; });
                phone.Settle();
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            return phone;
        }

        static TextScreen App => TextScreen.Current;

        /// <summary>What the phone shows now (the top layer: dialog, popup, modal or page).</summary>
        public string Screen => OnUi(() => App?.Render() ?? "(no app loaded)\n");

        /// <summary>The page whose content is on top (under an open dialog, if any).</summary>
        public Page TopPage => OnUi(() => App?.TopPage);

        public T OnUi<T>(Func<T> f) => ui.Invoke(f);

        /// <summary>Runs one input line (tap X | type X text | pick X item | pull [X] | back), waits until
        /// the app settles and returns the screen, preceded by "! ..." lines for mistakes and app errors.</summary>
        public string Do(string line)
        {
            line = (line ?? "").Trim();
            var command = line.Split(' ')[0].ToLowerInvariant();
            var rest = line.Substring(command.Length).Trim();
            string note = null;
            int before = Errors.Count;
            try
            {
                OnUi(() =>
                {
                    if (App == null) throw new ScreenException("no app is loaded");
                    switch (command)
                    {
                        case "tap": App.Tap(Unquote(rest)); break;
                        case "pull": App.Pull(Unquote(rest)); break;
                        case "back": App.Back(); break;
                        case "type": { var (target, text) = Split(rest); App.Type(target, text); break; }
                        case "pick": { var (target, item) = Split(rest); App.Pick(target, item); break; }
                        default: throw new ScreenException($"unknown command '{command}': use tap X, type X text, pick X item, pull X, back, quit");
                    }
                    return 0;
                });
            }
            catch (ScreenException e) { note = "! " + e.Message; }
            catch (Exception e) { ui.UnhandledException(e); } // thrown by the app's code: listed below
            if (!Settle()) note = (note == null ? "" : note + "\n") + "! the app is still busy after 15 s";
            var thrown = Errors.Skip(before).Select(e => $"! the app threw {e.GetType().Name}: {e.Message}");
            var notes = string.Join("\n", new[] { note }.Concat(thrown).Where(s => s != null));
            return (notes.Length > 0 ? notes + "\n" : "") + Screen;
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;

        // "X rest" or "\"X with spaces\" rest"
        static (string, string) Split(string s)
        {
            int end = s.StartsWith("\"") ? s.IndexOf('"', 1) : s.IndexOf(' ');
            if (end < 0) return (Unquote(s), "");
            var target = s.StartsWith("\"") ? s.Substring(1, end - 1) : s.Substring(0, end);
            return (target, s.Substring(end + 1).Trim());
        }

        /// <summary>Waits until, for 50 ms, the UI thread has run nothing, its queue is empty, no async
        /// void method is running (or one waits for the user to answer a dialog) and no HTTP request is
        /// on its way. False after 15 s.</summary>
        public bool Settle()
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            long lastProcessed = -1;
            while (clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                long processed = ui.ProcessedItems;
                bool quiet = ui.IsIdle && (ui.OutstandingOperations <= 0 || App?.HasOpenDialog == true) && HttpWatch.InFlight == 0;
                if (!quiet || processed != lastProcessed) quietSince = clock.Elapsed;
                else if (clock.Elapsed - quietSince >= TimeSpan.FromMilliseconds(50)) return true;
                lastProcessed = processed;
                Thread.Sleep(5);
            }
            return false;
        }

        public void Dispose() => ui.Dispose();

        public static int Main()
        {
            Phone phone;
            try { phone = Start(); }
            catch (Exception e)
            {
                Console.Error.WriteLine("! the app crashed at start: " + e);
                return 1;
            }
            using (phone)
            {
                Console.Write(phone.Screen);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) continue;
                    if (line == "quit") break;
                    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                    Console.Write(phone.Do(line));
                }
            }
            return 0;
        }
    }
    /// <summary>Counts the HTTP requests on their way, from System.Net.Http's diagnostic events.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;

        static HttpWatch() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        public static int InFlight => Volatile.Read(ref inFlight);

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
