using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
  /// <summary>Each test starts from a fresh engine with its own data folder.</summary>
  public abstract class EngineTest : IDisposable {
    private readonly List<string> _exceptions = new List<string>();

    /// <summary>Messages log what they throw, as in Unity: a test fails on any.</summary>
    protected EngineTest() {
      EngineHost.Reset();
      Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type) {
      if (type == LogType.Exception) _exceptions.Add(condition);
    }

    public void Dispose() {
      Application.logMessageReceived -= OnLog;
      Assert.Empty(_exceptions);
      var folder = EngineHost.DataFolder;
      EngineHost.Reset(folder);
      Directory.Delete(folder, true);
    }

    protected static void Frames(int count, float deltaTime = .1f) {
      for (var i = 0; i < count; i++) EngineHost.Step(deltaTime);
    }
  }
}
