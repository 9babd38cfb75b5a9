/*
 * Drives a timed popup: ShowPopup sets the message, opens the popup and closes it after a delay,
 * while HidePopup closes it at once. Both bump a shared sequence counter, so a delayed close acts
 * only if nothing newer has happened since it started.
 */
using System;
using System.Threading.Tasks;
using Reactive.Bindings;
using Serilog;
using Prirarel.RalriVex.Core.Helpers;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class PopupViewModel
    {
        private int sequence;

        public PopupViewModel()
        {
            OwnerName = "Undefined";
            IsPopupOpen = new ReactivePropertySlim<bool>();
            PopupMessage = new ReactivePropertySlim<string>(string.Empty);
            PopupPeriod = new ReactivePropertySlim<double>(5);
        }

        public string OwnerName { get; set; }

        public ReactivePropertySlim<bool> IsPopupOpen { get; }

        public ReactivePropertySlim<string> PopupMessage { get; }

        public ReactivePropertySlim<double> PopupPeriod { get; }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, and the caller cannot
        /// observe when it completes. Example: show A at 0s (sequence 1) and B at 3s (sequence 2),
        /// both with the default 5s. A wakes at 5s, sees 2 ≠ 1 and leaves, and B closes the popup
        /// at 8s.
        /// </summary>
        public async void ShowPopup(string message, bool localize = false, TimeSpan? period = null, params object[] args)
        {
            // SequenceをPopupだけが知る
            var currentSequence = ++this.sequence;

            // 言語リソースから文字列を取り出す
            if (localize)
            {
                message = StringUtils.GetAppResourceString(message, message);
            }

            // フォーマットの引数が指定されていたらFormatしておく
            if (args != null && args.Length > 0)
            {
                // Placeholders are filled from args after localization, so resource strings can
                // carry format items.
                message = string.Format(message, args);
            }

            // Logs only when the popup opens or its text changes, so showing the same message
            // again while it is open only extends the timer.
            if (!this.IsPopupOpen.Value || message != this.PopupMessage.Value)
            {
                Log.Information("PopupViewModel.ShowPopup (" + this.OwnerName + "): " + (this.IsPopupOpen.Value ? "Replaced" : "Opened") + " \"" + message + "\"");
            }

            // 指定した文字列を表示させ、periodで指定した時間が経過したら閉じる
            this.PopupMessage.Value = message ?? string.Empty;
            this.IsPopupOpen.Value = true;

            // メッセージ表示
            await Task.Delay(period ?? TimeSpan.FromSeconds(this.PopupPeriod.Value));

            // もうすでにキャンセルされてるか、新しいメッセージが表示されてるか
            if (currentSequence != this.sequence)
            {
                return;
            }

            Log.Information("PopupViewModel.ShowPopup (" + this.OwnerName + "): Closed");
            this.IsPopupOpen.Value = false;
            this.PopupMessage.Value = string.Empty;
        }

        public void HidePopup()
        {
            // クローズ済みのやつをクローズしに行ってもリターン
            if (!this.IsPopupOpen.Value)
            {
                return;
            }

            Log.Information("PopupViewModel.HidePopup (" + this.OwnerName + "): Closed");

            // シーケンスを勝手に進めてこれまでに表示してきたメッセージは全部無効にする
            this.sequence++;
            this.IsPopupOpen.Value = false;
            this.PopupMessage.Value = string.Empty;
        }
    }
}
