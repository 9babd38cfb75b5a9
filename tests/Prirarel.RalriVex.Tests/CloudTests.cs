using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Microsoft.AspNetCore.Builder;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Events;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Models.Enums;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Prirarel.RalriVex.Core.ViewModels;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>Sign-in, teams, athletes and uploads through the core's services as the modules register them, against the cloud stand-in.</summary>
    [Collection("BlobCache")]
    public class CloudTests : IAsyncLifetime
    {
        private static readonly Guid HarbourCityFc = Guid.Parse("bbda79db-10d6-4a4d-8e54-abfd3e72657c");
        /// <summary>
        /// Started per test in InitializeAsync and disposed in DisposeAsync, so every test signs in
        /// against a fresh cloud.
        /// </summary>
        private WebApplication cloud;

        public async Task InitializeAsync()
        {
            // Set before anything resolves the storage service: BlobCache.Secure is static, and a
            // test in another class may have left a file-backed cache in it.
            BlobCache.Secure = new SQLiteEncryptedBlobCache(":memory:");
            this.cloud = await TestHost.StartCloudAsync();
        }

        public async Task DisposeAsync() => await this.cloud.DisposeAsync();

        [Fact]
        public async Task The_teams_and_athletes_the_cloud_holds_load_at_sign_in_and_an_added_athlete_is_read_back()
        {
            var container = TestHost.Container(new NordBordCoreModule());
            await TestHost.SignInAsync(container);
            var athleteContext = container.Resolve<AthleteContext>();
            // The names are sorted before comparing, because the order the context fills Teams and
            // Athletes in is not what is tested.
            Assert.Equal(new[] { "Harbour City FC", "Riverside Physio" }, athleteContext.Teams.Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(HarbourCityFc, athleteContext.SelectedTeamId);
            Assert.Equal(new[] { "Kovac", "Okafor", "Reyes" }, athleteContext.Athletes.Select(a => a.FamilyName).OrderBy(n => n));

            container.RegisterSingleton<IRegionManager, RegionManager>();
            var editor = container.Resolve<AthleteEditorControlViewModel>(); // the athlete page's Add, in the left side bar
            // OnNavigatedTo is called by hand with the selected team as a navigation parameter, as
            // navigation would pass it; the editor's new athlete only appears later, hence the
            // wait below.
            editor.OnNavigatedTo(new NavigationContext(container.Resolve<IRegionManager>().Regions["LeftSideBarRegion"].NavigationService, new Uri("AthleteEditorControl", UriKind.Relative),
                new NavigationParameters { { nameof(AthleteContext.SelectedTeamId), athleteContext.SelectedTeamId } }));
            await TestHost.Until(() => editor.Athlete != null);
            var athlete = editor.Athlete;
            (athlete.GivenName, athlete.FamilyName, athlete.BirthDate, athlete.Sex, athlete.Height) = ("Ava", "Lindqvist", new DateTime(2003, 5, 9), Sex.Female, 174m);
            editor.SaveCommand.Execute(null); // the athletes are loaded again from the cloud
            // Two waits: the plain list can show the new id before the detailed list does, and
            // only the detailed list carries the height and sex checked.
            await TestHost.Until(() => athleteContext.Athletes.Any(a => a.Id == athlete.Id));
            await TestHost.Until(() => athleteContext.AthletesDetailed.Any(a => a.Id == athlete.Id && a.Height == 174m && a.Sex == Sex.Female));
        }

        [Fact]
        public async Task A_training_program_queued_for_upload_is_listed_once_the_cloud_is_reachable()
        {
            var container = TestHost.Container(new GroinBarCoreModule());
            await TestHost.SignInAsync(container);
            var teamRegion = container.Resolve<AthleteContext>().SelectedTeamRegion;
            var uploaded = false;
            // Kept in a local and passed to GC.KeepAlive at the end, because Prism's event
            // aggregator holds subscribers weakly by default and an unreferenced lambda could be
            // collected before the event arrives.
            Action<TrainingProgram> onUploaded = p => uploaded = true;
            container.Resolve<IEventAggregator>().GetEvent<TrainingProgramUploadedEvent>().Subscribe(onUploaded);

            var exercise = new ExerciseItem { Joint = Joint.Hip, Movement = Movement.Adduction, Position = ExercisePosition.SupineKnee, Laterality = Laterality.Bilateral, Reps = 6 };
            var program = new TrainingProgram(Guid.NewGuid(), null, "Adductor block", new[] { exercise }, new[] { DateTime.Today }, DateTime.UtcNow);
            // True only means the program was queued; it is not expected to be in the cloud yet.
            Assert.True(await container.Resolve<ITrainingProgramUploaderService>().QueueTrainingProgram(teamRegion.TeamId, program));
            var connectivity = container.Resolve<IConnectivityService>(); // the network goes and comes back
            // Taking the network down and bringing it back is what starts the queued upload; the
            // event subscribed above marks its completion.
            connectivity.IsOnline = false;
            connectivity.IsOnline = true;
            await TestHost.Until(() => uploaded);

            // Assert.Single also shows that the program was stored once, not once for each
            // attempt.
            var listed = Assert.Single(await container.Resolve<IGroinBarService>().DownloadTrainingProgramsAsync(teamRegion));
            Assert.Equal((program.Id, "Adductor block", 6, ExercisePosition.SupineKnee), (listed.Id, listed.Name, listed.Exercises.Single().Reps, listed.Exercises.Single().Position));
            GC.KeepAlive(onUploaded);
        }

        [Fact]
        public async Task A_change_made_without_a_valid_token_publishes_unauthorized_and_is_queued_offline()
        {
            var container = TestHost.Container(new NordBordCoreModule());
            var offlineService = (OfflineService)container.Resolve<IOfflineService>(); // made at start (CoreModule)
            await TestHost.SignInAsync(container);
            var storage = container.Resolve<IStorageService>();
            var token = await storage.RetrieveSecureAsync<AuthenticationToken>();
            // An expiration a minute in the past makes the stored token invalid without signing
            // out. The token is written back so that the services read the expired one.
            token.AccessTokenExpiration = DateTime.UtcNow.AddMinutes(-1);
            storage.InsertSecure(token);
            var unauthorized = 0;
            Action onUnauthorized = () => unauthorized++;
            container.Resolve<IEventAggregator>().GetEvent<UnauthorizedEvent>().Subscribe(onUnauthorized);

            var athlete = NewAthlete();
            // AddAthleteAsync still reports success, because the refused change is kept in the
            // offline service's upload list instead of failing.
            Assert.True(await container.Resolve<AthleteContext>().AddAthleteAsync(athlete));
            Assert.True(unauthorized > 0);
            var queued = Assert.Single(offlineService.UploadList);
            Assert.Equal(HttpMethod.Post, queued.HttpMethod);
            // The queued request keeps its method and a URI ending in the team and athlete ids, so
            // it can be sent again later.
            Assert.EndsWith($"/team/{HarbourCityFc}/athlete/{athlete.Id}", queued.RequestUri);
            GC.KeepAlive(onUnauthorized);
        }

        /// <summary>
        /// A new id on each call, so the athlete added does not clash with the ones the cloud
        /// already holds.
        /// </summary>
        private static AthleteDetail NewAthlete() =>
            new AthleteDetail(Guid.NewGuid(), "Ava", "Lindqvist", new Guid[0], HarbourCityFc, new DateTime(2003, 5, 9), Sex.Female, 174m, 63m, "Wing", Sport.FootballSoccer);
    }
}
