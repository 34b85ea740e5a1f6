// Stand-in for OxyPlot.Xamarin.Forms' PlotView: holds the chart's model; the text screen shows
// what the model holds instead of drawing it.
using OxyPlot;
using Xamarin.Forms;

namespace OxyPlot.Xamarin.Forms
{
    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public override string ToString()
            => Model == null ? "Chart: no model" : $"Chart: {Model.Series.Count} series, {Model.Axes.Count} axes";
    }
}
