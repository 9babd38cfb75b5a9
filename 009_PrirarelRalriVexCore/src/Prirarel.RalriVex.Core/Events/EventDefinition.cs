using Prism.Events;
using Prirarel.RalriVex.Core.Models;

namespace Prirarel.RalriVex.Core.Events
{
    /// <summary>
    /// ログアウトを通知するイベント
    /// </summary>
    public class LogoutEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Baselineに関わるイベント
    /// </summary>
    public class BaselineEvent : PubSubEvent<BaselineEventArgs>
    {
    }

    /// <summary>
    /// 画面更新を通知するイベント
    /// </summary>
    public class RefreshEvent : PubSubEvent
    {
    }

    /// <summary>
    /// テストボタンの実行可否を変更するイベント
    /// </summary>
    public class TestButtonsCanExecuteChangedEvent : PubSubEvent
    {
    }
    /// <summary>
    /// テストの種別が選択されたときに通知するイベント
    /// </summary>
    public class TestTypeSelectedEvent : PubSubEvent<string>
    {
    }

    /// <summary>
    /// トレーニングプログラムがアップロードされたことを通知するイベント
    /// </summary>
    public class TrainingProgramUploadedEvent : PubSubEvent<TrainingProgram>
    {
    }

    /// <summary>
    /// 認証エラーが発生したことを通知するイベント
    /// </summary>
    public class UnauthorizedEvent : PubSubEvent
    {
    }
}
