/*
 * Collects log messages in a lazily created singleton list and hands each one to the onLog
 * callback when set, or to Unity's console otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyDebug : ScriptableObject {
	public delegate void OnLogDelegate(string message);
	public OnLogDelegate onLog;

	public List<string> messages = new List<string>();

	public MyDebug () {}

	static class Nested {
		static Nested() {}
		internal static readonly MyDebug instance = (MyDebug) ScriptableObject.CreateInstance ("MyDebug");
	}
	
	// Use this for initialization
	void Start () {
	
	}

	public static MyDebug Instance() {
		return Nested.instance;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Every message is kept in messages whether or not a callback is set, and the list is never
	/// trimmed.
	/// </summary>
	public void Log(string message) {
		messages.Add(message);
		if(onLog != null) {
			onLog(message);
		}else {
			Debug.Log(message);
		}
	}

	public List<string> getMessages() {
		return messages;
	}
}
