/*
 * Draws an on-screen touch controller with IMGUI: a pad on the lower right that gives a four-way
 * Direction, and a round button on the lower left that sets Button. Awake loads the textures and
 * builds the screen rectangles. Update reads the touches each frame to set Direction, the marker
 * position and Button, and OnGUI draws everything, rotating the pad by Offset. Touch positions
 * count y from the bottom of the screen and GUI rectangles count it from the top, so y is flipped
 * with Screen.height wherever the two meet.
 */
using System;
using UnityEngine;

public class Joystick : MonoBehaviour {

	/// <summary>
	/// True only in frames where a touch falls inside the button rectangle; it is reset at the
	/// start of every Update.
	/// </summary>
	public bool Button;

	private bool m_bDrawMarker;

	private Rect m_markerRect;

	private Rect m_centerRect;

	private Rect m_buttonRect;

	private Rect m_leftRect;

	private Rect m_rightRect;

	private Rect m_topRect;

	private Rect m_bottomRect;

	/// <summary>
	/// Half of a 90-degree direction sector.
	/// </summary>
	private static float HALF = 45f;

	/// <summary>
	/// The resting angle for the marker when nothing touches the pad, indexed by Direction's
	/// integer value.
	/// </summary>
	private static float[] ANGLES = new float[]{0, -90, 180, 90};

	private Texture m_texCircle;

	private Texture m_texButton;

	public Direction4 Direction = Direction4.Up;

	/// <summary>
	/// Degrees the pad graphic is rotated; the same amount is added to the touch angle so the
	/// sectors line up with the drawing.
	/// </summary>
	public float Offset = 15f;

	bool Analog = true;

	bool HasButton = true;

	private Vector3 m_vecMarkerPosition = Vector3.zero;

	private Vector3 m_vecCenter = Vector3.zero;

	private float m_fAngle = 90f;

	private Texture[] m_arrButtonTextures = new Texture[4];

	private Texture[] m_arrCircleTextures = new Texture[2];

	public void Awake()
	{
		m_texCircle = Resources.Load<Texture2D>("circle");
		m_texButton = Resources.Load<Texture2D>("button");

		for(int i=0; i<4; i++)
		{
			m_arrButtonTextures[i] = Resources.Load<Texture2D>("button" + i);
		}
		for(int i=0; i<2; i++)
		{
			m_arrCircleTextures[i] = Resources.Load<Texture2D>("circle" + i);
		}
		// The height is taken from Screen.width so that both areas are square.
		m_centerRect = new Rect(Screen.width * 0.6f, Screen.height * 0.7f, Screen.width * 0.35f, Screen.width * 0.35f);
		m_buttonRect = new Rect(Screen.width * 0.05f, Screen.height * 0.75f, Screen.width * 0.25f, Screen.width * 0.25f);

		// Quadrant rectangles used only by the button-mode branch of OnGUI.
		m_leftRect = new Rect(m_centerRect.xMin, m_centerRect.yMin, m_centerRect.width / 2f, m_centerRect.width / 2f);
		m_topRect = new Rect(m_centerRect.xMin + (m_centerRect.width / 2), m_centerRect.yMin, m_centerRect.width / 2f, m_centerRect.width / 2f);
		m_rightRect = new Rect(m_centerRect.xMin + (m_centerRect.width / 2), m_centerRect.yMin + (m_centerRect.width / 2), m_centerRect.width / 2f, m_centerRect.width / 2f);
		m_bottomRect = new Rect(m_centerRect.xMin, m_centerRect.yMax - (m_centerRect.width / 2), m_centerRect.width / 2f, m_centerRect.width / 2f);

		m_markerRect = new Rect(0f, 0f, Screen.width * 0.1f, Screen.width * 0.1f);
		
		// The pad centre converted to touch coordinates.
		m_vecCenter = new Vector3(m_centerRect.center.x, Screen.height - m_centerRect.center.y, 0);
	}

	public void Update()
	{
		Button = false;
		if(Analog)
		{
			m_bDrawMarker = false;

			bool touchFound = false;

			foreach(Touch touch in Input.touches)
			{
				touchFound = true;
				Vector3 touchPosition = touch.position;

				float magnitude = (m_vecCenter - touchPosition).magnitude;
				
				// A touch counts when it is within the pad radius plus the marker radius of the
				// centre.
				if(magnitude < m_centerRect.width / 2 + m_markerRect.width / 2)
				{
					m_bDrawMarker = true;
					
					// The marker is placed on a ring whose radius is the pad radius minus the
					// marker radius, in the direction of the touch.
					m_vecMarkerPosition = m_vecCenter - (m_vecCenter - touchPosition).normalized * (m_centerRect.width / 2 - m_markerRect.width / 2);
					
					// Vector3.Angle gives 0 to 180, and the sign of y turns it into a signed
					// angle. With Offset 15, a touch straight above the centre gives -90+15=-75,
					// which is Up; a touch straight to its left gives 15, which is Left. Angles
					// outside all three ranges are Right.
					m_fAngle = Offset + Vector3.Angle(m_vecCenter - touchPosition, Vector3.right) * Mathf.Sign((m_vecCenter - touchPosition).y);
					
					Direction = Direction4.Right;
					if (m_fAngle >= -HALF && m_fAngle < HALF)
					{
						Direction = Direction4.Left;
					}
					else if (m_fAngle >= HALF && m_fAngle < HALF * 3)
					{
						Direction = Direction4.Down;
					}
					else if (m_fAngle >= -3 * HALF && m_fAngle < -HALF)
					{
						Direction = Direction4.Up;
					}
				}
				
				if(m_buttonRect.Contains(new Vector3(touchPosition.x, Screen.height - touchPosition.y, 0)))
				{
					Button = true;
				}
			}
			if(!touchFound)
			{
				// With no touch, the angle closes 30 percent of the gap to the resting angle each
				// frame, easing the marker back to rest.
				float targetAngle = -Offset + ANGLES[(int)(Direction)];
				float rotationAmountBetweenFrames = targetAngle - m_fAngle;
				m_fAngle += rotationAmountBetweenFrames * 0.3f;
				m_vecMarkerPosition = m_vecCenter - (Quaternion.Euler(new Vector3(0f, 0f, m_fAngle)) * Vector3.right).normalized * (m_centerRect.width / 2 - m_markerRect.width / 2);
			}
		}	
	}

	public void OnGUI()
	{
		// A lower depth draws on top of other GUI scripts.
		GUI.depth = -1000;

		if(HasButton)
		{
			GUI.Label(m_buttonRect, new GUIContent("B", m_arrCircleTextures[Button ? 1 : 0]));		
		}

		if(Analog)
		{	
			Matrix4x4 prevMatrix = GUI.matrix;
			
			// The pivot is the pad centre converted back to GUI coordinates.
			GUIUtility.RotateAroundPivot(Offset, new Vector3(m_vecCenter.x, Screen.height - m_vecCenter.y, 0));

			GUI.DrawTexture(m_centerRect, m_arrButtonTextures[(int)Direction]);
			
			// The matrix is restored so the marker is drawn without rotation.
			GUI.matrix = prevMatrix;

			// The marker centre is converted back to a top-left GUI rectangle.
			Rect markerDrawRect = new Rect(m_vecMarkerPosition.x - m_markerRect.width / 2, Screen.height - m_vecMarkerPosition.y - m_markerRect.height / 2, m_markerRect.width, m_markerRect.height);
			GUI.DrawTexture(markerDrawRect, m_arrCircleTextures[m_bDrawMarker ? 1 : 0]);
		}
		else
		{
			// Button mode: while one of the four rotated RepeatButtons is held, Direction is set
			// to that button's direction.
			Matrix4x4 prevMatrix = GUI.matrix;
			
			GUIUtility.RotateAroundPivot(Offset, new Vector3(m_vecCenter.x, Screen.height - m_vecCenter.y, 0));
		
			if(GUI.RepeatButton(m_topRect, new GUIContent("U", m_texCircle)))
			{
				Direction = Direction4.Up;
			}
			if(GUI.RepeatButton(m_leftRect, new GUIContent("L", m_texCircle)))
			{
				Direction = Direction4.Left;
			}
			if(GUI.RepeatButton(m_rightRect, new GUIContent("R", m_texCircle)))
			{
				Direction = Direction4.Right;
			}
			if(GUI.RepeatButton(m_bottomRect, new GUIContent("D", m_texCircle)))
			{
				Direction = Direction4.Down;
			}
			
			GUI.matrix = prevMatrix;
		}
	}
    
}
