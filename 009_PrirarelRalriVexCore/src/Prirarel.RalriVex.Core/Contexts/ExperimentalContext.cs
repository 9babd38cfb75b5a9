/*
 * Holds switches for experimental features as bindable properties, which raise change
 * notifications through Prism's SetProperty. The constructor sets the defaults. IsShowRFD reads
 * true only when both its own flag and IsCalculateRFD are true, so a change to IsCalculateRFD also
 * raises a notification for IsShowRFD. InitializeAsync completes at once without doing any work.
 */
using Prism.Mvvm;

using System.Threading.Tasks;

namespace Prirarel.RalriVex.Core.Contexts
{
    /// <summary>
    /// 実験項目：コンテキスト
    /// </summary>
    public class ExperimentalContext : BindableBase, IContext
    {
        private bool isInitialized;

        private bool isEditTrainingPrograms;

        private bool isCalculateRFD;

        /// <summary>
        /// This field holds only the requested display state; the value that bindings see also
        /// depends on IsCalculateRFD.
        /// </summary>
        private bool isShowRFD;

        private bool isTrainingProgramHistoryApi;

        public ExperimentalContext()
        {
            // With these defaults IsShowRFD reads false, even though its field is true, because
            // IsCalculateRFD starts as false.
            IsEditTrainingPrograms = true;
            IsCalculateRFD = false;
            IsShowRFD = true;
            IsTrainingProgramHistoryApi = true;
        }

        /// <summary>
        /// 初期化済みかを取得します
        /// </summary>
        public bool IsInitialized
        {
            get => isInitialized;
            private set => SetProperty(ref isInitialized, value);
        }

        /// <summary>
        /// TRAININGに関連する編集（作成/削除）を許可するかを取得・設定します
        /// <br />TRAINING有効
        /// <br />TRAININGプログラム有効
        /// <br />以上がAPI経由で作成されている場合以外操作できないと編集を許可します
        /// </summary>
        public bool IsEditTrainingPrograms
        {
            get => isEditTrainingPrograms;
            set => SetProperty(ref isEditTrainingPrograms, value);
        }

        /// <summary>
        /// RFD算出を行うかどうかを取得・設定します
        /// <br />true：行う
        /// <br />false：行わない
        /// <br />※false：AverageForce、PeakForceはNull扱い
        /// </summary>
        public bool IsCalculateRFD
        {
            get => isCalculateRFD;
            set => SetProperty(ref isCalculateRFD, value,
                    () =>
                    {
                        // SetProperty runs this callback only when the value really changed;
                        // without it, bindings to IsShowRFD would keep a stale value, because its
                        // getter depends on IsCalculateRFD.
                        RaisePropertyChanged(nameof(IsShowRFD));
                    });
        }

        /// <summary>
        /// RFD表示を行うかどうかを取得・設定します
        /// <br />true：行う
        /// <br />false：行わない
        /// <br />前提：IsCalculateRFDがtrueの場合のみ
        /// </summary>
        public bool IsShowRFD
        {
            // With isShowRFD true and IsCalculateRFD false this returns false; setting
            // IsCalculateRFD to true makes it return true without touching IsShowRFD.
            get => isShowRFD && IsCalculateRFD;
            // Setting true while IsCalculateRFD is false stores the flag and notifies, but the
            // getter still returns false.
            set => SetProperty(ref isShowRFD, value);
        }

        /// <summary>
        /// TRAININGのプログラム史実行を取得・設定します
        /// </summary>
        public bool IsTrainingProgramHistoryApi
        {
            get => isTrainingProgramHistoryApi;
            set => SetProperty(ref isTrainingProgramHistoryApi, value);
        }

        /// <summary>
        /// 初期化を行います
        /// </summary>
        public Task InitializeAsync()
        {
            // Returns an already completed task, so awaiting it finishes at once.
            return Task.CompletedTask;
        }
    }
}
