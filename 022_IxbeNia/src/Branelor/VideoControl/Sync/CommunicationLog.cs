/*
 * Keeps an observable list of timestamped messages, where each entry prints as its time in angle
 * brackets plus the message, and the whole log prints one entry per line.
 */
using System;
using System.Collections.ObjectModel;

namespace Branelor.VideoControl.Sync
{
public class LogEntry
{
    /// <summary>
    /// Info has the same value as Normal, so the two cannot be told apart.
    /// </summary>
    public enum enType { Normal,Error, Success, Info = Normal }

    public LogEntry(DateTime date, string message)
    {
        Date= date;
        Message = message;
        Type = enType.Normal;
    }

    public LogEntry(DateTime date, string message, enType type)
    {
            Date = date;
            Message = message;
            Type = type;
    }

    public DateTime Date { get; }

    public string Message { get; }

    public enType Type { get; }

    /// <summary>
    /// Only the time of day is shown, formatted by the current culture.
    /// </summary>
    public string DateString => "<" + Date.ToLongTimeString() + ">";
    /// <summary>
    /// Message representation.
    /// </summary>
    public override string ToString()
    {
        string output = DateString + " " + Message;
        return output;
    }

}


public class CommunicationLog : ObservableCollection<LogEntry>
{
    /// <summary>
    /// Log as string.
    /// </summary>
    public override string ToString()
    {
        string output = "";
        foreach (var ent in this)
        {
            // An empty log yields an empty string.
            output += ent + Environment.NewLine;
        }
        return output;
    }
}

}
