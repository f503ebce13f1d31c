// Stand-in for Acr.UserDialogs: the dialog interface the app calls; the platform (the stand-in phone) implements it.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }

    public interface IUserDialogs
    {
        void Alert(string message);

        Task AlertAsync(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        void Confirm(ConfirmConfig config);

        Task<string> ActionSheetAsync(string title, string cancel, string destructive, params string[] buttons);

        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default);

        void ShowLoading(string title = null, MaskType? masktype = null);

        void HideLoading();

        void ShowError(string message, int timeoutMillis);
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";

        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetAction(Action<bool> action)
        {
            OnAction = action;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }
    }

    /// <summary>
    /// This stub defines only Default, while the library's InputType also has values such as Email,
    /// Number and Password.
    /// </summary>
    public enum InputType
    {
        Default
    }

    /// <summary>
    /// This stub defines only Gradient, while the library's MaskType also has Black, Clear and
    /// None.
    /// </summary>
    public enum MaskType
    {
        Gradient
    }
}
