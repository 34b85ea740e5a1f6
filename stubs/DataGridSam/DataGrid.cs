// Stand-in for DataGridSam's DataGrid: lays out a header and a row of Labels per item, one Label
// a column, read from the item's property that the column names.
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace DataGridSam
{
    public class DataGridColumn : BindableObject
    {
        public string Title { get; set; }
        public string PropertyName { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        /// <summary>
        /// Build never reads Width: cells sit in horizontal stacks at their natural size, while
        /// DataGridSam sizes each column by it.
        /// </summary>
        public GridLength Width { get; set; }
    }

    public class DataGrid : StackLayout
    {
        /// <summary>
        /// Only a new ItemsSource or a change to Columns rebuilds the grid, so items added to an
        /// observable source show only then, unlike in DataGridSam.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DataGrid),
                propertyChanged: (b, o, n) => ((DataGrid)b).Build());

        public DataGrid()
        {
            Columns.CollectionChanged += (s, e) => Build();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        public Color HeaderBackgroundColor { get; set; }
        public double RowsFontSize { get; set; }
        public double HeaderFontSize { get; set; }

        void Build()
        {
            Children.Clear();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = HeaderBackgroundColor };
            foreach (var column in Columns)
                header.Children.Add(new Label { Text = column.Title, FontSize = HeaderFontSize, HorizontalTextAlignment = column.HorizontalTextAlignment });
            Children.Add(header);
            if (ItemsSource == null)
                return;
            foreach (var item in ItemsSource)
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var column in Columns)
                    row.Children.Add(new Label
                    {
                        Text = item.GetType().GetProperty(column.PropertyName)?.GetValue(item)?.ToString(),
                        FontSize = RowsFontSize,
                        HorizontalTextAlignment = column.HorizontalTextAlignment
                    });
                Children.Add(row);
            }
        }
    }
}
