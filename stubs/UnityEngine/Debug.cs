// Stand-in for Unity's log and immediate-mode GUI: Debug prints to standard output; GUI.Button
// records each line drawn in the frame, with its style's text colour, and is never clicked.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public static class Debug
{
    public static void Log(object message, Object context = null)
    {
        Write(LogType.Log, message, context);
    }

    public static void LogWarning(object message, Object context = null)
    {
        Write(LogType.Warning, message, context);
    }

    public static void LogError(object message, Object context = null)
    {
        Write(LogType.Error, message, context);
    }

    public static void LogException(Exception exception, Object context = null)
    {
        Write(LogType.Exception, exception, context);
    }

    static void Write(LogType logType, object message, Object context)
    {
        Console.WriteLine(logType + ": " + message + (context != null ? " [" + context.name + "]" : string.Empty));
    }
}

public static class GUI
{
    public static readonly List<(string text, Color color)> buttons = new List<(string text, Color color)>();

    public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
    {
        return scrollPosition;
    }

    public static bool Button(Rect position, string text, GUIStyle style)
    {
        buttons.Add((text, style.normal.textColor));
        // This never returns true here; Unity's returns true when the button is clicked.
        return false;
    }

    public static void EndScrollView()
    {
    }
}

public class GUIStyle
{
    public GUIStyleState normal = new GUIStyleState();
    public TextAnchor alignment;

    /// <summary>
    /// Any name gives a blank style here; Unity looks the name up in the current skin.
    /// </summary>
    public static implicit operator GUIStyle(string styleName)
    {
        return new GUIStyle();
    }
}

public class GUIStyleState
{
    public Color textColor;
}
