/*
 * Reacts when another collider enters this obstacle's trigger, with the effect chosen by type: a
 * solid obstacle ends the round, a bonus feeds the player or gives an egg, and a jumpable one ends
 * the round unless the player is jumping.
 */
using UnityEngine;

public class RunObstacle : MonoBehaviour {

	public enum ObstacleType {
		SOLID,
		JUMPABLE,
		DESTROYABLE,
		BONUS
	}

	public PlayerController player;
	public ObstacleType type;
	public float speed;
	public bool destroyed;
	public float spawnChance = 1f;

	private void Awake() {

	}

	private void Update() {
	}

	private void OnTriggerEnter(Collider other) {
		switch(type) {
			case ObstacleType.SOLID:
				player.Die(PlayerController.DieReason.ENEMY);
				break;
			case ObstacleType.BONUS:
				Debug.Log("Got bonus: " + gameObject.name);
				// The bonus kind comes from the name prefix; either way the pickup is deactivated.
				if(gameObject.name.StartsWith("egg")) {
					player.TakeEgg(gameObject.transform.position);
				}
				else if(gameObject.name.StartsWith("meat")) {
					player.Eat(20f);
					player.GainScore(1000);
				}
				gameObject.SetActive(false);
				break;
			case ObstacleType.JUMPABLE:
				// Jumping over it scores 1000 before bonus; DESTROYABLE has no case here.
				if(!player.IsJumping()) {
					player.Die(PlayerController.DieReason.MINE);

					// explode it
					GameObject e = Instantiate(player.explosion, transform.position, transform.rotation);
					if(!player.persData.sfx) {
						AudioSource exSource = e.GetComponent<AudioSource>();
						if(exSource != null) {
							exSource.volume = 0f;
						}
					}
					destroyed = true;
					Destroy(e, 1f);
				}
				else {
					player.GainScore(1000);
				}
				break;
		}
	}
}
