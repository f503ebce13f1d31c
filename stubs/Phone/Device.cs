// Stand-in for the phone's own services as its platform code registers them: mail composer, dialer, launcher badge,
// network state, and the native dialogs behind Acr.UserDialogs.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using ActionCenter.Services;
using Acr.UserDialogs;
using Plugin.Connectivity.Abstractions;

namespace Phone
{
    public class PhoneDevice : IEmailService, IPhoneService, ILocalNotifier, XLabs.Platform.Device.IDevice, XLabs.Platform.Services.IPhoneService
    {
        public bool CanSend => Environment.GetEnvironmentVariable("ACTIONCENTER_MAIL") != "none";

        public XLabs.Platform.Services.IPhoneService PhoneService => this;

        public void ShowDraft(string subject, string body, bool html = false, string to = null)
        {
            Console.WriteLine($"draft: to={to} subject={subject}");
            foreach (var line in string.IsNullOrEmpty(body) ? new string[0] : body.Replace("\r\n", "\n").Split('\n'))
                Console.WriteLine("  | " + line);
        }

        public void Call(string number) => Console.WriteLine($"call: {number}");

        public void DialNumber(string number) => Call(number);

        public void MakeBadgeNotification(int number, DateTime time) => Console.WriteLine($"badge: {number}");

        public void Cancel(int id) => Console.WriteLine("badge: cleared");
    }

    public class PhoneConnectivity : IConnectivity
    {
        public bool IsConnected { get; private set; } = true;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void Set(bool connected)
        {
            if (IsConnected == connected)
                return;
            IsConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
        }
    }

    public class Dialog
    {
        public string Text;
        public Action<string> Answer;
    }

    /// <summary>
    /// Acr.UserDialogs draws native dialogs. Here each dialog is queued in Pending, and its task
    /// completes only when Program answers it with a console line. ShowLoading and HideLoading do
    /// nothing, and ShowError only prints and ignores its timeout, where the library shows a
    /// loading overlay and an error indicator.
    /// </summary>
    public class PhoneDialogs : IUserDialogs
    {
        public ConcurrentQueue<Dialog> Pending { get; } = new ConcurrentQueue<Dialog>();

        public void Alert(string message) => AlertAsync(message);

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Show($"[alert] {Title(title)}{message} ({okText ?? "Ok"})", _ => done.TrySetResult(true));
            return done.Task;
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            okText = okText ?? "Ok";
            Show($"[confirm] {Title(title)}{message} ({okText}/{cancelText ?? "Cancel"})", a => done.TrySetResult(IsYes(a, okText)));
            return done.Task;
        }

        public void Confirm(ConfirmConfig config)
        {
            Show($"[confirm] {config.Message} ({config.OkText}/{config.CancelText})", a => config.OnAction?.Invoke(IsYes(a, config.OkText)));
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons)
        {
            var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            var options = (buttons ?? new string[0]).Concat(destructive != null ? new[] { destructive } : new string[0]).ToList();
            var list = string.Join(" ", options.Select((o, i) => $"{i + 1}) {o}"));
            Show($"[choose] {title}: {list}{(cancel != null ? $" ({cancel})" : "")}", a =>
            {
                // A native sheet returns the tapped button. Here a number n picks options[n - 1],
                // and a case-insensitive name picks that option. Any other answer returns cancel,
                // so 'x' gives the cancel text.
                var choice = int.TryParse(a, out var n) && n >= 1 && n <= options.Count ? options[n - 1]
                    : options.FirstOrDefault(o => string.Equals(o, a, StringComparison.OrdinalIgnoreCase)) ?? cancel;
                done.TrySetResult(choice);
            });
            return done.Task;
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default)
        {
            var done = new TaskCompletionSource<PromptResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            cancelText = cancelText ?? "Cancel";
            Show($"[prompt] {Title(title)}{message} <{placeholder}> ({okText ?? "Ok"}/{cancelText})", a =>
                done.TrySetResult(string.Equals(a, cancelText, StringComparison.OrdinalIgnoreCase)
                    ? new PromptResult(false, "")
                    : new PromptResult(true, a)));
            return done.Task;
        }

        public void ShowLoading(string title = null, MaskType? masktype = null)
        {
        }

        public void HideLoading()
        {
        }

        public void ShowError(string message, int timeoutMillis) => Console.WriteLine($"[error] {message}");

        private void Show(string text, Action<string> answer) => Pending.Enqueue(new Dialog { Text = text, Answer = answer });

        private static string Title(string title) => string.IsNullOrEmpty(title) ? "" : title + ": ";

        private static bool IsYes(string answer, string okText) =>
            new[] { "yes", "y", "ok", okText }.Any(w => string.Equals(w, answer.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
