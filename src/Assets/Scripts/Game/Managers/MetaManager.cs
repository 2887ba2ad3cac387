/*
 * A singleton that survives scene loads, creates manager objects by name and sends messages to
 * managers. CreateManager adds a GameObject named after a type and attaches the first public
 * Component type with that exact name. Broadcast wraps a MessageType in one ManagerMessage and
 * hands that same instance to every active behaviour that implements ISingletonManager.
 */
using System;
using System.Reflection;
using UnityEngine;

public class MetaManager : MonoBehaviour
{
	public enum MessageType
	{
		LoadingComplete
	}

	public class ManagerMessage
	{
		public MessageType MessageType;

		public ManagerMessage(MessageType type)
		{
			this.MessageType = type;
		}
	}

	private static MetaManager instance;

	public static MetaManager GetInstance()
	{
		return MetaManager.instance;
	}

	private void Awake()
	{
		if (MetaManager.instance == null)
		{
			MetaManager.instance = this;
			DontDestroyOnLoad(this);
		}
		else
		{
			DestroyImmediate(this);
		}
	}

	// Makes the kept object of a manager or plug-in, with the component of that class name if there is one
	public void CreateManager(string name)
	{
		// An existing object with this name stops creation, even if it lacks the component.
		if (GameObject.Find(name) != null)
		{
			return;
		}

		GameObject manager = new GameObject(name);
		DontDestroyOnLoad(manager);

		// The first public type whose name matches wins. If none matches, the empty kept object
		// remains.
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			// GetExportedTypes throws on dynamic assemblies, so these are skipped.
			if (assembly.IsDynamic)
			{
				continue;
			}
			foreach (Type type in assembly.GetExportedTypes())
			{
				if (type.Name == name && typeof(Component).IsAssignableFrom(type))
				{
					manager.AddComponent(type);
					return;
				}
			}
		}
	}

	public void Broadcast(MessageType type)
	{
		ManagerMessage message = new ManagerMessage(type);
		// FindObjectsOfType returns active objects only, so inactive managers miss the message.
		foreach (MonoBehaviour behaviour in (MonoBehaviour[])FindObjectsOfType(typeof(MonoBehaviour)))
		{
			ISingletonManager manager = behaviour as ISingletonManager;
			if (manager != null)
			{
				manager.OnReceive(message);
			}
		}
	}
}
