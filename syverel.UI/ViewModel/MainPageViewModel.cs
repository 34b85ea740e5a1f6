/*
 * Empty view model; everything it offers is inherited from BaseViewModel.
 */
namespace syverel.ViewModel
{
    public class MainPageViewModel : BaseViewModel
    {
        public MainPageViewModel()
        {

        }
    }
}
