/*
 * Scatters count copies of starLine at random points inside the min/max box, each with a random
 * speed, then moves them every fixed step along their local z and wraps them back.
 */
using System.Collections.Generic;
using UnityEngine;

public class StarController : MonoBehaviour {
	public GameObject starLine;
	public Vector3 minBounds;
	public Vector3 maxBounds;
	public float speedMin;
	public float speedMax;
	public int count;

	private class LineInfo {
		public GameObject line;
		public float speed;
	}
	private List<LineInfo> lines = new List<LineInfo>();

	private void Awake() {
		// spawn some lines
		for(int i = 0; i < count; i++) {
			GameObject line = Instantiate(starLine, new Vector3(minBounds.x + UnityEngine.Random.value * (maxBounds.x - minBounds.x),
			 minBounds.y + UnityEngine.Random.value * (maxBounds.y - minBounds.y),
			 minBounds.z + UnityEngine.Random.value * (maxBounds.z - minBounds.z)), Quaternion.identity);
			// A line landing between x -3 and 3 is shifted by further random offsets until it lies
			// outside that band.
			while(line.transform.position.x > -3f && line.transform.position.x < 3f) {
				line.transform.Translate(minBounds.x + UnityEngine.Random.value * (maxBounds.x - minBounds.x), 0f, 0f);
			}
			LineInfo li = new LineInfo();
			li.line = line;
			li.speed = speedMin + UnityEngine.Random.value * (speedMax - speedMin);
			lines.Add(li);
		}
	}

	private void FixedUpdate() {
		foreach(LineInfo li in lines) {
			li.line.transform.Translate(0f, 0f, li.speed);
			// Below world z -100 a line jumps 200 forward, so the field repeats.
			if(li.line.transform.position.z < -100f) {
				li.line.transform.Translate(0f, 0f, 200f);
			}
		}
	}
}
