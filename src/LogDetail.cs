/*
 * Value-type log entry pairing an id, a message kind, text and a timestamp.
 */
using System;
public struct LogDetail
{
	public enum MessType
	{
		Message,
		Warning,
		Error,
		ConsoleMessage,
		FixedMessage,
		None
	}

	public string id;
	public LogDetail.MessType type;
	public string message;
	public DateTime time;
}
