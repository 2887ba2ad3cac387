/*
 * Animates the logo every frame. It recolors once from ConstantManager.COLORS, and again after
 * each ResetColors. It runs a frame-counted shine sweep across both backs, followed by a timed
 * pause of SHINE_FREQUENCY seconds. It also swings the two back sprites around Base on opposite
 * sides of a circle.
 */
using UnityEngine;

public class Logo : MonoBehaviour {

    public GameObject Base;
    public GameObject SwipeyBack;
    public GameObject CircleBack;
    public GameObject SwipeyText;
    public GameObject CircleText;
    public GameObject SwipeyShine;
    public GameObject CircleShine;

    public TextMesh BetaText;

    private const int SHINE_DURATION = 50;
    private const float SHINE_OPACITY_INCREMENT = 0.12f;
    private const float SHINE_FREQUENCY = 2;
    private const float ROTATION_SPEED = 0.5f;
    private const float ROTATION_LIMIT = 1.5f;
    private const float ROTATION_OFFSET = 0.88f;
    private const float ROTATION_RADIUS = 0.8f;
    private const float TEXT_OFFSET = 3f;

    /// <summary>
    /// Static, so all Logo instances share and advance the same counter.
    /// </summary>
    private static int s_nShineTimer = 0;
    private static Vector3 s_shinePositionIncrement = new Vector3(0.04f, 0, 0);
    private static Color s_shineClearColor = new Color(1f, 1f, 1f, 0f);

    private bool m_bColorSet;


    private bool m_bShine = true;
    private float m_nStopWatch;


    void Start()
    {
        BetaText.gameObject.SetActive(false);
    }

    void Update()
    {
        if (!m_bColorSet)
        {
            InitColors();
        }

        // Once 2 seconds have passed since the last shine ended, this frame only sets the flag and
        // the sweep starts on the next frame.
        if (!m_bShine && Time.time > m_nStopWatch + SHINE_FREQUENCY)
        {
            m_bShine = true;
        }
        else if(m_bShine)
        {
            Shine();
        }

        Rotate();
    }

    public void ResetColors()
    {
        m_bColorSet = false;
    }

    private void InitColors()
    {
        Base.GetComponent<SpriteRenderer>().color = ConstantManager.COLORS[0];
        SpriteRenderer swipeyBackRenderer = SwipeyBack.GetComponent<SpriteRenderer>();

        Color swipeyBackColor = ConstantManager.COLORS[1];
        CircleBack.GetComponent<SpriteRenderer>().color = swipeyBackColor;
        swipeyBackRenderer.color = swipeyBackColor;

        BetaText.color = ConstantManager.COLORS[0];

        m_bColorSet = true;
    }

    private void Shine()
    {
        // The counter reaches 51 during one call, and the following call resets: the shines return
        // to the left of their backs, turn fully transparent and the pause begins.
        if (s_nShineTimer > SHINE_DURATION)
        {
            // The swipey shine restarts 0.8 left of its back and the circle shine 0.6 left of its
            // back.
            SwipeyShine.transform.position = new Vector3(SwipeyBack.transform.position.x - ROTATION_RADIUS, SwipeyShine.transform.position.y, SwipeyShine.transform.position.z);
            CircleShine.transform.position = new Vector3(CircleBack.transform.position.x - 0.6f, CircleShine.transform.position.y, CircleShine.transform.position.z);

            SwipeyShine.GetComponent<SpriteRenderer>().color = s_shineClearColor;
            CircleShine.GetComponent<SpriteRenderer>().color = s_shineClearColor;
            s_nShineTimer = 0;
            m_bShine = false;

            m_nStopWatch = Time.time;
            return;
        }
        s_nShineTimer++;

        // The swipey shine moves while the counter is 1 to 39. Its alpha rises by 0.12 for steps 1
        // to 19 and falls for steps 20 to 39.
        if (s_nShineTimer > 0 && s_nShineTimer < 40)
        {
            SwipeyShine.transform.position += s_shinePositionIncrement;
            SpriteRenderer swipeyRenderer = SwipeyShine.GetComponent<SpriteRenderer>();
            swipeyRenderer.color += new Color(0, 0, 0, ((s_nShineTimer < 20f) ? 1 : -1) * SHINE_OPACITY_INCREMENT );
        }

        // The circle shine starts after 15 (50*0.3). It fades in until 30 (50*0.6) and fades out
        // through 51, so the two sweeps overlap.
        if (s_nShineTimer > SHINE_DURATION * 0.3f)
        {
            CircleShine.transform.position += s_shinePositionIncrement;
            SpriteRenderer circleRenderer = CircleShine.GetComponent<SpriteRenderer>();
            circleRenderer.color += new Color(0, 0, 0, ((s_nShineTimer < SHINE_DURATION * 0.6f) ? 1 : -1) * SHINE_OPACITY_INCREMENT );
        }
    }

    private void Rotate()
    {
        // The angle swings between 0.88 and 2.38 radians, taking 3 seconds in each direction.
        float angle = Mathf.PingPong(Time.time * ROTATION_SPEED, ROTATION_LIMIT) + ROTATION_OFFSET;
        SwipeyBack.transform.position = new Vector3(Base.transform.position.x + ROTATION_RADIUS * Mathf.Cos(angle),
                                      Base.transform.position.y + ROTATION_RADIUS * Mathf.Sin(angle), SwipeyBack.transform.position.z);

        // Adding 3 radians puts CircleBack nearly opposite SwipeyBack, and it also uses
        // SwipeyBack's z.
        CircleBack.transform.position = new Vector3(Base.transform.position.x + ROTATION_RADIUS * Mathf.Cos(angle + 3f),
                              Base.transform.position.y + ROTATION_RADIUS * Mathf.Sin(angle + 3f), SwipeyBack.transform.position.z);


    }

}
