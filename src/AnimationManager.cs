/*
 * Runs every tween from one kept instance. Each StartAnimation overload creates an AnimationData
 * through Add, records start values and deltas, and returns it to the caller. Update advances each
 * entry's Timer by one, eases the fraction Timer / Duration, and writes the result either to the
 * object's transform or, for fades and rectangles, to the Opacity and Rectangle fields the caller
 * reads back. An entry that reaches its duration is removed before its callback runs;
 * StopAnimation removes one early without a callback.
 */
using UnityEngine;
using System.Collections.Generic;

// Tweens advanced once a frame; durations are in frames. The data is read again each frame,
// so a caller may restart a running animation by changing its fields (BaseCarousel.MoveAll).
public class AnimationManager : MonoBehaviour {

	public enum AnimationType {
		Linear,
		EaseI,
		EaseO,
		EaseIO
	}

	public class AnimationData {
		public GameObject AnimObject;
		public AnimationType AnimType;
		public Util.GenericCallback Callback;
		public Vector3 InitialPosition, DeltaPosition;
		public Vector3 InitialScale, DeltaScale;
		public Vector3 InitialRotation, DeltaRotation;
		public float InitialOpacity, DeltaOpacity;
		public float Duration;
		public float Timer;
		public float Opacity;
		public Rect Rectangle;
		public bool Stopped;

		/// <summary>
		/// Select which outputs Update writes; each is set by the StartAnimation overload that made
		/// the entry.
		/// </summary>
		internal bool m_bMove, m_bTransform, m_bFade, m_bRectangle;
	}

	/// <summary>
	/// Null until the first AnimationManager wakes.
	/// </summary>
	static AnimationManager instance = null;

	private List<AnimationData> m_arrAnimations = new List<AnimationData>();

	public static AnimationManager GetInstance() {
		return instance;
	}

	/// <summary>
	/// The first instance survives level loads; any later one destroys only its own component, not
	/// its object.
	/// </summary>
	public void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(this);
		} else {
			DestroyImmediate(this);
		}
	}

	// Moves the object to the position
	public AnimationData StartAnimation(GameObject obj, Vector3 targetPosition, float duration) {
		AnimationData data = Add(obj, AnimationType.EaseIO, duration, null);
		data.m_bMove = true;
		data.InitialPosition = obj.transform.position;
		data.DeltaPosition = targetPosition - data.InitialPosition;
		return data;
	}

	// Tweens an opacity that the caller applies itself, from Opacity
	public AnimationData StartAnimation(GameObject obj, float fromAlpha, float toAlpha, float duration) {
		// A fade needs a live object too: Update stops any non-rectangle entry once its AnimObject
		// is null, and calls no callback.
		AnimationData data = Add(obj, AnimationType.Linear, duration, null);
		data.m_bFade = true;
		data.Opacity = data.InitialOpacity = fromAlpha;
		data.DeltaOpacity = toAlpha - fromAlpha;
		return data;
	}

	// Moves, scales and turns the object
	public AnimationData StartAnimation(GameObject obj, Vector3 targetPosition, Vector3 targetScale, Quaternion targetRotation, int duration, AnimationType type, Util.GenericCallback callback) {
		AnimationData data = Add(obj, type, duration, callback);
		data.m_bTransform = true;
		data.InitialPosition = obj.transform.position;
		data.DeltaPosition = targetPosition - data.InitialPosition;
		data.InitialScale = obj.transform.localScale;
		data.DeltaScale = targetScale - data.InitialScale;
		data.InitialRotation = obj.transform.rotation.eulerAngles;
		data.DeltaRotation = (targetRotation.eulerAngles - data.InitialRotation).NormalizeRotation();
		return data;
	}

	// Moves a GUI rectangle to the x and y of the target; the caller reads Rectangle
	public AnimationData StartAnimation(Rect rect, Vector3 targetXY, int duration) {
		AnimationData data = Add(null, AnimationType.EaseIO, duration, null);
		data.m_bRectangle = true;
		data.Rectangle = rect;
		data.InitialPosition = new Vector3(rect.x, rect.y, 0);
		data.DeltaPosition = new Vector3(targetXY.x - rect.x, targetXY.y - rect.y, 0);
		return data;
	}

	/// <summary>
	/// Setting Stopped also covers the copy Update is walking, so an entry stopped by a callback
	/// during the same pass is skipped.
	/// </summary>
	public void StopAnimation(AnimationData data) {
		data.Stopped = true;
		m_arrAnimations.Remove(data);
	}

	private AnimationData Add(GameObject obj, AnimationType type, float duration, Util.GenericCallback callback) {
		AnimationData data = new AnimationData();
		data.AnimObject = obj;
		data.AnimType = type;
		data.Duration = duration;
		data.Callback = callback;
		m_arrAnimations.Add(data);
		return data;
	}

	public void Update() {
		// Walks a copy so that removals, and new animations started by callbacks, don't disturb
		// the loop; new ones first advance on the next frame.
		foreach (AnimationData data in m_arrAnimations.ToArray()) {
			if (data.Stopped) {
				continue;
			}
			if (!data.m_bRectangle && data.AnimObject == null) {
				StopAnimation(data);
				continue;
			}

			// Timer rises before easing, so the first frame already moves. With Duration 10 the
			// fractions run from 0.1 to 1.0 and the entry ends on the tenth Update. A Duration of
			// 0 or less jumps straight to the end on the first Update.
			data.Timer++;
			float f = Ease(data.AnimType, data.Duration > 0 ? Mathf.Clamp01(data.Timer / data.Duration) : 1f);

			if (data.m_bMove || data.m_bTransform) {
				data.AnimObject.transform.position = data.InitialPosition + data.DeltaPosition * f;
			}
			if (data.m_bTransform) {
				data.AnimObject.transform.localScale = data.InitialScale + data.DeltaScale * f;
				data.AnimObject.transform.rotation = Quaternion.Euler(data.InitialRotation + data.DeltaRotation * f);
			}
			if (data.m_bFade) {
				data.Opacity = data.InitialOpacity + data.DeltaOpacity * f;
			}
			if (data.m_bRectangle) {
				data.Rectangle = new Rect(data.InitialPosition.x + data.DeltaPosition.x * f, data.InitialPosition.y + data.DeltaPosition.y * f, data.Rectangle.width, data.Rectangle.height);
			}

			if (data.Timer >= data.Duration) {
				StopAnimation(data);
				// The callback runs after removal, so it may start a new animation on the same
				// object.
				if (data.Callback != null) {
					data.Callback();
				}
			}
		}
	}

	private static float Ease(AnimationType type, float t) {
		switch (type) {
		case AnimationType.EaseI:
			return t * t;
		case AnimationType.EaseO:
			// EaseO decelerates: t = 0.5 gives 0.75, where EaseI gives 0.25.
			return t * (2f - t);
		case AnimationType.EaseIO:
			return Util.EaseInOut(t, 0f, 1f, 1f);
		default:
			return t;
		}
	}
}
