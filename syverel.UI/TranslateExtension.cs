using System;
using syverel.UI.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace syverel.UI
{
    /// <summary>
    /// Looks Text up in AppResources; an unknown key shows as itself.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
