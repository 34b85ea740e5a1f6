using System;
using syverel.UI.Model;

namespace syverel.ViewModel
{
    /// <summary>
    /// A row of a test list, wrapping its Test.
    /// </summary>
    public class TestItemViewModel : BaseViewModel
    {
        public TestItemViewModel(Test test)
        {
            this.test = test;
        }

        public Test test { get; }

        public TestStatus Status
        {
            get => test.Status;
            set
            {
                test.Status = value;
                OnPropertyChanged();
                // A read fills in the test's date too.
                OnPropertyChanged(nameof(test));
            }
        }

        public TestMode Mode => test.Mode;

        /// <summary>
        /// The test's date for ordering; an unreadable or missing date counts as the earliest.
        /// </summary>
        public DateTime Date => DateTime.TryParse(test.Date, out var date) ? date : DateTime.MinValue;
    }
}
