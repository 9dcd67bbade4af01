/*
 * Shows the round banner and a count text, fades its CanvasGroup in over half a second, holds for
 * three seconds and fades out. It then sets _isDone, which PlayScene polls to leave ROUND.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RoundUI : MonoBehaviour {
	[SerializeField] private Text      _round;
	[SerializeField] private Text      _count;

	public bool _isDone;
	
	public void Initialize(int round)
	{
		_round.font = StringManager.GetFont();
		string round_string = StringManager.GetString("day");
		_round.text = round_string.Replace("[a]", round.ToString());
		
		string count_string = StringManager.GetString("z_count");
		// The count is ((round − 1) × 7)² + round: round 1 gives 1, and round 3 gives 14² + 3 =
		// 199.
		int count = (int)Mathf.Pow((round - 1) * 7, 2) + round;
		_count.font = StringManager.GetFont();
		_count.text = count_string.Replace("[a]", Util.IntToCommaString(count));
		
		_isDone = false;
		
		StartCoroutine(Timer());
	}
	
	private IEnumerator Timer() {
		var group = GetComponent<CanvasGroup>();
		group.alpha = 0.0f;
		
		float t = 0.0f;
		while (true) {
			// The fade runs at double speed, so it takes about 0.5 s. The loop exits with t just
			// above 1, and the fade-out counts down from that value.
			t += Time.deltaTime * 2;
			if (t > 1.0f) {
				break;
			}
			
			group.alpha =  t / 1.0f;
			
			yield return null;
		}
		group.alpha = 1.0f;
		
		yield return new WaitForSeconds(3.0f);
		
		while (true) {
			t -= Time.deltaTime * 2;
			if (t <= 0.0f) {
				break;
			}
			
			group.alpha = t / 1.0f;
			
			yield return null;
		}
		
		_isDone = true;
	}
}
