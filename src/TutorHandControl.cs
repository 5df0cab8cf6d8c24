/*
 * Shows the ready text and moves the player's tutorial one step on.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorHandControl : MonoBehaviour {
	public Text readyText;
	public PlayerController player;
	public void LastStep() {
		readyText.gameObject.SetActive(true);
		player.NextTutorStep();
	}
}
