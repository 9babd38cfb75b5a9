using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Akavache;
using Akavache.Sqlite3;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Prirarel.Cloud.StandIn;
using Prirarel.RalriVex.Core.Constants;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Extensions;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>
    /// The core's services in the container as the NordBord program's modules build it, the cache in a temporary
    /// folder, the cloud stand-in where the Local environment looks for it.
    /// </summary>
    [Collection("BlobCache")]
    public class CoreServicesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralrivex-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IContainerExtension container;

        public CoreServicesTests()
        {
            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
            this.container = NordBordContainer();
        }

        public void Dispose()
        {
            // What still runs in the background writes to a cache of its own from now on.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public async Task Stored_settings_and_secure_items_are_read_back_by_a_new_storage_over_the_same_file()
        {
            var storage = this.container.Resolve<IStorageService>();
            storage.SetSettings(SettingKeys.NordBordFrequency, "100"); // NordBordTestContext writes text, reads int
            storage.SetSettings<double?>("ZoomBoundRate", 0.5);
            storage.InsertSecure(new Team { Id = Guid.NewGuid(), Name = "Harbour" });

            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
            var reopened = NordBordContainer().Resolve<IStorageService>();
            Assert.Equal(100, await reopened.RetrieveSettingAsync<int>(SettingKeys.NordBordFrequency));
            Assert.Equal(0.5, await reopened.RetrieveSettingAsync<double?>("ZoomBoundRate"));
            Assert.Equal(10, await reopened.RetrieveSettingAsync("PrepTimeInSeconds", 10));
            Assert.Equal("Harbour", (await reopened.RetrieveSecureAsync<Team>()).Name);

            reopened.RemoveSecure<Team>();
            Assert.Null(await storage.RetrieveSecureAsync<Team>(true));
        }

        [Fact]
        public async Task The_permission_gate_refuses_writes_until_the_team_grants_them()
        {
            var permissions = this.container.Resolve<IPermissionsService>();
            Assert.False(permissions.Permissions.AthleteManagementPermission.HasWritePermission());

            await using var cloud = await StartCloudAsync();
            await this.SignInAsync();
            await Until(() => permissions.Permissions.AthleteManagementPermission.HasWritePermission());

            // A team the cloud does not hold: no permissions, no writes.
            var team = this.container.Resolve<AthleteContext>().SelectedTeam;
            this.container.Resolve<IEventAggregator>().GetEvent<Core.Events.TeamSelectedEvent>()
                .Publish((new Team { Id = Guid.NewGuid(), DataRegion = team.DataRegion, DefaultRegion = team.DefaultRegion }, false));
            await Until(() => !permissions.Permissions.AthleteManagementPermission.HasWritePermission());
        }

        [Fact]
        public async Task A_queued_test_is_kept_while_the_api_is_unreachable_and_sent_when_it_is_reachable()
        {
            var cloud = await StartCloudAsync();
            await this.SignInAsync();
            await cloud.DisposeAsync();

            var athleteContext = this.container.Resolve<AthleteContext>();
            var teamRegion = athleteContext.SelectedTeamRegion;
            var athleteId = Guid.NewGuid();
            var testId = Guid.NewGuid();
            var summary = new NordBordAthleteTestSummary { TestId = testId, TestTypeId = Guid.NewGuid(), AthleteId = athleteId, LeftMaxForce = 310, RightMaxForce = 295, TestDateUTC = DateTime.UtcNow };
            var forceTrace = new NordBordAthleteTestForceTrace { TestId = testId, TestTypeId = summary.TestTypeId, AthleteId = athleteId, Forces = new RawForceData[0] };
            var uploader = (NordBordDataUploaderService)this.container.Resolve<IDataUploaderService>();

            Assert.True(await uploader.QueueAsync(forceTrace, summary, false, teamRegion.TeamId, athleteId, testId));
            await Until(() => uploader.CurrentStatus == UploadStatus.None);
            Assert.Equal(1, uploader.UploadCount);

            await using var restarted = await StartCloudAsync();
            var token = await SignInAtCloudAsync(); // the restarted cloud signs with a new key
            this.container.Resolve<IStorageService>().InsertSecure(new AuthenticationToken
            {
                AccessToken = (string)token["access_token"], AccessTokenExpiration = DateTime.UtcNow.AddHours(1), AuthenticationTime = DateTime.UtcNow
            });
            uploader.RestartUploads();

            await Until(() => uploader.UploadCount == 0);
            var sent = await this.container.Resolve<INordBordApiService>().GetTestSummaryAsync(teamRegion, athleteId, testId, CancellationToken.None);
            Assert.Equal(310, sent.LeftMaxForce);
        }

        internal static IContainerExtension NordBordContainer()
        {
            var container = new UnityContainerExtension();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            new CoreModule().RegisterTypes(container);
            new NordBordCoreModule().RegisterTypes(container);
            return container;
        }

        private static async Task<WebApplication> StartCloudAsync()
        {
            var cloud = CloudStandIn.Create(CloudStandIn.DefaultPort, Path.Combine(AppContext.BaseDirectory, "seed.json"));
            await cloud.StartAsync();
            return cloud;
        }

        /// <summary>The coach signs in as the program does on start: with the refresh token kept from the last run.</summary>
        private async Task SignInAsync()
        {
            var storage = this.container.Resolve<IStorageService>();
            storage.SetSettings("ActiveConfiguration", Core.Models.Environment.Local);
            storage.InsertSecure(new AuthenticationToken { RefreshToken = (string)(await SignInAtCloudAsync())["refresh_token"] });

            Assert.True(await this.container.Resolve<IAuthenticationService>().LoginAsync());
            await this.container.Resolve<AthleteContext>().InitializeAsync();
            Assert.True(this.container.Resolve<AthleteContext>().SelectedTeamRegion.IsValid);
        }

        /// <summary>The browser step of a sign-in at the stand-in: its tokens.</summary>
        private static async Task<JObject> SignInAtCloudAsync()
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var authority = Core.Models.Environment.LocalAuthorityUri;
            const string redirectUri = "http://localhost/callback";
            var authorize = await http.GetAsync($"{authority}/authorize?response_type=code&client_id=ralrivex-local&redirect_uri={redirectUri}&login_hint=coach@example.com");
            var token = await http.PostAsync($"{authority}/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = HttpUtility.ParseQueryString(authorize.Headers.Location.Query)["code"],
                ["redirect_uri"] = redirectUri,
                ["client_id"] = "ralrivex-local"
            }));
            return JObject.Parse(await token.Content.ReadAsStringAsync());
        }

        internal static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            Assert.True(condition());
        }
    }
}
