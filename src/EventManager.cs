using System.Collections.Generic;

/// <summary>
/// Named events between panels, e.g. "RefreshInfo" sent by every panel's close and
/// "RefreshLoginStatus" sent by APIRequest.
/// </summary>
public class EventManager : MonoSingleton<EventManager>
{
	public delegate void EventHandler(params object[] args);

	private Dictionary<string, EventHandler> handlers = new Dictionary<string, EventHandler>();

	public void Register(string eventName, EventHandler handler)
	{
		if (handlers.ContainsKey(eventName))
		{
			handlers[eventName] += handler;
		}
		else
		{
			handlers[eventName] = handler;
		}
	}

	public void UnRegister(string eventName, EventHandler handler)
	{
		if (handlers.ContainsKey(eventName))
		{
			handlers[eventName] -= handler;
		}
	}

	public void Send(string eventName, params object[] args)
	{
		EventHandler handler;
		if (handlers.TryGetValue(eventName, out handler) && handler != null)
		{
			handler(args);
		}
	}
}
