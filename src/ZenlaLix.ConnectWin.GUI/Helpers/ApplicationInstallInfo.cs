/*
 * Works out the version the application reports, trying three sources in order: a configured
 * standalone version, the ClickOnce deployment version, then the executing assembly's version.
 * IsClickOnceDeployed decides which sources apply, and CurrentDisplayVersion formats whatever
 * CurrentVersion returns.
 */
using System;
using System.Configuration;
using System.Deployment.Application;
using System.Reflection;

namespace ZenlaLix.ConnectWin.GUI.Helpers
{
    /// <summary>
    /// Resolves version and packaging information from the active running context.
    /// ClickOnce still reports the deployed version directly, while standalone
    /// builds can inject a version at compile/package time without changing the UI.
    /// </summary>
    internal static class ApplicationInstallInfo
    {
        public static bool IsClickOnceDeployed
        {
            get
            {
                try
                {
                    return ApplicationDeployment.IsNetworkDeployed;
                }
                catch
                {
                    // If querying the deployment throws, the process counts as ClickOnce-activated
                    // when activation arguments are present.
                    return AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null;
                }
            }
        }

        public static Version CurrentVersion
        {
            get
            {
                Version configuredVersion;
                // The StandaloneInstalledVersion setting is read only outside ClickOnce; a
                // missing, blank or unparsable value falls through to the later sources.
                if (!IsClickOnceDeployed && TryParseVersion(
                    ConfigurationManager.AppSettings["StandaloneInstalledVersion"],
                    out configuredVersion))
                {
                    return configuredVersion;
                }

                if (IsClickOnceDeployed)
                {
                    try
                    {
                        // A failure here is swallowed, so the assembly version below is used
                        // instead.
                        return ApplicationDeployment.CurrentDeployment.CurrentVersion;
                    }
                    catch
                    {
                    }
                }

                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public static string CurrentDisplayVersion
        {
            get
            {
                return CurrentVersion.ToString();
            }
        }

        private static bool TryParseVersion(string value, out Version version)
        {
            version = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                // Whitespace is trimmed first, so " 1.2.3 " parses as 1.2.3; text the Version
                // constructor rejects, such as "1" with one component, throws and is caught below.
                version = new Version(value.Trim());
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
