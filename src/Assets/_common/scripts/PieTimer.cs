/*
 * Draws a countdown as two half-disc sprites. InitPieTimer must run first: it stores the full
 * duration and resets both halves. Each later SetPieTimer call rotates the right half while more
 * than half the time remains, and the left half after that. Update disables the component once the
 * time reaches zero.
 */
using UnityEngine;

public class PieTimer : MonoBehaviour {
	public GameObject LeftHalf;
	public GameObject RightHalf;

	private int m_nTimer;
	private int m_nInitialTimer;
	
	private void Start () {
		this.enabled = false;
	}
	
	private void Update () {
		if(m_nTimer <= 0)
		this.enabled = false;
	}
	
	public void SetPieTimer(int timer) {
		m_nTimer = timer;
		// Uses integer math. With an initial 10 and timer 8 the angle is 180+288=468. At timer 4
		// the right half stays at 180 and the left half turns to 324.
		if(timer > m_nInitialTimer*0.5f)
			RightHalf.transform.rotation = Quaternion.Euler(0, 0, 180+360*(timer)/m_nInitialTimer);
		else {
			RightHalf.transform.rotation = Quaternion.Euler(0, 0, 180);
			RightHalf.GetComponent<SpriteRenderer>().color = ThemeManager.GetInstance().AlternativeColors[0];
			LeftHalf.transform.rotation = Quaternion.Euler(0, 0, 180+360*(timer)/m_nInitialTimer);
        }
	}
	
	public void InitPieTimer(int initialTimer) {
		m_nInitialTimer = initialTimer;
		this.enabled = true;
		LeftHalf.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[1];
		RightHalf.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[1];
		RightHalf.transform.rotation = Quaternion.Euler(0, 0, -180);
		LeftHalf.transform.rotation = Quaternion.Euler(0, 0, 0);
    }
}
