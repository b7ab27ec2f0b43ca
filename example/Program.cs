// The start: plays the host's part. It builds the scene that the Unity editor holds, then takes each
// typed line as a tap or a message from the phone, plays frames and prints the screen.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// args[0] becomes Main.ArchiveUrl and is required: with no arguments the indexing throws
// IndexOutOfRangeException. The optional second argument stands as the link the app was launched
// with, and is null when absent.
ViewerScene scene = new ViewerScene(args[0], args.Length > 1 ? args[1] : null);
bool running = true;
// The stub's Application.Quit raises quitting, and this handler clears running. The screen for the
// line that quit is still printed, and the loop stops before reading another line.
Application.quitting += () => running = false;
// The first screen shows the state the constructor's own Play left, before any input.
Console.Write(scene.Screen());
string line;
// The loop also ends at end of input, when ReadLine gives null.
while (running && (line = Console.ReadLine()) != null)
{
    scene.Do(line);
    Console.Write(scene.Screen());
}

/// <summary>
/// The scene of the viewer, as the Unity editor holds it, and what the user and the phone do to it.
/// </summary>
public class ViewerScene
{
    public Main Main;
    public UIToggle SwitchView;
    /// <summary>
    /// The child "Camera" of FirstPersonControllerTouch. ActiveCamera falls back to it whenever
    /// PerspectiveCamera is inactive.
    /// </summary>
    public GameObject TouchCamera;
    /// <summary>
    /// The child of SfDebug that carries SfVisibility, so its active flag is what shows or hides
    /// it.
    /// </summary>
    public GameObject Claude;
    public GameObject AccessManager;

    /// <summary>
    /// Engine.NewScene first empties the static scene and coroutine lists, so each new ViewerScene,
    /// one for every test, starts alone. Play is called only at the end, so every field of Main is
    /// set before the first frame sends Awake and Start. PlayFrame sends every Awake before any
    /// Start, so ObjReader.use is set before Main's Start runs.
    /// </summary>
    public ViewerScene(string archiveUrl, string launchedUrl, bool isClaudeVisibleAtStart = true)
    {
        Engine.NewScene();
        new GameObject("ObjReader").AddComponent<ObjReader>();
        AccessManager = new GameObject("AccessManager");
        AccessManager.AddComponent<AccessManager>();
        GameObject debug = new GameObject("SfDebug");
        debug.AddComponent<SfDebug>().IsClaudeVisibleAtSart = isClaudeVisibleAtStart;
        Claude = Child("Claude", debug);
        Claude.AddComponent<SfVisibility>();

        GameObject main = new GameObject("Main");
        Main = main.AddComponent<Main>();
        Main.ArchiveUrl = archiveUrl;
        Main.CodeUi = Child("CodeUi", main);
        Main.CodeInput = Child("CodeInput", Main.CodeUi).AddComponent<UIInput>();
        Main.CodeLabel = Child("CodeLabel", Main.CodeUi).AddComponent<UILabel>();
        Main.NavigationUi = Child("NavigationUi", main);
        SwitchView = Child("SwitchView", Main.NavigationUi).AddComponent<UIToggle>();
        // The toggle holds the negation of IsStartingWithPerspectiveView, so it reads false for a
        // perspective start. Each "switch" line flips it.
        SwitchView.value = !Main.IsStartingWithPerspectiveView;
        Main.TdNavigationTutorial = Child("TdNavigationTutorial", Main.NavigationUi);
        Main.LoadingUi = Child("LoadingUi", main);
        Main.LoadingProgressBar = Child("LoadingProgressBar", Main.LoadingUi).AddComponent<UISlider>();
        Main.LoadingProgressBarForeground = Child("Foreground", Main.LoadingProgressBar.gameObject).AddComponent<UISprite>();
        Main.LoadingStepLabel = Child("LoadingStepLabel", Main.LoadingUi).AddComponent<UILabel>();
        Main.PerspectiveCamera = Child("PerspectiveCamera", main);
        // This is set before Play because SfGameObjectReset records the position in its Awake,
        // which the first frame sends. "reset" lines later bring the camera back here.
        Main.PerspectiveCamera.transform.position = new Vector3(0, 2, -10);
        Main.PerspectiveCamera.AddComponent<SfGameObjectReset>();
        Main.FirstPersonController = Child("FirstPersonController", main);
        Main.FirstPersonController.SetActive(false);
        Main.FirstPersonControllerTouch = Child("FirstPersonControllerTouch", main);
        TouchCamera = Child("Camera", Main.FirstPersonControllerTouch);
        // As with the perspective camera, this is set before the first frame so that
        // SfGameObjectReset records (0, 1.6, -5).
        TouchCamera.transform.position = new Vector3(0, 1.6f, -5);
        TouchCamera.AddComponent<SfGameObjectReset>();
        Main.StandardMaterial = new Material("Standard");
        Main.TransparentMaterial = new Material("Transparent");

        // This is set before Play so the link is in place when the first frame runs Main's Awake
        // and Start.
        CustomUrlSchemeAndroid.LaunchedUrl = launchedUrl;
        Play();
    }

    /// <summary>
    /// Parenting is by transform only. A child's activeInHierarchy then follows its parent, so
    /// hiding CodeUi also hides CodeInput and CodeLabel from FindObjectsOfType.
    /// </summary>
    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // Plays frames until no coroutine runs, at least one; at most 1000, for a spinner left turning.
    public void Play()
    {
        // PlayFrame is called before the count is tested, so one frame always plays even when no
        // coroutine runs.
        for (int frame = 0; Engine.PlayFrame() && frame < 1000; frame++)
        {
        }
    }

    // Takes one typed line (code, switch, move, reset, token, quit), then plays frames.
    public void Do(string line)
    {
        // The line is split at the first space only, so "move 1 2 3" gives "move" and "1 2 3". An
        // empty or unknown first word matches no case and only plays frames.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "code":
                // A bare "code" sets an empty value.
                Main.CodeInput.value = rest;
                Main.OnCodeValidationClick();
                break;
            case "switch":
                SwitchView.value = !SwitchView.value;
                // The stub toggle is a plain field, so the handler's UIToggle.current is set by
                // hand after the flip, as NGUI sets it when a toggle changes.
                UIToggle.current = SwitchView;
                Main.OnSwitchViewValueChange();
                break;
            case "move":
                // Three numbers separated by single spaces are needed, parsed in the invariant
                // culture so "1.5" works on any locale. Fewer than three throw
                // IndexOutOfRangeException, and a bad number throws FormatException; nothing here
                // catches either.
                float[] place = rest.Split(' ').Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                ActiveCamera().transform.position = new Vector3(place[0], place[1], place[2]);
                break;
            case "reset":
                Main.OnResetCameraClick();
                break;
            case "token":
                // The stub's SendMessage calls OnAccessToken, with rest as its argument, on each
                // MonoBehaviour of that object that has the method.
                AccessManager.SendMessage("OnAccessToken", rest);
                break;
            case "quit":
                Main.OnQuitClick();
                break;
        }
        // Frames are played after every line, even an unknown one, so coroutines started by the
        // handlers advance and OnGUI redraws GUI.buttons.
        Play();
    }

    public GameObject ActiveCamera()
    {
        // This gives TouchCamera whenever PerspectiveCamera is inactive, even if
        // FirstPersonControllerTouch is inactive too.
        return Main.PerspectiveCamera.activeSelf ? Main.PerspectiveCamera : TouchCamera;
    }

    public string Screen()
    {
        StringBuilder screen = new StringBuilder("----\nUI:");
        // Each active UI root is listed; the line reads "UI:" alone when none is active.
        screen.Append(Main.CodeUi.activeSelf ? " code" : string.Empty).Append(Main.LoadingUi.activeSelf ? " loading" : string.Empty).AppendLine(Main.NavigationUi.activeSelf ? " navigation" : string.Empty);
        screen.AppendLine("Code label: " + Main.CodeLabel.text + " " + Main.CodeLabel.color);
        screen.AppendLine("View: " + (Main.PerspectiveCamera.activeSelf ? "perspective, with tutorial" : Main.FirstPersonControllerTouch.activeSelf ? "first person" : "none") + ", camera at " + ActiveCamera().transform.position);
        // Only objects active in the hierarchy are listed. Triangles count indices over three: a
        // quad fanned into 6 indices shows 2 triangles.
        foreach (MeshFilter model in UnityEngine.Object.FindObjectsOfType<MeshFilter>())
        {
            // This assumes each MeshFilter object also has a MeshRenderer, as the objects
            // ObjReader builds do.
            Material material = model.gameObject.GetComponent<MeshRenderer>().material;
            screen.AppendLine("Object " + model.gameObject.name + ": " + model.mesh.vertices.Length + " vertices, " + model.mesh.triangles.Length / 3 + " triangles, material " + material.name + " " + material.color);
        }
        // GUI.buttons holds the lines drawn by the OnGUI calls of the last frame played.
        foreach ((string text, Color color) in GUI.buttons)
        {
            screen.AppendLine("Console: " + text + " " + color);
        }
        return screen.ToString();
    }
}
