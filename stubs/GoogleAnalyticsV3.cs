// Stand-in for the Google Analytics plugin, which is not to be had here: it logs the screens and
// events that the game gives it.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour {
	public void LogScreen(string title) {
		Debug.Log("Analytics screen: " + title);
	}

	public void LogEvent(string category, string action, string label, long value) {
		Debug.Log("Analytics event: " + category + " " + action);
	}
}
