/*
 * Exercises the storage, permission and NordBord upload services in the container that the
 * NordBord core module builds, with the secure cache in a temporary folder. xUnit makes a new
 * instance for each test, so each test gets its own folder and container. Dispose points the
 * static cache elsewhere before deleting the folder, because background work may still write to
 * it. Tests that need the cloud start it themselves; one stops it and starts it again to exercise
 * the upload queue's retry.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Prism.Events;
using Prism.Ioc;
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
        /// <summary>
        /// A new folder name for each instance keeps one test's file-backed cache from being reused
        /// by the next.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralrivex-tests-" + Guid.NewGuid().ToString("N"));
        private readonly IContainerExtension container;

        public CoreServicesTests()
        {
            // Set before the container is built, so the storage service resolved from it reads and
            // writes this file.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
            this.container = TestHost.Container(new NordBordCoreModule());
        }

        public void Dispose()
        {
            // What still runs in the background writes to a cache of its own from now on.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            // The recursive delete removes the database file with the folder. It must follow the
            // swap above so that no open cache still points into the folder.
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public async Task Stored_settings_and_secure_items_are_read_back_by_a_new_storage_over_the_same_file()
        {
            var storage = this.container.Resolve<IStorageService>();
            // Stored as text but read back as int below, so the retrieval has to convert between
            // them.
            storage.SetSettings(SettingKeys.NordBordFrequency, "100"); // NordBordTestContext writes text, reads int
            storage.SetSettings<double?>("ZoomBoundRate", 0.5);
            storage.InsertSecure(new Team { Id = Guid.NewGuid(), Name = "Harbour" });

            // A second cache over the same file and a second container stand for a restart: what
            // is read back must come from the file, not from the first storage's memory.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(Path.Combine(this.folder, "secret.db"));
            var reopened = TestHost.Container(new NordBordCoreModule()).Resolve<IStorageService>();
            Assert.Equal(100, await reopened.RetrieveSettingAsync<int>(SettingKeys.NordBordFrequency));
            Assert.Equal(0.5, await reopened.RetrieveSettingAsync<double?>("ZoomBoundRate"));
            // An absent key returns the default passed in, here 10.
            Assert.Equal(10, await reopened.RetrieveSettingAsync("PrepTimeInSeconds", 10));
            Assert.Equal("Harbour", (await reopened.RetrieveSecureAsync<Team>()).Name);

            reopened.RemoveSecure<Team>();
            // A removal made through the reopened storage is seen by the first storage as well.
            Assert.Null(await storage.RetrieveSecureAsync<Team>(true));
        }

        [Fact]
        public async Task The_permission_gate_refuses_writes_until_the_team_grants_them()
        {
            var permissions = this.container.Resolve<IPermissionsService>();
            // Before sign-in no team has granted anything, so the gate refuses writes.
            Assert.False(permissions.Permissions.AthleteManagementPermission.HasWritePermission());

            // await using stops the cloud only at the end of the test, after the waits.
            await using var cloud = await TestHost.StartCloudAsync();
            await TestHost.SignInAsync(this.container);
            await TestHost.Until(() => permissions.Permissions.AthleteManagementPermission.HasWritePermission());

            // A team the cloud does not hold: no permissions, no writes.
            var team = this.container.Resolve<AthleteContext>().SelectedTeam;
            this.container.Resolve<IEventAggregator>().GetEvent<Core.Events.TeamSelectedEvent>()
                .Publish((new Team { Id = Guid.NewGuid(), DataRegion = team.DataRegion, DefaultRegion = team.DefaultRegion }, false));
            await TestHost.Until(() => !permissions.Permissions.AthleteManagementPermission.HasWritePermission());
        }

        [Fact]
        public async Task A_queued_test_is_kept_while_the_api_is_unreachable_and_sent_to_the_athletes_history_when_it_is_reachable()
        {
            var cloud = await TestHost.StartCloudAsync();
            await TestHost.SignInAsync(this.container);
            // The cloud stops right after sign-in, so the queued upload below cannot reach it.
            await cloud.DisposeAsync();

            var athleteContext = this.container.Resolve<AthleteContext>();
            var teamRegion = athleteContext.SelectedTeamRegion;
            var athleteId = Guid.NewGuid();
            var testId = Guid.NewGuid();
            var summary = new NordBordAthleteTestSummary { TestId = testId, TestTypeId = Guid.NewGuid(), AthleteId = athleteId, LeftMaxForce = 310, RightMaxForce = 295, TestDateUTC = DateTime.UtcNow };
            var forceTrace = new NordBordAthleteTestForceTrace { TestId = testId, TestTypeId = summary.TestTypeId, AthleteId = athleteId, Forces = new RawForceData[0] };
            var uploader = (NordBordDataUploaderService)this.container.Resolve<IDataUploaderService>();

            Assert.True(await uploader.QueueAsync(forceTrace, summary, false, teamRegion.TeamId, athleteId, testId));
            // The status returns to None while UploadCount stays at 1, which shows the failed
            // upload was kept, not dropped.
            await TestHost.Until(() => uploader.CurrentStatus == UploadStatus.None);
            Assert.Equal(1, uploader.UploadCount);

            await using var restarted = await TestHost.StartCloudAsync();
            // The token from the first sign-in was signed with the stopped cloud's key. A new
            // token is fetched from the restarted cloud and stored with an expiry an hour ahead.
            var token = await TestHost.SignInAtCloudAsync(); // the restarted cloud signs with a new key
            this.container.Resolve<IStorageService>().InsertSecure(new AuthenticationToken
            {
                AccessToken = (string)token["access_token"], AccessTokenExpiration = DateTime.UtcNow.AddHours(1), AuthenticationTime = DateTime.UtcNow
            });
            // Makes the uploader try the queued item again, this time with the new token.
            uploader.RestartUploads();

            await TestHost.Until(() => uploader.UploadCount == 0);
            // The athlete's history, as the NordBord test context reads it, holds the test.
            var history = await this.container.Resolve<INordBordApiService>().GetTestHistoryAsync(teamRegion, athleteId, summary.TestTypeId, CancellationToken.None);
            Assert.Equal(310, Assert.Single(history).LeftMaxForce);
        }
    }
}
