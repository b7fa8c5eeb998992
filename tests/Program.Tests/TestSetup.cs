// The engine stand-in is one world per process, so the tests run one at a time, each in a fresh
// world with its own data folders.
using System;
using System.IO;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public abstract class EngineTest : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "program-tests", Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            Directory.CreateDirectory(DataFolder);
            Runtime.Reset();
            Runtime.PersistentDataPath = Path.Combine(DataFolder, "persistent");
            Runtime.TemporaryCachePath = Path.Combine(DataFolder, "cache");
        }

        public virtual void Dispose()
        {
            Runtime.Reset();
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }
    }
}
