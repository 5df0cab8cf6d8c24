using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game canvas: death reason, egg counter, hunger icon pulse and the stage effect.
/// </summary>
public class UIController : MonoBehaviour {
	public PlayerController player;
	public Canvas inGameCanvas;
	public Text deathReasonText;
	public Text eggCountText;
	public Animator hungerIcon;
	public Animator stageEffect;
	// One message for each PlayerController.DieReason, in its order: HUNGER, ENEMY, MINE.
	public string[] deathReasons = { "You starved", "You ran into an obstacle", "You stepped on a mine" };

	private void Start() {
		UpdateEggCount();
	}

	public void SetDeathReasonText(PlayerController.DieReason reason) {
		deathReasonText.text = deathReasons[(int)reason];
	}

	public void NextStageEffect() {
		stageEffect.SetTrigger("show");
	}

	public void PulseHungerIcon() {
		hungerIcon.SetTrigger("pulse");
	}

	public void UpdateEggCount() {
		eggCountText.text = player.persData.eggs.ToString();
	}
}
