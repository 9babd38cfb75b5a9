/*
 * Looks up localized strings from an assembly's generated Properties.Resources class, and checks
 * web addresses. The resource class name is found once per assembly by reflection and cached. A
 * ResourceManager is then created once per class name and cached, so later lookups skip both
 * steps. A lookup falls back to the caller's default text when the id, the resource class or the
 * entry is missing.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Prirarel.RalriVex.Core.Helpers
{
    public static class StringUtils
    {
        #region private members

        private static readonly ConcurrentDictionary<string, ResourceManager> ResourceManagers = new ConcurrentDictionary<string, ResourceManager>();

        /// <summary>
        /// This cache is keyed by assembly simple name and stores only successful scans, so an
        /// assembly without a resource class is scanned again on each call.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> ResourceNamespaces = new ConcurrentDictionary<string, string>();
        #endregion

        #region public static members
        private static Assembly AppResourceAssembly { get; } = Assembly.GetEntryAssembly();
        #endregion

        /// <summary>
        /// Get the Resource class generated for all application level resources
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static string GetResourcesNamespace(Assembly assembly)
        {
            var assemblyName = assembly.GetName().Name;

            if(ResourceNamespaces.TryGetValue(assemblyName, out var resourceNamespace))
            {
                return resourceNamespace;
            }

            // Takes the first type named Resources whose full name contains Properties.Resources,
            // for example MyApp.Properties.Resources; that full name is the base name
            // ResourceManager expects.
            resourceNamespace = assembly.GetTypes()
                .Where(t => t.Name == "Resources" && t.FullName.Contains("Properties.Resources"))
                .Select(t => t.FullName).FirstOrDefault();

            if(string.IsNullOrEmpty(resourceNamespace))
            {
                return null;
            }

            ResourceNamespaces.TryAdd(assemblyName, resourceNamespace);

            return resourceNamespace;
        }

        public static string GetResourceString(string resId, string def, Assembly assembly = null, CultureInfo culture = null)
        {
            if (string.IsNullOrEmpty(resId))
            {
                return def;
            }

            // With no assembly given, resources come from the assembly of the method that called
            // this one.
            var resAssembly = assembly ?? Assembly.GetCallingAssembly();

            var resNamespace = GetResourcesNamespace(resAssembly);

            if(string.IsNullOrEmpty(resNamespace))
            {
                return def;
            }

            if(!ResourceManagers.TryGetValue(resNamespace, out var resourceManager))
            {
                resourceManager = new ResourceManager(resNamespace, resAssembly);
                // If another thread has already added a manager for the same name, TryAdd keeps
                // that one and this lookup uses its own new instance.
                ResourceManagers.TryAdd(resNamespace, resourceManager);
            }

            // Without a culture, ResourceManager uses the current UI culture.
            var resValue = culture != null ? resourceManager.GetString(resId, culture) : resourceManager.GetString(resId);

            if (resValue == null)
            {
                resValue = def;
            }

            return resValue;
        }

        /// <summary>
        /// Gets the application level resource string specific to the current culture.
        /// </summary>
        /// <param name="resId">The res unique identifier.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public static string GetAppResourceString(string resId, string def, CultureInfo culture = null)
        {
            return GetResourceString(resId, def, AppResourceAssembly, culture);
        }

        /// <summary>
        /// Ensure that the given URI is a valid HTTP/HTTPS URI
        /// </summary>
        /// <param name="uri">The URI string to validate</param>
        public static bool IsValidUri(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri) || !Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return false;
            }

            if (!Uri.TryCreate(uri, UriKind.Absolute, out var uriResult))
            {
                return false;
            }

            return uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps;
        }
    }
}
