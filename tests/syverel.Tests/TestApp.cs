using System;
using System.IO;
using System.Linq;
using StandInPhone;
using syverel.UI;
using syverel.UI.Model.Repository;
using Xamarin.Forms;

namespace syverel.Tests
{
    /// <summary>
    /// Starts the app on the stand-in phone with a database of its own, pointed at a backend
    /// (by default a closed port on this machine: the server is down).
    /// </summary>
    sealed class TestApp : IDisposable
    {
        public const string NoServer = "http://127.0.0.1:9";

        public Phone Phone { get; private set; }

        public TestApp(string backend = NoServer)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            Environment.SetEnvironmentVariable("SYVEREL_BACKEND", backend);
            Environment.SetEnvironmentVariable("PROBES_FILE", null);
        }

        /// <summary>Stores settings as a run before this one left them.</summary>
        public void Store(Action store)
        {
            Repository.InitializeDatabase(false);
            store();
        }

        public TestApp Start()
        {
            Phone?.Dispose();
            Phone = Phone.Start();
            return this;
        }

        public string Do(string line) => Phone.Do(line);

        public string Screen => Phone.Screen;

        /// <summary>The navigation stack, bottom first.</summary>
        public Page[] Stack => Phone.OnUi(() => App.Navigation.NavigationStack.ToArray());

        public void Dispose() => Phone?.Dispose();
    }
}
