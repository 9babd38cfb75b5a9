/*
 * Defines the back-end environments the app can target. Each bundles a name, an authority address,
 * a config.json address, a log address, a hub address and a client identifier. The instances are
 * static readonly fields built once by object initializers, and the private setters keep other
 * types from changing them. AllEnvironments builds a new array of them on each read, and
 * DefaultEnvironment returns the production entry. Equality and hashing look only at Name, so two
 * instances with the same name are equal whatever their addresses.
 */
using System;

namespace Prirarel.RalriVex.Core.Models
{
	public class Environment
	{
		/// <summary>
		/// Built anew on each read, so a caller that changes the returned array does not affect
		/// later reads.
		/// </summary>
		public static Environment[] AllEnvironments => new[]
		{
			Auth0Production, Auth0Pd2, Auth0Rc1, Auth0Rc2, Auth0Ci1, Auth0Ci2, LocalStandIn
		};

		public static Environment DefaultEnvironment => Auth0Production;

		public const string Production = "Production";
		public const string Pd2 = "Pd2";
		public const string Rc1 = "Rc1";
		public const string Rc2 = "Rc2";
		public const string Ci1 = "Ci1";
		public const string Ci2 = "Ci2";
		public const string Local = "Local";

		public const string ProductionAuthorityUri = "https://auth.prd.example";

		public const string Pd2AuthorityUri = "https://auth.prd.example";

		public const string Rc1AuthorityUri = "https://auth.stg.example";

		public const string Rc2AuthorityUri = "https://auth.stg.example";

		public const string Ci1AuthorityUri = "https://auth-dev.example";

		public const string Ci2AuthorityUri = "https://auth.dev.example";

		// The Prirarel cloud stand-in on this machine (stubs/Cloud), on port 5080 or the one RALRIVEX_CLOUD_PORT names.
		public static readonly string LocalAuthorityUri = "http://127.0.0.1:" + (System.Environment.GetEnvironmentVariable("RALRIVEX_CLOUD_PORT") ?? "5080");

		public const string ProductionConfigJsonUri = "https://cdn.prd.example/config.json";

		public const string Pd2ConfigJsonUri = "https://cdn.pd2.example/config.json";

		public const string Rc1ConfigJsonUri = "https://cdn.rc1.example/config.json";

		public const string Rc2ConfigJsonUri = "https://cdn.rc2.example/config.json";

		public const string Ci1ConfigJsonUri = "https://cdn.ci1.example/config.json";

		public const string Ci2ConfigJsonUri = "https://cdn.ci2.example/config.json";

		/// <summary>
		/// Has to come after LocalAuthorityUri because static fields initialize in text order;
		/// above it, this would read null and become just "/config.json".
		/// </summary>
		public static readonly string LocalConfigJsonUri = LocalAuthorityUri + "/config.json";

		/// <summary>
		/// The const addresses are fixed at compile time, but LocalStandIn reads the static
		/// readonly local addresses, so these fields must stay below them in the file.
		/// </summary>
		public static readonly Environment
			Auth0Production = new Environment
			{
				Name = Production,
				AuthorityUri = ProductionAuthorityUri,
				ConfigJsonUri = ProductionConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub.example",
                ClientId = "<PRODUCTION_CLIENT_ID>"
			},
			Auth0Pd2 = new Environment
			{
				Name = Pd2,
				AuthorityUri = Pd2AuthorityUri,
				ConfigJsonUri = Pd2ConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub.pd2.example/",
                ClientId = "<PRODUCTION_CLIENT_ID>"
			},
			Auth0Rc1 = new Environment
			{
				Name = Rc1,
				AuthorityUri = Rc1AuthorityUri,
				ConfigJsonUri = Rc1ConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub-rc1.example",
                ClientId = "<STAGING_CLIENT_ID>"
			},
			Auth0Rc2 = new Environment
			{
				Name = Rc2,
				AuthorityUri = Rc2AuthorityUri,
				ConfigJsonUri = Rc2ConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub.rc2.example/",
                ClientId = "<STAGING_CLIENT_ID>"
			},
			Auth0Ci1 = new Environment
			{
				Name = Ci1,
				AuthorityUri = Ci1AuthorityUri,
				ConfigJsonUri = Ci1ConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub-ci1.example",
                ClientId = "<DEVELOPMENT_CLIENT_ID>"
			},
			Auth0Ci2 = new Environment
			{
				Name = Ci2,
				AuthorityUri = Ci2AuthorityUri,
				ConfigJsonUri = Ci2ConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = "https://hub.ci2.example/",
                ClientId = "<DEVELOPMENT_CLIENT_ID>"
			},
			LocalStandIn = new Environment
			{
				Name = Local,
				AuthorityUri = LocalAuthorityUri,
				ConfigJsonUri = LocalConfigJsonUri,
				SeqUri = "https://log.example",
				HubUri = LocalAuthorityUri,
                ClientId = "ralrivex-local"
			};

		public string Name { get; private set; }

		public string AuthorityUri { get; private set; }

		public string ConfigJsonUri { get; private set; }

		public string SeqUri { get; private set; }

		public string HubUri { get; private set; }

		/// <summary>
		/// Internal, unlike the other properties, so code outside this assembly cannot read it.
		/// </summary>
		internal string ClientId { get; private set; }

		public override string ToString() => Name;

		public override bool Equals(object obj)
		{
			// Any Environment named "Rc1" equals the Rc1 instance here, even if its addresses
			// differ.
			return obj is Environment other && other.Name == Name;
		}

		public override int GetHashCode()
		{
			// Uses the same single field as Equals, so equal instances always hash alike.
			return Name.GetHashCode();
		}

		/// <summary>
		/// Leaves every property null; outside this class, ordinary code cannot reach the private
		/// setters to fill them.
		/// </summary>
		public Environment()
		{
		}
	}
}
