/*
 * Drives whole viewer scenes through ViewerScene and checks the models, UI state and console lines
 * drawn by OnGUI. Each test builds a fresh scene over a zip that Archive writes to a temp folder
 * under the 13-digit code's name, handing the folder's file link to the scene and, in some tests,
 * a launch link carrying the code. Parallel runs are disabled because the scene, the coroutines,
 * GUI.buttons and Application.quitting are static state that every test shares.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ViewerTests
{
    /// <summary>
    /// This is thirteen digits long; the refusal tests try a twelve-digit code and an unknown
    /// thirteen-digit one.
    /// </summary>
    const string c_code = "1234567890123";
    const string c_link = "viewer://open?code=" + c_code;
    /// <summary>
    /// One triangle in object "Front" using material "Red". The group named after the file gets no
    /// faces and yields no object. The mtllib line names m.mtl, which some archives leave out.
    /// </summary>
    const string c_obj = "mtllib m.mtl\nv 0 0 0\nv 1 0 0\nv 0 1 0\no Front\nusemtl Red\nf 1 2 3\n";
    static readonly string s_folder = Path.Combine(Path.GetTempPath(), "ViewerTests");

    // Writes <code>.zip from names and texts (a name ending in / is a folder); returns the base link.
    static string Archive(params string[] namesAndTexts)
    {
        Directory.CreateDirectory(s_folder);
        string path = Path.Combine(s_folder, c_code + ".zip");
        // The old zip is deleted first because ZipFile.Open in Create mode throws IOException when
        // the file already exists.
        File.Delete(path);
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        {
            // Arguments come in name/text pairs; an odd count would index past the end.
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                using StreamWriter writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open());
                writer.Write(namesAndTexts[i + 1]);
            }
        }
        return new Uri(s_folder + "/").AbsoluteUri;
    }

    static string[] Models()
    {
        // Each model reads as name, material and colour, such as "Front Red RGBA(1, 0, 0, 1)".
        return UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Select(m => m.gameObject.name + " " + m.material.name + " " + m.material.color).ToArray();
    }

    [Fact]
    public void LaunchLinkLoadsTheModel()
    {
        // "Kd 1 0 0" with no d line gives opaque red, so ObjReader copies the standard material
        // and names it Red.
        Main main = new ViewerScene(Archive("m.obj", c_obj, "m.mtl", "newmtl Red\nKd 1 0 0\n"), c_link).Main;

        Assert.Equal(new[] { "Front Red " + Color.red }, Models());
        Assert.True(main.NavigationUi.activeSelf && !main.LoadingUi.activeSelf && main.PerspectiveCamera.activeSelf);
        Assert.Contains(("Integrity test passed", Color.white), GUI.buttons);
    }

    [Theory]
    [InlineData("code")]
    [InlineData("code 123456789012")]
    public void WrongCodeIsRefused(string line)
    {
        ViewerScene scene = new ViewerScene(Archive("m.obj", c_obj), null);
        // The count is taken before the refusal; the test expects no new console lines after it.
        int lines = GUI.buttons.Count;

        scene.Do(line);

        // The test expects a red "Wrong code" label, an emptied input and the code UI still shown.
        Assert.Equal(("Wrong code", Color.red, string.Empty, true), (scene.Main.CodeLabel.text, scene.Main.CodeLabel.color, scene.Main.CodeInput.value, scene.Main.CodeUi.activeSelf));
        Assert.Equal(lines, GUI.buttons.Count);
    }

    [Fact]
    public void UnknownCodeIsRefusedThenARightCodeLoads()
    {
        ViewerScene scene = new ViewerScene(Archive("m.obj", c_obj), null);

        // Only c_code's zip exists in the folder, so this code names no archive there.
        scene.Do("code 9999999999999");
        Assert.True(scene.Main.CodeLabel.text == "Wrong code" && scene.Main.CodeUi.activeSelf && !scene.Main.LoadingUi.activeSelf);

        scene.Do("code " + c_code);
        Assert.Single(Models());
    }

    [Fact]
    public void ModelInAFolderWithoutMtlLoadsWithTheStandardMaterial()
    {
        // The obj sits in a folder with no m.mtl beside it, so ObjReader falls back to a copy
        // named "Standard" in white.
        new ViewerScene(Archive("model/", string.Empty, "model/cube.obj", c_obj), c_link);

        Assert.Equal(new[] { "Front Standard " + Color.white }, Models());
        Assert.Contains(("No mtl", Color.yellow), GUI.buttons);
    }

    [Fact]
    public void UnzipStaysInTheWorkingFolderAndReportsFilesThatDiffer()
    {
        string escaped = Path.Combine(Application.persistentDataPath, "escaped");
        // A folder left from an earlier run is removed so the assertion checks this run only; the
        // non-recursive delete assumes it is empty.
        if (Directory.Exists(escaped))
        {
            Directory.Delete(escaped);
        }

        // "../escaped/" points above the working folder. a/notes.txt appears twice, with "1" then
        // "333", while b/notes.txt appears once.
        new ViewerScene(Archive("../escaped/", string.Empty, "a/notes.txt", "1", "b/notes.txt", "22", "a/notes.txt", "333", "m.obj", c_obj), c_link);

        Assert.False(Directory.Exists(escaped));
        Assert.Contains(("Integrity test failed: a/notes.txt", Color.red), GUI.buttons);
        Assert.Single(Models());
    }

    [Fact]
    public void SwitchViewAndResetCamera()
    {
        ViewerScene scene = new ViewerScene(Archive("m.obj", c_obj), c_link);
        GameObject perspective = scene.Main.PerspectiveCamera;
        // These positions are read after the constructor's frames, where SfGameObjectReset
        // recorded them: (0, 2, -10) and (0, 1.6, -5).
        Vector3 perspectivePlace = perspective.transform.position;
        Vector3 touchPlace = scene.TouchCamera.transform.position;

        // This moves the perspective camera, which is the active one before the switch.
        scene.Do("move 1 2 3");
        scene.Do("reset");
        Assert.Equal(perspectivePlace, perspective.transform.position);

        scene.Do("switch");
        // After "switch" the test expects the touch controller shown and the perspective camera
        // and tutorial hidden.
        Assert.True(scene.Main.FirstPersonControllerTouch.activeSelf && !perspective.activeSelf && !scene.Main.TdNavigationTutorial.activeSelf);
        scene.Do("move 1 2 3");
        scene.Do("reset");
        Assert.Equal(touchPlace, scene.TouchCamera.transform.position);
    }

    [Fact]
    public void QuitIsLoggedAndQuitsTheApplication()
    {
        // An empty zip and no launch link suit the tests that need no model.
        ViewerScene scene = new ViewerScene(Archive(), null);
        bool quit = false;
        Application.quitting += () => quit = true;

        scene.Do("quit");

        Assert.True(quit);
        // Last() is the final line drawn by the last frame's OnGUI.
        Assert.Equal(("Quit", Color.white), GUI.buttons.Last());
    }

    [Fact]
    public void AccessTokenMessageIsLogged()
    {
        ViewerScene scene = new ViewerScene(Archive(), null);

        scene.Do("token secret");

        Assert.Equal(("Received access token", Color.white), GUI.buttons.Last());
    }

    [Fact]
    public void ClaudeIsHiddenAtStartThenShownAndHidden()
    {
        // The third argument false asks for Claude hidden from the start.
        GameObject claude = new ViewerScene(Archive(), null, false).Claude;
        Assert.False(claude.activeSelf);

        // No frame is played between these static calls, so the test expects each to take effect
        // at once.
        SfDebug.ShowClaude();
        Assert.True(claude.activeSelf);

        SfDebug.HideClaude();
        Assert.False(claude.activeSelf);
    }

    [Fact]
    public void EachLogCallIsLoggedAndDrawnInItsColour()
    {
        ViewerScene scene = new ViewerScene(Archive(), null);
        TextWriter standardOutput = Console.Out;
        StringWriter unityLog = new StringWriter();
        // Standard output is redirected so that the stub Debug's lines are captured.
        Console.SetOut(unityLog);

        SfDebug.Log("log");
        SfDebug.LogWarning("warning", scene.Claude);
        SfDebug.LogError("error");
        SfDebug.LogException(new Exception("exception"), scene.Claude);
        // Frames are played so that OnGUI draws the four logged lines into GUI.buttons.
        scene.Play();

        Console.SetOut(standardOutput);
        // The colours by level are white for log, yellow for warning, red for error and magenta
        // for exception.
        Assert.Equal(new[] { ("log", Color.white), ("warning", Color.yellow), ("error", Color.red), ("exception", Color.magenta) }, GUI.buttons.TakeLast(4));
        // A context appends " [Claude]", and an exception prints through Exception.ToString as
        // "System.Exception: exception".
        Assert.Equal("Log: log\nWarning: warning [Claude]\nError: error\nException: System.Exception: exception [Claude]\n", unityLog.ToString());
    }
}
