/*
 * Builds the entries for a licenses view when LoadedCommand runs. Load takes the name and version
 * of each assembly loaded in the current AppDomain and of each one returned by
 * CoreDomain.GetAssemblies, and formats every pair as "Name vVersion License". It merges and sorts
 * those strings, then matches each one by its leading text to a license file path under
 * assets/licenses. Only names that match get a LicenseItemViewModel. The text itself is read
 * later, by each item's own load command.
 */
namespace Prirarel.RalriVex.Core.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Prism.Commands;
    using Prism.Mvvm;
    using Serilog;
    using Prirarel.RalriVex.Core;

    internal class LicensesControlViewModel : BindableBase
    {
        private ObservableCollection<LicenseItemViewModel> licenses;

        /// <summary>
        /// Load only appends to Licenses and never clears it, so each run of LoadedCommand adds the
        /// matched entries again.
        /// </summary>
        public LicensesControlViewModel()
        {
            this.Licenses = new ObservableCollection<LicenseItemViewModel>();
            this.LoadedCommand = new DelegateCommand(this.Load);
        }

        public ObservableCollection<LicenseItemViewModel> Licenses
        {
            get
            {
                return this.licenses;
            }

            set
            {
                this.SetProperty(ref this.licenses, value);
            }
        }

        public ICommand LoadedCommand { get; private set; }

        private void Load()
        {
            // Both Select queries are deferred. They are evaluated only when the foreach below
            // enumerates the union.
            var assemblies = System.AppDomain.CurrentDomain
                .GetAssemblies()
                .Select(a =>
                {
                    var name = a.GetName();
                    return $"{name.Name} v{name.Version} License";
                });

            var libraries = CoreDomain.GetAssemblies()
                .Select(a => $"{a.Name} v{a.Version} License");

            // Union drops repeated strings, so an assembly reported by both sources with the same
            // name and version is listed once; the same name with two versions stays as two
            // entries. OrderBy sorts with the default string comparer, which is culture-sensitive.
            var names = assemblies.Union(libraries).OrderBy(n => n);

            foreach (var name in names)
            {
                string path = null;

                // The first matching prefix wins, so order matters. For example,
                // "Serilog.Exceptions v… License" reaches the Serilog.Exceptions branch first,
                // while any other name starting with "Serilog" gets the Serilog file. Prefixes
                // also catch related assemblies, so "Prism.Wpf …" falls under Prism. StartsWith
                // here is case-sensitive.
                if (name.StartsWith("Akavache"))
                {
                    path = @"assets/licenses/akavache_mit_license.txt";
                }
                else if (name.StartsWith("CommonServiceLocator"))
                {
                    path = @"assets/licenses/commonservicelocator_mspl_license.txt";
                }
                else if (name.StartsWith("ControlzEx"))
                {
                    path = @"assets/licenses/controlzex_mit_license.txt";
                }
                else if (name.StartsWith("CsvHelper"))
                {
                    path = @"assets/licenses/csvhelper_mspl_license.txt";
                }
                else if (name.StartsWith("IdentityModel"))
                {
                    path = @"assets/licenses/identitymodel_apache_license.txt";
                }
                else if (name.StartsWith("LiveCharts"))
                {
                    path = @"assets/licenses/livecharts_mit_license.txt";
                }
                else if (name.StartsWith("MahApps.Metro"))
                {
                    path = @"assets/licenses/mahapps.metro_mit_license.txt";
                }
                else if (name.StartsWith("MaterialDesignColors"))
                {
                    path = @"assets/licenses/materialdesign_mit_license.txt";
                }
                else if (name.StartsWith("MaterialDesignThemes"))
                {
                    // Both MaterialDesign assemblies map to one shared license file.
                    path = @"assets/licenses/materialdesign_mit_license.txt";
                }
                else if (name.StartsWith("Microsoft.Extensions"))
                {
                    path = @"assets/licenses/microsoftextension_apache_license.txt";
                }
                else if (name.StartsWith("Microsoft.IdentityModel"))
                {
                    path = @"assets/licenses/microsoftidentitymodel_mit_license.txt";
                }
                else if (name.StartsWith("Microsoft.NETCore"))
                {
                    path = @"assets/licenses/microsoftdotnet_mit_license.txt";
                }
                else if (name.StartsWith("Microsoft.Win32.Primitives"))
                {
                    path = @"assets/licenses/microsoftwebapi_license.txt";
                }
                else if (name.StartsWith("NETStandard.Library"))
                {
                    // NETStandard.Library shares its license file with Microsoft.NETCore.
                    path = @"assets/licenses/microsoftdotnet_mit_license.txt";
                }
                else if (name.StartsWith("Newtonsoft.Json"))
                {
                    path = @"assets/licenses/newtonsoft.json_mit_license.txt";
                }
                else if (name.StartsWith("Prism"))
                {
                    path = @"assets/licenses/prism_mit_license.txt";
                }
                else if (name.StartsWith("ReactiveProperty"))
                {
                    path = @"assets/licenses/reactive_mit_license.txt";
                }
                else if (name.StartsWith("Serilog.Exceptions"))
                {
                    path = @"assets/licenses/serilogexceptions_mit_license.txt";
                }
                else if (name.StartsWith("Serilog"))
                {
                    path = @"assets/licenses/serilog_apache_license.txt";
                }
                else if (name.StartsWith("Splat"))
                {
                    path = @"assets/licenses/splat_mit_license.txt";
                }
                else if (name.StartsWith("SQLitePCLRaw"))
                {
                    path = @"assets/licenses/sqlitepclraw_mit_license.txt";
                }
                else if (name.StartsWith("StyleCop.Analyzers"))
                {
                    path = @"assets/licenses/stylecop.analyzer_apache_license.txt";
                }
                else if (name.StartsWith("Unity"))
                {
                    path = @"assets/licenses/unity_apache_license.txt";
                }

                // A name that matches no prefix leaves path null and gets no entry in the list.
                if (!string.IsNullOrEmpty(path))
                {
                    // The title keeps the full formatted string, version included. Content stays
                    // null until the item's LoadContentCommand reads the file at LicensePath.
                    this.Licenses.Add(new LicenseItemViewModel { Title = name, LicensePath = path });
                }
            }
        }
    }
}
