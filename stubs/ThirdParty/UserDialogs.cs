// Stand-in for Acr.UserDialogs: toasts and confirmations on the console. Toasts go to standard
// output; a confirmation asks on standard output and reads its answer from standard input.
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        /// <summary>
        /// Shows a toast; disposing the result hides it.
        /// </summary>
        IDisposable Toast(ToastConfig config);

        /// <summary>
        /// Asks a yes/no question; true when OkText is chosen.
        /// </summary>
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleUserDialogs();
    }

    public enum ToastPosition
    {
        Top,
        Bottom
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public ToastPosition Position { get; set; } = ToastPosition.Bottom;

        public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

        public string Icon { get; set; }

        public Color BackgroundColor { get; set; } = Color.Default;

        public Color MessageTextColor { get; set; } = Color.Default;

        public ToastConfig SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; } = "Ok";

        public string CancelText { get; set; } = "Cancel";
    }

    public class ConsoleUserDialogs : IUserDialogs
    {
        public IDisposable Toast(ToastConfig config)
        {
            Console.Out.WriteLine(config.Message);
            return Disposable.Empty;
        }

        /// <summary>
        /// Writes the title, the message and "OkText/CancelText?", then reads one line. Only an
        /// answer equal to OkText (ignoring case and surrounding spaces) confirms; end of input
        /// does not.
        /// </summary>
        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            CancellationToken token = cancelToken ?? CancellationToken.None;
            return Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(config.Title))
                {
                    Console.Out.WriteLine(config.Title);
                }

                if (!string.IsNullOrEmpty(config.Message))
                {
                    Console.Out.WriteLine(config.Message);
                }

                Console.Out.WriteLine($"{config.OkText}/{config.CancelText}?");

                string answer = Console.In.ReadLine();
                return answer != null
                    && string.Equals(answer.Trim(), config.OkText, StringComparison.OrdinalIgnoreCase);
            }, token);
        }
    }
}
