using UnityEngine;

/// <summary>
/// Signs in to the platform's game services and reports scores and achievements.
/// </summary>
public class PlayServicesControl : MonoBehaviour {
	public string leaderboardId;
	public string[] achievementIds;
	public long[] achievementScores;

	public void SignIn() {
		Social.localUser.Authenticate(Reported);
	}

	public void RoundOver(long score) {
		Social.ReportScore(score, leaderboardId, Reported);
	}

	/// <summary>
	/// Reports each achievement whose score has been reached.
	/// </summary>
	public void achiCheck(long score) {
		for(int i = 0; i < achievementIds.Length; i++) {
			if(score >= achievementScores[i]) {
				Social.ReportProgress(achievementIds[i], 100.0, Reported);
			}
		}
	}

	private void Reported(bool success) {
		if(!success) {
			Debug.Log("Game services refused the request");
		}
	}
}
