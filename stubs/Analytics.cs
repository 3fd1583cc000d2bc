// Stands in for the analytics SDK (Google Analytics): records each screen and event in Events, nothing else.
using System.Collections.Generic;

public static class Analytics
{
	public static List<string> Events = new List<string> ();

	public static void LogScreen (string name)
	{
		Events.Add ("screen " + name);
	}

	public static void LogEvent (string category, string action, string label, long value)
	{
		Events.Add ("event " + category + "/" + action + "/" + label + "/" + value);
	}
}
