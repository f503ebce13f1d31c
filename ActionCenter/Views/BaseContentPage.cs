/*
 * Abstract base page shared by the app's content pages, adding no behavior.
 */
using Xamarin.Forms;

namespace ActionCenter.Views
{
    public abstract class BaseContentPage : ContentPage
    {
        protected BaseContentPage()
        {

        }
    }
}
