using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConsoleTests
{
    [Fact]
    public void EachLogCallIsLoggedAndDrawnInItsColour()
    {
        Engine.NewScene();
        GameObject debug = new GameObject("SfDebug");
        debug.AddComponent<SfDebug>();
        GameObject claude = new GameObject("Claude");
        claude.AddComponent<SfVisibility>();
        claude.transform.SetParent(debug.transform);
        Engine.PlayFrame();
        StringWriter unityLog = new StringWriter();
        Console.SetOut(unityLog);

        SfDebug.Log("log");
        SfDebug.LogWarning("warning", debug);
        SfDebug.LogError("error");
        SfDebug.LogException(new Exception("exception"), debug);
        Engine.PlayFrame();

        Assert.Equal(new[] { ("log", Color.white), ("warning", Color.yellow), ("error", Color.red), ("exception", Color.magenta) }, GUI.buttons.GetRange(GUI.buttons.Count - 4, 4));
        Assert.Contains("Warning: warning [SfDebug", unityLog.ToString());
        Assert.Contains("Exception: System.Exception: exception", unityLog.ToString());
    }
}
