// Stand-in for Acr.UserDialogs: every dialog goes through the current page's DisplayAlert,
// DisplayActionSheet or DisplayPromptAsync, so the platform (the host) shows it and takes the answer;
// the loading overlay is written to the trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Only Name is defined here, while Acr.UserDialogs' InputType also has kinds such as Email,
    /// Number and Password.
    /// </summary>
    public enum InputType { Name }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null) { Text = text; Action = action; }
        public string Text { get; set; }
        public Action Action { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public List<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();
        public ActionSheetOption Cancel { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string value) { Ok = ok; Value = value; }
        public bool Ok { get; }
        public string Value { get; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Placeholder { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public bool IsCancellable { get; set; } = true;
        public InputType InputType { get; set; }
        public Action<PromptResult> OnAction { get; set; }
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        void Alert(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        void Confirm(ConfirmConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void ActionSheet(ActionSheetConfig config);
        void Prompt(PromptConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        static Page Page => Application.Current.MainPage;

        public void ShowLoading(string title = null) => Trace.WriteLine($"(loading: {title})");

        public void HideLoading() => Trace.WriteLine("(loading done)");

        public void Alert(string message, string title = null, string okText = null) => Page.DisplayAlert(title, message, okText ?? "Ok");

        /// <summary>
        /// The cancellation token is ignored in this stub, so it cannot close the dialog, unlike
        /// Acr.UserDialogs, where cancelling the token dismisses the open dialog.
        /// </summary>
        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            => Page.DisplayAlert(title, message, okText ?? "Ok", cancelText ?? "Cancel");

        public async void Confirm(ConfirmConfig config) => config.OnAction?.Invoke(await ConfirmAsync(config.Message, config.Title, config.OkText, config.CancelText));

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
            => Page.DisplayActionSheet(title, cancel, destructive, buttons);

        public async void ActionSheet(ActionSheetConfig config)
        {
            var choice = await Page.DisplayActionSheet(config.Title, config.Cancel?.Text, null, config.Options.Select(o => o.Text).ToArray());
            (config.Options.FirstOrDefault(o => o.Text == choice) ?? config.Cancel)?.Action?.Invoke();
        }

        public async void Prompt(PromptConfig config)
        {
            // InputType is not passed on in this stub, so the prompt's keyboard does not follow
            // it, unlike Acr.UserDialogs, which picks the keyboard from InputType.
            var text = await Page.DisplayPromptAsync(config.Title, config.Message, config.OkText, config.IsCancellable ? config.CancelText : null, config.Placeholder);
            config.OnAction?.Invoke(new PromptResult(text != null, text ?? string.Empty));
        }
    }
}
