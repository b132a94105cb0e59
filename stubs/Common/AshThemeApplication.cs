// Stand-in for the maker's Common library: AshThemeApplication, the application base that asks BeforeStartup
// before the program starts and merges the chosen skin's resources.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace Common
{
    public delegate bool BeforeStartupHandler(object sender, StartupEventArgs e);

    public class AshThemeApplication : Application
    {
        public event BeforeStartupHandler BeforeStartup;

        /// <summary>
        /// Merges <paramref name="themeResource"/> of the first skin under <paramref name="themeFolder"/> (both beside
        /// the program) into the application resources; without a skin the default styles stay.
        /// </summary>
        public AshThemeApplication(string themeFolder, string themeResource)
        {
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            LanguagePath = Path.Combine(baseFolder, "languages") + Path.DirectorySeparatorChar;
            try
            {
                string skins = Path.Combine(baseFolder, themeFolder.Replace('\\', Path.DirectorySeparatorChar));
                string theme = Directory.Exists(skins)
                    ? Directory.GetDirectories(skins).Select(d => d + themeResource.Replace('/', Path.DirectorySeparatorChar)).FirstOrDefault(File.Exists)
                    : null;
                if (theme != null)
                {
                    using (FileStream stream = File.OpenRead(theme))
                        Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(stream));
                }
            }
            catch (Exception)
            {
                // A broken skin leaves the default styles.
            }
        }

        /// <summary>
        /// Native folder of the language packs.
        /// </summary>
        public string LanguagePath { get; }

        /// <summary>
        /// Every BeforeStartup handler must agree before the program starts; otherwise the process ends here with
        /// Environment.ExitCode, since derived OnStartup code runs on after this call.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (BeforeStartup != null)
            {
                foreach (BeforeStartupHandler handler in BeforeStartup.GetInvocationList())
                {
                    if (!handler(this, e))
                        Environment.Exit(Environment.ExitCode);
                }
            }
            base.OnStartup(e);
        }
    }
}
