// Test helpers: a fresh engine per test and the engine log captured.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public abstract class EngineTest : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly TextWriter stdout = Console.Out;
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "jalvirel-tests-" + Guid.NewGuid().ToString("N"));

        protected EngineTest()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(DataPath);
            EngineHost.DataPath = DataPath;
            Console.SetOut(log);
        }

        protected string Log => log.ToString();

        public virtual void Dispose()
        {
            Console.SetOut(stdout);
            EngineHost.Reset();
            Directory.Delete(DataPath, true);
            // A fade cut off with the engine leaves its static count behind; a fresh run starts with none.
            foreach (var f in typeof(Jalvirel.JalvirelScreenFadeManager).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        }
    }
}
