using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
  /// <summary>Each test starts from a fresh engine with its own data folder.</summary>
  public abstract class EngineTest : IDisposable {
    protected EngineTest() => EngineHost.Reset();

    public void Dispose() {
      var folder = EngineHost.DataFolder;
      EngineHost.Reset(folder);
      Directory.Delete(folder, true);
    }

    protected static void Frames(int count, float deltaTime = .1f) {
      for (var i = 0; i < count; i++) EngineHost.Step(deltaTime);
    }
  }
}
