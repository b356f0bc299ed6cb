/*
 * Redirects the program's "Renlaza" connection string to the value of BACKEND_TEST_CONNECTION,
 * clearing the configuration element's read-only flag by reflection before writing it.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace Renlaza.Tests
{
    /// <summary>
    /// Points the program's "Renlaza" connection string at the harness's PostgreSQL (BACKEND_TEST_CONNECTION).
    /// </summary>
    public static class TestDatabase
    {
        private static readonly object Sync = new object();

        public static string ConnectionString => Environment.GetEnvironmentVariable("BACKEND_TEST_CONNECTION")
            ?? throw new InvalidOperationException("BACKEND_TEST_CONNECTION is not set: run the tests with tests/run-tests.sh");

        public static void Configure()
        {
            // The lock makes the check and the write one step, and the early return makes repeated
            // calls from each test constructor cheap.
            lock (Sync)
            {
                if (ConfigurationManager.ConnectionStrings["Renlaza"]?.ConnectionString == ConnectionString)
                {
                    return;
                }

                var settings = ConfigurationManager.ConnectionStrings["Renlaza"];
                // Loaded connection string settings are read-only and setting them throws, so the
                // first non-public bool field whose name contains "readonly" is cleared first.
                var readOnly = typeof(ConfigurationElement).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .First(f => f.FieldType == typeof(bool) && f.Name.IndexOf("readonly", StringComparison.OrdinalIgnoreCase) >= 0);
                readOnly.SetValue(settings, false);
                settings.ConnectionString = ConnectionString;
            }
        }
    }
}
