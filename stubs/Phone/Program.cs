// Stand-in for the phone that runs the app: the Xamarin.Forms Android/iOS platform that creates App, shows its pages
// and hands the user's touches and keys to them, plus LoginPage's web sign-in renderer. Here a console reads the
// user's commands (see the command table in README.md) and prints the screen once the work a command started has
// finished.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ActionCenter;
using ActionCenter.Helpers;
using ActionCenter.Models;
using ActionCenter.Services;
using ActionCenter.Views;
using Acr.UserDialogs;
using ModernHttpClient;
using Plugin.Connectivity;
using Telerik.XamarinForms.Chart;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Switch = Xamarin.Forms.Switch;
using Entities = TALBEVIA.ActionCenter.Entities;

namespace Phone
{
    public static class Program
    {
        private const string Help = "commands: type <field> <text> | fill <field> <text> | done | tap <text> | tap <list> <n> | " +
            "swipe <list> <n> | toggle <list> <n> | toggle <switch> | refresh <list> | bar <n> | tab <title> | back | " +
            "sleep | resume | push | offline | online | quit";

        private static UiThread _ui;
        private static PhoneDialogs _dialogs;
        private static PhoneConnectivity _connectivity;
        private static List<Page> _shown = new List<Page>();
        private static Entry _focused;
        private static LoginPage _signInPage;
        private static WebAuthHelper _signIn;
        private static string _signInUrl;
        private static int _stuckOperations;

        public static void Main()
        {
            _ui = new UiThread();
            SynchronizationContext.SetSynchronizationContext(_ui);

            var platform = Environment.GetEnvironmentVariable("ACTIONCENTER_PLATFORM") == "iOS" ? Device.iOS : Device.Android;
            var services = new PlatformServices(_ui, platform);
            Device.PlatformServices = services;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);

            _connectivity = new PhoneConnectivity();
            CrossConnectivity.Current = _connectivity;
            _dialogs = new PhoneDialogs();
            UserDialogs.Instance = _dialogs;
            var device = new PhoneDevice();
            DependencyService.RegisterSingleton<IEmailService>(device);
            DependencyService.RegisterSingleton<IPhoneService>(device);
            DependencyService.RegisterSingleton<ILocalNotifier>(device);
            XLabs.Ioc.Resolver.Register<IEmailService>(device);
            XLabs.Ioc.Resolver.Register<XLabs.Platform.Device.IDevice>(device);

            if (Settings.NewPushToken == "None" && string.IsNullOrEmpty(Settings.PushToken))
            {
                Settings.NewPushToken = "push-" + Guid.NewGuid().ToString("N");
                Settings.DeviceId = Guid.NewGuid().ToString("B");
            }

            Console.WriteLine($"phone: {platform}, type help for commands");
            var app = new App();
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage))
                    return;
                while (app.MainPage.Navigation.ModalStack.Count > 0)
                    app.MainPage.Navigation.PopModalAsync(false);
            };
            app.SendStart();
            CheckPages();

            while (true)
            {
                RunUntilIdle();
                Screen.Print(_shown, _signInPage != null ? _signInUrl : null);
                var dialog = _dialogs.Pending.TryPeek(out var pending) ? pending : null;
                if (dialog != null)
                    Console.WriteLine(dialog.Text);
                var line = Read();
                if (line == null || (dialog == null && line.Trim() == "quit"))
                    break;
                try
                {
                    if (dialog != null && _dialogs.Pending.TryDequeue(out _))
                        dialog.Answer(line.Trim());
                    else
                        Execute(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[crash] {e.GetType().Name}: {e.Message}");
                    Console.Error.WriteLine(e);
                }
                CheckPages();
            }
        }

        private static string Read()
        {
            var line = Console.ReadLine();
            if (line != null && Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            return line;
        }

        /// <summary>
        /// A device shows each change as it happens. Here the screen is printed only once the UI
        /// queue has been empty for 60 ms with no HTTP request in flight, or after 30 s. Operations
        /// started on the UI context but not completed also count as busy while no dialog waits. A
        /// count unchanged for over 5 s is recorded as stuck and ignored, and that record drops as
        /// operations finish.
        /// </summary>
        private static void RunUntilIdle()
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 30000)
            {
                if (_ui.RunOne(5))
                {
                    CheckPages();
                    quiet.Restart();
                    continue;
                }
                if (_ui.Queued > 0 || NativeMessageHandler.RequestsInFlight > 0)
                {
                    quiet.Restart();
                    continue;
                }
                var operations = _ui.Operations;
                _stuckOperations = Math.Min(_stuckOperations, operations);
                if (operations > _stuckOperations && _dialogs.Pending.IsEmpty)
                {
                    if (quiet.ElapsedMilliseconds > 5000)
                        _stuckOperations = operations;
                    continue;
                }
                if (quiet.ElapsedMilliseconds >= 60)
                    return;
            }
        }

        private static void CheckPages()
        {
            var chain = Screen.VisibleChain();
            if (chain.SequenceEqual(_shown))
                return;
            var old = _shown;
            _shown = chain;
            foreach (var page in Enumerable.Reverse(old).Where(p => !chain.Contains(p)))
                page.SendDisappearing();
            foreach (var page in chain.Where(p => !old.Contains(p)))
                page.SendAppearing();
            if (_focused != null && !Screen.WalkScreen().Contains(_focused))
                _focused = null;

            var login = chain.LastOrDefault() as LoginPage;
            if (login != _signInPage)
            {
                _signIn = null;
                _signInPage = login;
                if (login != null)
                    ShowSignIn(login);
            }
        }

        /// <summary>
        /// On a device, LoginPage's renderer loads this authorize URL in a web view for the user to
        /// sign in. Here the URL is only printed with the screen, its redirects are followed when
        /// the user taps Sign in, and back cancels. Failure navigates back; success stores the
        /// token and its claims, then goes home.
        /// </summary>
        private static void ShowSignIn(LoginPage page)
        {
            var host = App.Environment == "SAT" ? "https://idsat.auth.example/identity/" : "https://id.auth.example/identity/";
            var redirect = Entities.Constants.SmartAppIdentityRedirectUri;
            _signInUrl = host + "connect/authorize?client_id=" + Uri.EscapeDataString(Entities.Constants.SmartAppIdentityClientId) +
                "&redirect_uri=" + Uri.EscapeDataString(redirect) + "&response_type=token&scope=" +
                Uri.EscapeDataString(Entities.Constants.SmartAppIdentityScopes) + "&login_hint=" + Uri.EscapeDataString(Settings.LoginHint) +
                (string.IsNullOrEmpty(Settings.Idp) ? "" : "&acr_values=" + Uri.EscapeDataString("idp:" + Settings.Idp));
            var auth = new WebAuthHelper(new Uri(_signInUrl), new Uri(redirect));
            auth.Completed += async (sender, e) =>
            {
                if (_signIn == auth)
                    _signIn = null;
                if (!e.IsAuthenticated)
                {
                    page.NavigateBack();
                    return;
                }
                var token = e.Account.Properties["access_token"];
                App.SaveToken(token);
                var claims = await TokenHelper.GetClaimsForAccessToken(token);
                App.SaveUserClaims(claims);
                page.NavigateToHome();
            };
            _signIn = auth;
        }

        private static async void SignIn()
        {
            try
            {
                await _signIn.StartAsync();
            }
            catch (Exception e)
            {
                Console.WriteLine("web: cannot load the page: " + e.Message);
            }
        }

        private static void Execute(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            var rest = string.Join(" ", words.Skip(1));
            var command = words[0].ToLowerInvariant();
            switch (command)
            {
                case "help":
                    Console.WriteLine(Help);
                    break;
                case "type":
                case "fill":
                    Type(words.Skip(1).ToList(), command == "type");
                    break;
                case "done":
                    if (_focused != null)
                        Finish(_focused);
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "swipe":
                case "toggle":
                case "refresh":
                    ListCommand(command, words.Skip(1).ToList(), rest);
                    break;
                case "bar":
                    var chart = Screen.WalkScreen().OfType<RadCartesianChart>().FirstOrDefault();
                    var points = chart?.Series.SelectMany(s => s.DataPoints).ToList();
                    if (points == null || !int.TryParse(rest, out var bar) || bar < 1 || bar > points.Count)
                        NotFound("bar " + rest);
                    else
                        chart.SelectDataPoint(points[bar - 1]);
                    break;
                case "tab":
                    var tabs = _shown.OfType<TabbedPage>().LastOrDefault();
                    var tab = tabs?.Children.FirstOrDefault(c => Same(c.Title, rest))
                        ?? (int.TryParse(rest, out var t) && tabs != null && t >= 1 && t <= tabs.Children.Count ? tabs.Children[t - 1] : null);
                    if (tab == null)
                        NotFound("tab " + rest);
                    else
                        tabs.CurrentPage = tab;
                    break;
                case "back":
                    Back();
                    break;
                case "sleep":
                    Application.Current.SendSleep();
                    break;
                case "resume":
                    Application.Current.SendResume();
                    break;
                case "push":
                    Settings.ShouldRefresh = true;
                    break;
                case "offline":
                    _connectivity.Set(false);
                    break;
                case "online":
                    _connectivity.Set(true);
                    break;
                default:
                    Console.WriteLine("unknown command; " + Help);
                    break;
            }
        }

        /// <summary>
        /// A keyboard changes Text one character at a time; here the whole text is set at once, so
        /// TextChanged fires once. The longest leading run of words that names a field wins: 'type
        /// user name bob' tries 'user name bob', then 'user name'.
        /// </summary>
        private static void Type(List<string> words, bool finish)
        {
            for (var n = words.Count; n >= 1; n--)
            {
                var field = string.Join(" ", words.Take(n));
                var input = FindField(field);
                if (input == null)
                    continue;
                if (_focused != null && _focused != input)
                    Unfocus(_focused);
                _focused = input;
                input.SetValue(VisualElement.IsFocusedPropertyKey, true);
                input.Text = string.Join(" ", words.Skip(n));
                if (finish)
                    Finish(input);
                return;
            }
            NotFound(string.Join(" ", words));
        }

        private static Entry FindField(string field)
        {
            foreach (var e in Screen.WalkScreen())
            {
                if (e is Entry entry && (Same(Screen.Name(e), field) || Same(entry.Placeholder, field)))
                    return entry;
                if (!(e is Entry) && Same(Screen.Name(e), field))
                    return Screen.Walk(e).OfType<Entry>().FirstOrDefault();
            }
            return null;
        }

        private static void Finish(Entry input)
        {
            input.SendCompleted();
            Unfocus(input);
        }

        private static void Unfocus(Entry input)
        {
            if (_focused == input)
                _focused = null;
            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// A finger touches one control; here the text picks the first match. It tries a numbered
        /// list item, then toolbar items and screen elements by exact name, then by substring, so
        /// 'tap Sav' reaches a Save button only in the second pass. A disabled button ignores the
        /// tap.
        /// </summary>
        private static void Tap(string text)
        {
            if (_signIn != null && Same(text, "Sign in"))
            {
                SignIn();
                return;
            }
            var words = text.Split(' ');
            if (words.Length > 1 && int.TryParse(words[words.Length - 1], out var n) && FindList(string.Join(" ", words.Take(words.Length - 1))) is RadListView list)
            {
                if (InRange(list, n, text))
                    list.TapItem(n - 1);
                return;
            }

            foreach (var exact in new[] { true, false })
            {
                bool Matches(string s) => s != null && (exact ? Same(s, text) : s.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

                var item = Screen.ToolbarItems(_shown).FirstOrDefault(t => Matches(t.Text));
                if (item != null)
                {
                    ((IMenuItemController)item).Activate();
                    return;
                }
                foreach (var e in Screen.WalkScreen())
                {
                    if (e is Button button && (Matches(button.Text) || Matches(Screen.Name(e))))
                    {
                        if (button.IsEnabled)
                            button.SendClicked();
                        return;
                    }
                    if (Screen.IsTappable(e) && (Matches(Screen.Name(e)) || Screen.Walk(e).Any(d => Matches(Screen.Text(d)))))
                    {
                        foreach (var tap in ((View)e).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                            tap.SendTapped((View)e);
                        return;
                    }
                }
            }
            NotFound(text);
        }

        private static void ListCommand(string command, List<string> words, string rest)
        {
            var number = words.Count > 1 && int.TryParse(words[words.Count - 1], out var n) ? n : 0;
            var list = FindList(number > 0 ? string.Join(" ", words.Take(words.Count - 1)) : rest);
            if (command == "toggle" && (list == null || number == 0))
            {
                ToggleSwitch(rest);
                return;
            }
            if (list != null && command == "refresh")
            {
                list.RequestRefresh();
                return;
            }
            if (list == null || number == 0)
            {
                NotFound(command + " " + rest);
                return;
            }
            if (!InRange(list, number, rest))
                return;
            if (command == "swipe")
            {
                list.SwipeItem(number - 1);
                return;
            }
            var view = list.ItemViews[number - 1];
            var toggle = view == null ? null : Screen.Walk(view).OfType<Switch>().FirstOrDefault();
            if (command == "toggle" && toggle != null)
                toggle.IsToggled = !toggle.IsToggled;
            else
                NotFound(command + " " + rest);
        }

        private static void ToggleSwitch(string text)
        {
            foreach (var e in Screen.WalkScreen())
            {
                if (e is SwitchCell cell && (Same(cell.Text, text) || Same(Screen.Name(e), text)))
                {
                    cell.On = !cell.On;
                    return;
                }
                if (e is Switch sw && Same(Screen.Name(e), text))
                {
                    sw.IsToggled = !sw.IsToggled;
                    return;
                }
            }
            NotFound("toggle " + text);
        }

        private static RadListView FindList(string name) =>
            Screen.WalkScreen().OfType<RadListView>().FirstOrDefault(e => Same(Screen.Name(e), name));

        private static bool InRange(RadListView list, int n, string text)
        {
            if (n >= 1 && n <= list.ShownItems.Count)
                return true;
            NotFound(text);
            return false;
        }

        /// <summary>
        /// iOS has no back key, so there back acts only as the navigation bar's back button. On
        /// Android it goes to the top modal page, or else the main page. Where a device would leave
        /// the app when nothing handles back, here it only prints.
        /// </summary>
        private static void Back()
        {
            if (_signIn != null)
            {
                _signIn.Cancel();
                return;
            }
            var root = Application.Current.MainPage;
            if (root == null)
                return;
            if (root.Navigation.ModalStack.Count > 0)
                root = root.Navigation.ModalStack.Last();
            if (Device.RuntimePlatform == Device.iOS)
            {
                var nav = _shown.OfType<NavigationPage>().LastOrDefault();
                if (nav != null && nav.StackDepth > 1 && NavigationPage.GetHasNavigationBar(nav.CurrentPage) && NavigationPage.GetHasBackButton(nav.CurrentPage))
                    nav.PopAsync();
                else
                    Console.WriteLine("back: no back button");
                return;
            }
            if (!root.SendBackButtonPressed())
                Console.WriteLine("back: not handled");
        }

        private static bool Same(string a, string b) =>
            a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        private static void NotFound(string what) => Console.WriteLine($"not on the screen: {what}");
    }
}
