/*
 * Code-behind for the login page: on iOS it hides the navigation bar and back button and turns on
 * suggestions for the user name field, and leaving a non-blank user name starts the login command.
 */
using ActionCenter.Helpers;
using ActionCenter.ViewModels;
using Xamarin.Forms;


namespace ActionCenter.Views
{
    public partial class LoginPageRedux : BaseContentPage
    {
        public LoginPageRedux()
        {
            InitializeComponent();

            if (Device.OS == TargetPlatform.iOS)
            {
                NavigationPage.SetHasNavigationBar(this, false);
                NavigationPage.SetHasBackButton(this, false);
                UserNameEntry.Keyboard = Keyboard.Create(KeyboardFlags.Suggestions);
            }
        }

        private void UserName_Unfocused(object sender, FocusEventArgs e)
        {
            if (!(BindingContext is LoginPageReduxViewModel vm))
                return;

            // Leaving a blank user name field does not start login.
            if (string.IsNullOrWhiteSpace(vm.UserName))
                return;

            vm.LoginCommand.Execute();
        }
    }
}
