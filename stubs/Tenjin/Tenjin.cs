// Stand-in for the Tenjin SDK (global Tenjin, BaseTenjin): one instance that records and prints opt-ins, connections and events. Not the real SDK.
using System.Collections.Generic;
using UnityEngine;

public static class Tenjin
{
	private static BaseTenjin instance;

	public static BaseTenjin getInstance(string apiKey)
	{
		if (instance == null)
		{
			instance = new BaseTenjin(apiKey);
		}
		return instance;
	}
}

public class BaseTenjin
{
	private readonly string apiKey;

	public BaseTenjin(string apiKey)
	{
		this.apiKey = apiKey;
	}

	public readonly List<string> OptedInParams = new List<string>();
	public int Connections { get; private set; }
	// Every event received, with its value or null.
	public readonly List<(string name, string value)> Events = new List<(string, string)>();

	public void OptInParams(List<string> parameters)
	{
		OptedInParams.AddRange(parameters);
		Debug.Log("[Tenjin] OptInParams " + string.Join(", ", parameters));
	}

	public void Connect()
	{
		Connections++;
		Debug.Log("[Tenjin] Connect " + apiKey);
	}

	public void SendEvent(string eventName)
	{
		SendEvent(eventName, null);
	}

	public void SendEvent(string eventName, string eventValue)
	{
		Events.Add((eventName, eventValue));
		Debug.Log("[Tenjin] SendEvent " + eventName + (eventValue == null ? "" : " " + eventValue));
	}
}
