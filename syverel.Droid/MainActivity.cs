/*
 * Android's launcher activity: it starts Xamarin.Forms, registers the platform services in
 * FreshIOC, then hands over to the shared App.
 */
using Android.App;
using Android.OS;
using FreshMvvm;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using syverel.Dependencies;
using syverel.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace syverel.Droid
{
    [Activity(Label = "syverel", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);

            // These registrations come before LoadApplication because the view models resolve
            // IAdapter from this container.
            FreshIOC.Container.Register<IHTTPClient>(new HTTPClient());
            FreshIOC.Container.Register<ISettings>(new Settings());
            FreshIOC.Container.Register<IDeviceInfo>(new DeviceInfo());
            FreshIOC.Container.Register<IAdapter>(CrossBluetoothLE.Current.Adapter);

            LoadApplication(new App());
        }
    }
}
