using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Prirarel.Cloud.StandIn;
using Prirarel.RalriVex.Core.Contexts;
using Prirarel.RalriVex.Core.Models;
using Prirarel.RalriVex.Core.Modules;
using Prirarel.RalriVex.Core.Services;
using Xunit;

namespace Prirarel.RalriVex.Tests
{
    /// <summary>
    /// What the tests that use the cache (BlobCache.Secure is one for the process) or the cloud stand-in (where the
    /// Local environment looks for it) share: they run one at a time, in the collection "BlobCache".
    /// </summary>
    [CollectionDefinition("BlobCache")]
    public class BlobCacheCollection
    {
    }

    public static class TestHost
    {
        private static int CloudPort;

        /// <summary>The cloud stand-in listens on a free port, where the Local environment looks for it.</summary>
        [ModuleInitializer]
        internal static void PickCloudPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            CloudPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Set at module initialization, before any test runs, since the Local environment
            // reads the port from here.
            System.Environment.SetEnvironmentVariable("RALRIVEX_CLOUD_PORT", CloudPort.ToString());
        }

        /// <summary>The container as a program's modules build it: the core's and the device's (NordBord or GroinBar).</summary>
        public static IContainerExtension Container(IModule deviceModule)
        {
            var container = new UnityContainerExtension();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            new CoreModule().RegisterTypes(container);
            // The device module registers after the core, so its registrations for the same type
            // replace the core's in Unity.
            deviceModule.RegisterTypes(container);
            return container;
        }

        public static async Task<WebApplication> StartCloudAsync()
        {
            var cloud = CloudStandIn.Create(CloudPort, Path.Combine(AppContext.BaseDirectory, "seed.json"));
            await cloud.StartAsync();
            return cloud;
        }

        /// <summary>The coach signs in as the program does on start: with the refresh token kept from the last run.</summary>
        public static async Task SignInAsync(IContainerProvider container)
        {
            var storage = container.Resolve<IStorageService>();
            storage.SetSettings("ActiveConfiguration", Core.Models.Environment.Local);
            storage.InsertSecure(new AuthenticationToken { RefreshToken = (string)(await SignInAtCloudAsync())["refresh_token"] });

            Assert.True(await container.Resolve<IAuthenticationService>().LoginAsync());
            await container.Resolve<AthleteContext>().InitializeAsync();
            Assert.True(container.Resolve<AthleteContext>().SelectedTeamRegion.IsValid);
        }

        /// <summary>The browser step of a sign-in at the stand-in: its tokens.</summary>
        public static async Task<JObject> SignInAtCloudAsync()
        {
            // Redirects are not followed, so the code can be read from the authorize response's
            // Location header.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var authority = Core.Models.Environment.LocalAuthorityUri;
            const string redirectUri = "http://localhost/callback";
            var authorize = await http.GetAsync($"{authority}/authorize?response_type=code&client_id=ralrivex-local&redirect_uri={redirectUri}&login_hint=coach@example.com");
            // The code is exchanged with the same redirect_uri and client_id as the authorize
            // request, as OAuth requires.
            var token = await http.PostAsync($"{authority}/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = HttpUtility.ParseQueryString(authorize.Headers.Location.Query)["code"],
                ["redirect_uri"] = redirectUri,
                ["client_id"] = "ralrivex-local"
            }));
            return JObject.Parse(await token.Content.ReadAsStringAsync());
        }

        /// <summary>The names of the classes of an assembly's Views namespaces (read from its metadata: views are WPF types).</summary>
        public static IEnumerable<string> ViewNames(Assembly assembly)
        {
            // Read from the file's metadata, so the WPF view types are never loaded.
            using var reader = new PEReader(File.OpenRead(assembly.Location));
            var metadata = reader.GetMetadataReader();
            // ToList runs the query now, because the reader is disposed when the method returns.
            return metadata.TypeDefinitions.Select(metadata.GetTypeDefinition)
                .Where(t => metadata.GetString(t.Namespace).EndsWith(".Views"))
                .Select(t => metadata.GetString(t.Name))
                .ToList();
        }

        public static async Task Until(Func<bool> condition)
        {
            // Checks every 50 ms for up to 600 tries, about 30 s. The condition must have no side
            // effects, as it runs once more in the assertion, which fails the test if it is still
            // false.
            for (var i = 0; i < 600 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            Assert.True(condition());
        }
    }
}
