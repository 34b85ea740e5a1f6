/*
 * Draws one test row whose labels bind to paths under "test" on the BindingContext, which matches
 * the test property of TestItemViewModel. The Status property drives the button: its change
 * callback calls UpdateButton for the label and enabled state. The click handler picks which
 * command to run from Status at the moment of the tap. Mode and IntervalInSeconds are stored as
 * bindable properties, but nothing in this control reads them.
 */
using System.Windows.Input;
using syverel.UI.Model;
using syverel.UI.Resx;
using Xamarin.Forms;

namespace syverel.UI.Views
{
    /// <summary>
    /// A row of a test list: the test's room, location and date, and one button. Once Status is
    /// Completed it shows "View Results" and runs ShowResultsCommand, before that it reads the
    /// probe with ReadResultsCommand; both get ReadResultsParameter.
    /// </summary>
    public class TestControl : ContentView
    {
        public static readonly BindableProperty ReadResultsParameterProperty =
            BindableProperty.Create(nameof(ReadResultsParameter), typeof(object), typeof(TestControl));

        public static readonly BindableProperty ReadResultsCommandProperty =
            BindableProperty.Create(nameof(ReadResultsCommand), typeof(ICommand), typeof(TestControl));

        public static readonly BindableProperty ShowResultsCommandProperty =
            BindableProperty.Create(nameof(ShowResultsCommand), typeof(ICommand), typeof(TestControl));

        /// <summary>
        /// Only this property has a change callback, so only a change of Status redraws the button.
        /// </summary>
        public static readonly BindableProperty StatusProperty =
            BindableProperty.Create(nameof(Status), typeof(TestStatus), typeof(TestControl), TestStatus.New,
                propertyChanged: (b, o, n) => ((TestControl)b).UpdateButton());

        public static readonly BindableProperty ModeProperty =
            BindableProperty.Create(nameof(Mode), typeof(TestMode), typeof(TestControl), TestMode.Current);

        public static readonly BindableProperty IntervalInSecondsProperty =
            BindableProperty.Create(nameof(IntervalInSeconds), typeof(int), typeof(TestControl), 0);

        readonly Button button;

        public TestControl()
        {
            var room = new Label { FontAttributes = FontAttributes.Bold };
            // The binding paths are relative to the BindingContext. TestItemViewModel raises a
            // change for "test" when its Status is set, which makes these labels re-read the
            // test's fields.
            room.SetBinding(Label.TextProperty, "test.Room");
            var location = new Label();
            location.SetBinding(Label.TextProperty, "test.LocationDescription");
            var date = new Label { FontSize = 10 };
            date.SetBinding(Label.TextProperty, "test.Date");
            button = new Button { Style = (Style)Application.Current.Resources["Button_Default"] };
            // The handler does nothing when the chosen command is null or its CanExecute returns
            // false. The same ReadResultsParameter is passed to whichever command runs.
            button.Clicked += (s, e) =>
            {
                // For example, a Completed row runs ShowResultsCommand, while New or any other
                // status runs ReadResultsCommand.
                var command = Status == TestStatus.Completed ? ShowResultsCommand : ReadResultsCommand;
                if (command?.CanExecute(ReadResultsParameter) ?? false)
                    command.Execute(ReadResultsParameter);
            };
            Content = new StackLayout { Padding = 5, Children = { room, location, date, button } };
            // The change callback does not fire for the default value New, so this call sets the
            // initial "Read Results" text.
            UpdateButton();
        }

        public object ReadResultsParameter
        {
            get => GetValue(ReadResultsParameterProperty);
            set => SetValue(ReadResultsParameterProperty, value);
        }

        public ICommand ReadResultsCommand
        {
            get => (ICommand)GetValue(ReadResultsCommandProperty);
            set => SetValue(ReadResultsCommandProperty, value);
        }

        public ICommand ShowResultsCommand
        {
            get => (ICommand)GetValue(ShowResultsCommandProperty);
            set => SetValue(ShowResultsCommandProperty, value);
        }

        public TestStatus Status
        {
            get => (TestStatus)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        public TestMode Mode
        {
            get => (TestMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        public int IntervalInSeconds
        {
            get => (int)GetValue(IntervalInSecondsProperty);
            set => SetValue(IntervalInSecondsProperty, value);
        }

        void UpdateButton()
        {
            // For example, Reading shows "Reading...", Completed shows the localized results text,
            // and every other status shows "Read Results".
            button.Text = Status == TestStatus.Completed ? AppResources.VIEW_RESULTS
                : Status == TestStatus.Reading ? "Reading..." : "Read Results";
            // Disabling the button during Reading keeps a tap from starting a second read while
            // one is in progress.
            button.IsEnabled = Status != TestStatus.Reading;
        }
    }
}
