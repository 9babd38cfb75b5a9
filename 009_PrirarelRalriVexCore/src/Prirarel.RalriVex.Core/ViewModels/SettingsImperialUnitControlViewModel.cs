/*
 * Backs a metric/imperial units setting: UseMetricSystem follows the athlete context's flag, and
 * IsEditPermission follows the user-management write permission. Edits stay local until the update
 * command writes them to the context and asks the team service to store them for the selected team
 * region. When the service returns false, the old value is put back.
 */
using Prirarel.RalriVex.Core;
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Helpers;
using Prirarel.RalriVex.Core.Services;

namespace Prirarel.RalriVex.Core.ViewModels
{
    public class SettingsImperialUnitControlViewModel : BindableBase
    {
        private readonly AthleteContext athleteContext;
        private readonly IPermissionsService permissionsService;
        private readonly ITeamService teamService;

        public SettingsImperialUnitControlViewModel()
        {
            this.UpdateUseMetricSystemCommand = new DelegateCommand(this.UpdateUseMetricSystem);
        }

        public SettingsImperialUnitControlViewModel(AthleteContext athleteContext, IPermissionsService permissionsService, ITeamService teamService)
            : this()
        {
            this.athleteContext = athleteContext;
            this.permissionsService = permissionsService;
            this.teamService = teamService;
            this.UseMetricSystem = this.athleteContext.ObserveProperty(c => c.UseMetricSystem)
                .ToReactiveProperty();
            // Recomputes whenever the permissions service reports that Permissions changed, and is
            // true only when user-management write permission is granted.
            this.IsEditPermission = this.permissionsService.ObserveProperty(p => p.Permissions)
                .Select(r => r.UserManagementPermission.HasWritePermission())
                .ToReadOnlyReactivePropertySlim();
        }

        public ReactiveProperty<bool> UseMetricSystem { get; }

        public ReadOnlyReactivePropertySlim<bool> IsEditPermission { get; private set; }

        public ICommand UpdateUseMetricSystemCommand { get; }

        private async void UpdateUseMetricSystem()
        {
            // The context holds the committed value and UseMetricSystem holds the edited one, so
            // comparing them skips the service call when the user has toggled back to the
            // original.
            var previous = this.athleteContext.UseMetricSystem;
            var current = this.UseMetricSystem.Value;

            // 値に変更がない場合、更新処理を行わずに終了する
            if (current == previous)
            {
                return;
            }

            // The context is updated before the awaited call, so bindings already show the new
            // unit while the request runs.
            this.athleteContext.UseMetricSystem = current;

            var result = await this.teamService.UpdateTeamUseMetricSystem(this.athleteContext.SelectedTeamRegion, current);
            if (!result)
            {
                // 入力エラー等によりユニット情報の変更エンドポイントの呼び出しが失敗した場合はロールバックする
                this.athleteContext.UseMetricSystem = previous;
            }
        }
    }
}
