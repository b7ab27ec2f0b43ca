/*
 * Holds one console entry: row text, fuller specifics and LogType, all fixed at construction.
 */
using UnityEngine;

public class SfDebugMessage
{
	string _message;
	/// <summary>
	/// Message plus any context or inner-exception text.
	/// </summary>
	string _specifics;
	LogType _logType;

	public SfDebugMessage (string message, string specifics, LogType logType)
	{
		_message = message;
		_specifics = specifics;
		_logType = logType;
	}

	public string Message
	{
		get
		{
			return _message;
		}
	}

	public string Specifics
	{
		get
		{
			return _specifics;
		}
	}

	public LogType LogType
	{
		get
		{
			return _logType;
		}
	}
}
