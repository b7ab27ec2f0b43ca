/*
 * Mirrors Unity log calls into an in-game console that scrolls. Each static Log, LogError,
 * LogException and LogWarning overload first forwards to Debug. It then calls AddConsoleLine,
 * which appends an SfDebugMessage to a static list and moves the scroll position to the end. OnGUI
 * draws each stored line as a row, colored by its LogType. Awake caches the Claude child, so
 * ShowClaude and HideClaude depend on it having run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SfDebug : MonoBehaviour
{
	/// <summary>
	/// Pixel height of one console row; content height is row count times this, so 50 lines give
	/// 1000 pixels.
	/// </summary>
	const int c_messageHeight = 20;

	public bool IsClaudeVisibleAtSart = true;

	/// <summary>
	/// Static and set in Awake, so the static Show and Hide calls fail until an instance has woken.
	/// </summary>
	static GameObject s_claude = null;

	GUIStyle _log = new GUIStyle();
	GUIStyle _error = new GUIStyle();
	GUIStyle _exception = new GUIStyle();
	GUIStyle _warning = new GUIStyle();

	/// <summary>
	/// Shared by OnGUI, which reads and stores user scrolling, and AddConsoleLine, which moves it
	/// to the end.
	/// </summary>
	static Vector2 s_scrollPosition = Vector2.zero;

	static List<SfDebugMessage> s_consoleLines = new List<SfDebugMessage>();

	void Awake ()
	{
		// Keeps the console and its Claude child alive across scene loads.
		DontDestroyOnLoad(gameObject);

		s_claude = gameObject.transform.FindChild("Claude").gameObject;
	}

	void Start ()
	{
		_log.normal.textColor = Color.white;
		_error.normal.textColor = Color.red;
		_exception.normal.textColor = Color.magenta;
		_warning.normal.textColor = Color.yellow;

		if (IsClaudeVisibleAtSart)
		{
			ShowClaude();
		}
		else
		{
			HideClaude();
		}
	}

	void OnGUI ()
	{
		// Viewport is half the screen wide and two thirds tall; the content rect grows with the
		// line count.
		s_scrollPosition = GUI.BeginScrollView(new Rect(0, 0, Screen.width / 2f, Screen.height * 2f / 3f), s_scrollPosition, new Rect(0, 0, Screen.width / 2f, s_consoleLines.Count * c_messageHeight), true, true);
		
		for (int i = 0, lineCount = s_consoleLines.Count; i < lineCount; i++)
		{
			GUIStyle lineStyle = "button";

			switch (s_consoleLines[i].LogType)
			{
				case LogType.Log:
					lineStyle = _log;
				break;

				case LogType.Error:
					lineStyle = _error;
				break;
				
				case LogType.Exception:
					lineStyle = _exception;
				break;
				
				case LogType.Warning:
					lineStyle = _warning;
				break;
			}

			// Alignment is set every frame on whichever style was chosen.
			lineStyle.alignment = TextAnchor.MiddleLeft;

			// Row i sits at y = i * 20, so the fourth line is drawn at 60.
			if (GUI.Button(new Rect(0, i * c_messageHeight, Screen.width, c_messageHeight), s_consoleLines[i].Message.ToString(), lineStyle))
			{
				Debug.Log("OhYeah");
			}
		}

		GUI.EndScrollView();
	}

	public static void ShowClaude ()
	{
		s_claude.GetComponent<SfVisibility>().Show();
	}

	public static void HideClaude ()
	{
		s_claude.GetComponent<SfVisibility>().Hide();
	}

	public static void Log (object message)
	{
		Debug.Log(message);
		AddConsoleLine(message.ToString(), message.ToString(), LogType.Log);
	}

	public static void Log (object message, UnityEngine.Object context)
	{
		Debug.Log(message, context);
		// Only the message becomes row text; the context text is kept in specifics after a
		// newline.
		AddConsoleLine(message.ToString(), (message.ToString() + "\n" + context.ToString()), LogType.Log);
	}

	public static void LogError (object message)
	{
		Debug.LogError(message);
		AddConsoleLine(message.ToString(), message.ToString(), LogType.Error);
	}

	public static void LogError (object message, UnityEngine.Object context)
	{
		Debug.LogError(message, context);
		AddConsoleLine(message.ToString(), (message.ToString() + "\n" + context.ToString()), LogType.Error);
	}
	
	public static void LogException (Exception exception)
	{
		Debug.LogException(exception);
		// Specifics end with the inner exception's message when there is one, otherwise with an
		// empty trailing line.
		AddConsoleLine(exception.Message, (exception.Message + "\n" + (exception.InnerException != null ? exception.InnerException.Message : string.Empty)), LogType.Exception);
	}

	public static void LogException (Exception exception, UnityEngine.Object context)
	{
		Debug.LogException(exception, context);
		AddConsoleLine(exception.Message, (exception.Message + "\n" + context.ToString() + "\n" + (exception.InnerException != null ? exception.InnerException.Message : string.Empty)), LogType.Exception);
	}

	public static void LogWarning (object message)
	{
		Debug.LogWarning(message);
		AddConsoleLine(message.ToString(), message.ToString(), LogType.Warning);
	}

	public static void LogWarning (object message, UnityEngine.Object context)
	{
		Debug.LogWarning(message, context);
		AddConsoleLine(message.ToString(), (message.ToString() + "\n" + context.ToString()), LogType.Warning);
	}

	static void AddConsoleLine (string message, string specifics, LogType logType)
	{
		s_consoleLines.Add(new SfDebugMessage(message, specifics, logType));
		// Sets y to the full content height so the view jumps to show the newest line.
		s_scrollPosition = new Vector2(0, s_consoleLines.Count * c_messageHeight);
	}
}
