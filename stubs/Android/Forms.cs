// Stand-in for Xamarin.Forms.Platform.Android's Forms class and FormsAppCompatActivity: Forms.Init
// gives Xamarin.Forms its platform services (UI thread, timers, named sizes, system resources) and
// LoadApplication hands the app's pages to the text screen (TextScreen) instead of Android views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            LoadReferences(activity?.GetType().Assembly);
            Device.PlatformServices = new TextPlatformServices();
            Device.Info = new TextDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            Ticker.SetDefault(null);   // animations: the ticker below finishes them at once
        }

        // Android loads the whole app up front; here assemblies load lazily, so load the head's
        // references now, before DependencyService scans the loaded assemblies for [Dependency].
        static void LoadReferences(Assembly root)
        {
            var seen = new HashSet<string>();
            var todo = new Stack<Assembly>();
            if (root != null) todo.Push(root);
            while (todo.Count > 0)
                foreach (var name in todo.Pop().GetReferencedAssemblies())
                    if (!name.Name.StartsWith("System") && !name.Name.StartsWith("Microsoft") && seen.Add(name.Name))
                        try { todo.Push(Assembly.Load(name)); }
                        catch (Exception) { /* not shipped: as on a device, fails only when used */ }
        }

        sealed class TextDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // No animation frames on a text screen: animations end at once.
        sealed class InstantTicker : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        sealed class TextPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => UiThread.Main?.IsUiThread != true;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                var ui = UiThread.Main;
                if (ui != null) ui.Post(action);
                else Console.Error.WriteLine("! BeginInvokeOnMainThread after the phone stopped: dropped");
            }

            // Like Android's handler: the next tick is due an interval after the callback returned true.
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                var ui = UiThread.Main;
                if (ui == null) return;
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (ui.IsStopped) { timer?.Dispose(); return; }
                    ui.Post(() =>
                    {
                        if (!ui.IsStopped && callback()) timer?.Change(interval, Timeout.InfiniteTimeSpan);
                        else timer?.Dispose();
                    });
                }, null, interval, Timeout.InfiniteTimeSpan);
            }

            public Ticker CreateTicker() => new InstantTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) =>
                Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public void OpenUriAction(Uri uri) => Console.Error.WriteLine("(open " + uri + ")");
            public void QuitApplication() => TextScreen.Current?.Quit();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no app storage on the stand-in phone");
            public SizeRequest GetNativeSize(VisualElement view, double w, double h) => new SizeRequest(new Size(100, 20));

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                Task.FromResult<Stream>(new MemoryStream());

            // Android's sizes in sp, by NamedSize: Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
            static readonly double[] namedSizes = { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 };

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
                size == NamedSize.Default && typeof(Entry).IsAssignableFrom(targetElementType) ? 18 : namedSizes[(int)size];
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>Shows the app: its MainPage goes on the text screen, then it gets OnStart.</summary>
        protected void LoadApplication(Application application) => TextScreen.Load(application);
    }
}
