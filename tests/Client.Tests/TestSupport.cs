namespace TALDANEX.TALDANEXClient.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Web.Configuration;
    using System.Windows.Forms;
    using Xunit;

    /// <summary>
    /// Drives forms on the test's thread, against the web service stand-in that App.config names.
    /// </summary>
    internal static class TestSupport
    {
        private const string UrlKey = "Client_TaldanexWebService_Service";
        private static readonly Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
        internal static readonly string StandInUrl = config.AppSettings.Settings[UrlKey].Value;

        static TestSupport()
        {
            // Under Mono, System.Web.Services hands the settings to System.Web, which reads the
            // entry assembly's config; a test host has none, so the tests' copy of App.config is
            // put back in its place.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object system = configSystem.GetValue(null);
            typeof(WebConfigurationManager).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, config);
            configSystem.SetValue(null, system);
        }

        /// <summary>
        /// The web service's address; a closed port makes it unreachable.
        /// </summary>
        internal static string WebServiceUrl
        {
            set { config.AppSettings.Settings[UrlKey].Value = value; }
        }

        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        internal static T Find<T>(Form form, string name) where T : Control
        {
            Control[] found = form.Controls.Find(name, true);
            return (T)Array.FindLast(found, c => c.Visible);
        }

        /// <summary>
        /// Lets the form handle its messages until the condition holds.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            Pump(15000, condition);
            Assert.True(condition());
        }

        internal static void Pump(int milliseconds, Func<bool> until = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end && (until == null || !until()))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action and closes each modal dialog it opens, as a user would. Returns the
        /// dialogs' types.
        /// </summary>
        internal static List<Type> ClosingDialogs(Action action, Action<Form> seen = null)
        {
            List<Type> dialogs = new List<Type>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.Modal)
                    {
                        dialogs.Add(f.GetType());
                        if (seen != null)
                        {
                            seen(f);
                        }
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return dialogs;
        }
    }
}
