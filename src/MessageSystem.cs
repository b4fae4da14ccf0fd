/*
 * Shows a rolling log of the newest five colored lines in a child Text component. Other code adds
 * lines through the static AddMessage, which needs Start to have registered an instance first; any
 * later copy destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MessageSystem : MonoBehaviour
{
	private static MessageSystem _instance;
	private Text text;
	private List<string> Messages = new List<string>();
	private void Start()
	{
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
		text = GetComponentInChildren<Text>();
	}
	
	private void addMessage(string message, string color)
	{
		string log = string.Format("<color={0}>{1}</color>\r\n", color, message);
		Messages.Add(log);
		// Trims from the front, so the oldest lines go first: a sixth message drops the first one.
		while (Messages.Count > 5)
		{
			Messages.RemoveAt(0);
		}
		log = string.Empty;
		foreach(string line in Messages)
		{
			log += line;
		}
		text.text = log;
	}
	public static void AddMessage(string message, string color)
	{
		_instance.addMessage(message, color);
	}
}
