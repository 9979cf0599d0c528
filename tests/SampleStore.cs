/*
 * Each test gets its own copy of the sample XML files in a new temporary directory, and
 * GDATA_STORE is pointed at that copy, so TestService reads and writes only there. Open copies the
 * store and then initializes a service on it; Reopen initializes another service over whatever
 * copy GDATA_STORE currently names. Test parallelization is turned off because that environment
 * variable is shared by the whole process.
 */
using System;
using System.IO;
using GTester.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GTester.Tests
{
    /// <summary>
    /// A fresh copy of the sample store in stubs/spreadsheets for each test, named by GDATA_STORE.
    /// </summary>
    static class SampleStore
    {
        public const string Teacher = "t1";
        public const string MathTest = "Математика 5 клас";
        public static readonly Guid Maria = new Guid("0b9c3e52-3f0e-4a51-9d0e-5a1f6c2b7d01");
        public static readonly Guid Iryna = new Guid("0b9c3e52-3f0e-4a51-9d0e-5a1f6c2b7d03");

        public static string Copy()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // The loop walks up parent directories from the base directory until
            // stubs/spreadsheets is found. If it is never found, GetDirectoryName ends at null and
            // Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs/spreadsheets")))
                dir = Path.GetDirectoryName(dir);
            string store = Path.Combine(Path.GetTempPath(), "gtester-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(store);
            // Only the *.xml files at the top level of the sample folder are copied.
            foreach (string file in Directory.GetFiles(Path.Combine(dir, "stubs/spreadsheets"), "*.xml"))
                File.Copy(file, Path.Combine(store, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("GDATA_STORE", store);
            return store;
        }

        public static TestService Open()
        {
            Copy();
            TestService service = new TestService();
            Assert.True(service.Initialize());
            return service;
        }

        /// <summary>The same store read again, as another program would.</summary>
        public static TestService Reopen()
        {
            // Reopen does not copy anything, so it must follow Open or Copy in the same test to
            // see that test's store.
            TestService service = new TestService();
            Assert.True(service.Initialize());
            return service;
        }
    }
}
