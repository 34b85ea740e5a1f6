/*
 * Turns one Test into the results screen: text fields, a verdict icon and message, a table of
 * per-minute readings, and an OxyPlot chart. Assigning Test is the trigger. Its setter copies
 * room, location and comments, then CreateDataChart reads Test.Data as hex bytes, takes the score
 * from byte 67 and the invalid flag from bit 1 of byte 5, and picks a verdict against the
 * configured green and red thresholds. It then samples bytes 28 to 68 into DataTable and a point
 * list, and adds six series and two axes to the PlotModel built in the constructor. A frame
 * shorter than SDProtocol.FrameLength skips all of this and only sets Invalid.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using syverel.UI.Model;
using System.Linq;
using syverel.UI.Model.Repository;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using static OxyPlot.LineStyle;
using Xamarin.Forms;
using syverel.UI.Pages;
using syverel.UI;
using syverel.UI.Resx;

using syverel.UI.Extensions;
using syverel.UI.Protocols.SD;

namespace syverel.ViewModel
{
    public class ResultsTestingViewModel : BaseViewModel
    {
        

        private string site;
        public string Site
        {
            get { return site; }
            set
            {
                SetProperty(ref site, value);
            }
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                SetProperty(ref address, value);
            }
        }

        private string unit;
        public string Unit
        {
            get { return unit; }
            set
            {
                SetProperty(ref unit, value);
            }
        }

        private string location;
        public string Location
        {
            get { return location; }
            set
            {
                SetProperty(ref location, value);
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                SetProperty(ref description, value);
            }
        }

        private string numResult;
        public string NumResult
        {
            get { return numResult; }
            set
            {
                SetProperty(ref numResult, value);
            }
        }

        private string iconName;
        public string IconName
        {
            get { return iconName; }
            set
            {
                SetProperty(ref iconName, value);
            }
        }

        private string textResult;
        public string TextResult
        {
            get { return textResult; }
            set
            {
                SetProperty(ref textResult, value);
            }
        }

        /// <summary>
        /// Created once in the constructor; CreateDataChart adds to its Series and Axes without
        /// clearing them.
        /// </summary>
        PlotModel _chartModel;
        public PlotModel ChartModel
        {
            get
            {
                return _chartModel;
            }
            set
            {
                SetProperty(ref _chartModel, value);
            }
        }

        /// <summary>
        /// Filled by CreateDataChart with the same samples as DataTable, then reassigned without
        /// its first four entries.
        /// </summary>
        List<OxyPlot.DataPoint> dataPoints = new List<OxyPlot.DataPoint>();

        List<DataPoint> datatable;
        public List<DataPoint> DataTable
        {
            get
            {
                return datatable;
            }
            set
            {
                SetProperty(ref datatable, value);
            }
        }

        bool invalid;
        public bool Invalid
        {
            get { return invalid; }
            set
            {
                SetProperty(ref invalid, value);
            }
        }

        Test test;
        public Test Test
        {
            get
            {
                return test;
            }
            // The value is stored first because LoadData and CreateDataChart both read the Test
            // property; a null value throws in LoadData.
            set
            {
                SetProperty(ref test, value);
                LoadData();
                CreateDataChart();

            }
        }

        public ResultsTestingViewModel(IUserDialogs dialogs) : base(dialogs)
        {
            // Assigned to the backing field, so no change notification is raised for this first
            // model.
            _chartModel = new PlotModel
            {
                PlotMargins = new OxyThickness(30, 10, 0, 30),
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendOrientation = LegendOrientation.Vertical,
                PlotAreaBorderColor = OxyColors.Transparent,
                PlotAreaBorderThickness = new OxyThickness(1, 0, 0, 0)

            };
 
        }

        private void LoadData()
        {
            // The Test's Room is shown as Unit, and LocationDescription and Comments fill Location
            // and Description.
            Unit = Test.Room;
            Location = Test.LocationDescription;
            Description = Test.Comments;
        }

        private void CreateDataChart()
        {
            
            // Each byte becomes one two-digit hex string, so convertedData[i] is byte i of the
            // frame.
            string[] convertedData = BitConverter.ToString(Test.Data).Split('-');

            // The fixed reads below go up to index 68.
            if (convertedData.Length >= SDProtocol.FrameLength)
            {
                var reading = 1;
                var elapsedMinutes = 0f;
                // The score is kept as text and parsed again at each comparison below.
                NumResult = (Convert.ToInt32(convertedData[67], 16) - SDProtocol.Offset).ToString();

                string flagBits = Convert.ToString(Convert.ToInt32(convertedData[5], 16), 2);
                Invalid = (new string(flagBits.Reverse().ToArray())).PadRight(2, '0').Substring(1, 1) == "1";

                // A frame marked invalid asks for more testing whatever its score.
                if (!Invalid && int.Parse(NumResult) < int.Parse(Configuration.ThresholdGreen))
                {
                    IconName = "okgreen";
                    TextResult = AppResources.NO_BEDBUGS;
                }
                else if (Invalid || (int.Parse(NumResult) >= int.Parse(Configuration.ThresholdGreen) && int.Parse(NumResult) < int.Parse(Configuration.ThresholdRed)))
                {
                    Invalid = true;
                    IconName = "yellowquestion";
                    TextResult = AppResources.ADDITIONAL_TESTING;
                }
                else if (int.Parse(NumResult) >= int.Parse(Configuration.ThresholdRed))
                {
                    IconName = "redbedbug";
                    TextResult = AppResources.BEDBUGS_DETECTED;
                }
                DataTable = new List<DataPoint>();
                // Reading cycles 1 to 4 within each minute, and each byte's minute is
                // elapsedMinutes plus one quarter per reading.
                for (var i = 28; i <= 68; i++)
                {
                    int currentValue = Convert.ToInt32(convertedData[i], 16) - SDProtocol.Offset;
                    // This value is always overwritten, because reading is always between 1 and 4.
                    float minute = i - 28;

                    if (reading == 1)
                    {
                        minute = elapsedMinutes + 0.25f;
                    }
                    if (reading == 2)
                    {
                        minute = elapsedMinutes + 0.50f;
                    }
                    if (reading == 3)
                    {
                        minute = elapsedMinutes + 0.75f;
                    }
                    // Only the fourth reading of each minute is kept. Bytes 31, 35 through 67 give
                    // points at minutes 1 through 10; byte 68 starts an eleventh minute and is
                    // dropped.
                    if (reading == 4)
                    {
                        minute = elapsedMinutes + 1.00f;
                        DataTable.Add(new DataPoint() { minute = minute, value = currentValue});
                        dataPoints.Add(new OxyPlot.DataPoint(minute, currentValue));
                    }

                    if (reading == 4)
                    {
                        reading = 1;
                        elapsedMinutes++;
                    }
                    else
                    {
                        reading++;
                    }


                }

                // With the ten points above, dropping four leaves minutes 5 through 10, which
                // matches the 5-to-10 span of the threshold bands; DataTable keeps all ten.
                dataPoints = dataPoints.Skip(4).ToList();

                var readingSeries = new LineSeries
                {
                    Color = OxyColor.Parse("#cccccc"),
                    StrokeThickness = 2,
                    LineStyle = Solid,
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 3,
                    MarkerStroke = OxyColor.Parse("#000000"),
                    MarkerFill = OxyColor.Parse("#000000"),

                    ItemsSource = dataPoints,
                };

                // Range(5, 6) yields 5 through 10, so each threshold line runs flat across minutes
                // 5 to 10 at the configured value.
                var redLineSeries = new LineSeries
                {
                    Color = OxyColor.Parse("#ff0000"),
                    LineStyle = Solid,
                    
                    ItemsSource = Enumerable.Range(start: 5, count: 6).Select(m => new OxyPlot.DataPoint(m, double.Parse(Configuration.ThresholdRed))),
                    
                };

                var greenLineSeries = new LineSeries
                {
                    Color = OxyColor.Parse("#009d00"),
                    LineStyle = Solid,
                    
                    ItemsSource = Enumerable.Range(start: 5, count: 6).Select(m => new OxyPlot.DataPoint(m, double.Parse(Configuration.ThresholdGreen))),
                };


                // The yellow band fills from the green threshold up to the red threshold over the
                // same minutes.
                AreaSeries yellowSeries = new AreaSeries
                {
                    Color = OxyColor.Parse("#fffa9d"),
                    StrokeThickness = 2,
                    LineStyle = Solid,
                    Title = "More testing needed",

                    Color2 = OxyColors.Transparent


                };
                for (var i = 5; i <= 10; i++)
                {
                    yellowSeries.Points.Add(new OxyPlot.DataPoint(i, double.Parse(Configuration.ThresholdGreen)));
                    yellowSeries.Points2.Add(new OxyPlot.DataPoint(i, double.Parse(Configuration.ThresholdRed)));
                }

                // The lower edge of the green band is the smallest table value, or 0 if none is
                // negative. Values from -3 to 40 give -3; values from 2 to 40 give 0.
                double dataMin = DataTable.Min(z => z.value);
                dataMin = dataMin < 0 ? dataMin : 0;

                AreaSeries greenSeries = new AreaSeries
                {
                    Color = OxyColor.Parse("#c4ffc4"),
                    StrokeThickness = 2,
                    LineStyle = Solid,
                   
                    Title = "No bed bugs",

                    Color2 = OxyColors.Transparent

                };
                for (var i = 5; i <= 10; i++)
                {
                    greenSeries.Points.Add(new OxyPlot.DataPoint(i, double.Parse(Configuration.ThresholdGreen)));
                    greenSeries.Points2.Add(new OxyPlot.DataPoint(i, dataMin));
                }

                // The upper edge of the red band is the largest of the table maximum, the score
                // and the red threshold. With max 30, score 25 and red 20 it is 30; with max 12,
                // score 10 and red 20 it is 20.
                double dataMax = DataTable.Max(z => z.value);
                dataMax = dataMax >= int.Parse(NumResult) ? dataMax : int.Parse(NumResult);
                dataMax = dataMax <= double.Parse(Configuration.ThresholdRed) ? double.Parse(Configuration.ThresholdRed) : dataMax;

                AreaSeries redSeries = new AreaSeries
                {
                    Color = OxyColor.Parse("#ffc4c4"),
                    StrokeThickness = 2,
                    LineStyle = Solid,
                    
                    Title = "Bed bugs detected",

                    Color2 = OxyColors.Transparent

                };
                for (var i = 5; i <= 10; i++)
                {
                    redSeries.Points.Add(new OxyPlot.DataPoint(i, double.Parse(Configuration.ThresholdRed)));
                    redSeries.Points2.Add(new OxyPlot.DataPoint(i, dataMax));
                }

                // Taken from the plotted minutes 5 to 10 only: 0 when every point is at or above
                // red, otherwise the lowest point. With red 20, points from 22 to 30 give 0 and
                // points from 3 to 30 give 3.
                double yMin = dataPoints.Min(p => p.Y) >= double.Parse(Configuration.ThresholdRed) ? 0 : dataPoints.Min(p => p.Y);

                ChartModel.Series.Add(readingSeries);
                ChartModel.Series.Add(redSeries);
                ChartModel.Series.Add(yellowSeries);
                ChartModel.Series.Add(greenSeries);
                ChartModel.Series.Add(redLineSeries);
                ChartModel.Series.Add(greenLineSeries);

                // Zoom and pan are disabled on both axes so the view stays fixed; the bottom axis
                // marks every minute.
                ChartModel.Axes.Add(new LinearAxis()
                {
                    AxislineStyle = Solid,
                    MinorTickSize = 0,
                    MajorGridlineStyle = Solid,
                    MinorGridlineStyle = Solid,
                    Position = AxisPosition.Bottom,
                    MinorStep = 1,
                    MajorStep = 1,
                    Title = "Time (min)",
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                });

                // Only the minimum is fixed; OxyPlot fits the maximum to the series.
                ChartModel.Axes.Add(new LinearAxis()
                {
                    Position = AxisPosition.Left,
                    Title = "Bed bug residue",
                    Minimum = yMin,
                    IsZoomEnabled = false,
                    IsPanEnabled = false
                    
                });

            }
            else
            {
                // A short frame leaves NumResult, the icon, the text, the table and the chart
                // unset; only Invalid records it.
                Invalid = true;
            }
        }

    }
}
