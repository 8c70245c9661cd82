/*
 * Gives each test class its own temporary folder through IXVONO_PERSISTENT_DATA_PATH, setting the
 * variable in the constructor and clearing it and deleting the folder in Dispose. Test
 * parallelization is off for the assembly because the variable is shared by the whole process.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvoNo.Tests
{
    /// <summary>Points Application.persistentDataPath at a fresh folder for each test class.</summary>
    public abstract class TestEnvironment : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "IxvoNo.Tests", Guid.NewGuid().ToString("N"));

        protected TestEnvironment()
        {
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", dataPath);
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("IXVONO_PERSISTENT_DATA_PATH", null);
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
