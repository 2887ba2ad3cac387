/*
 * Base for navigable screens. Awake names the screen after its class unless a subclass set a name
 * first, registers it with ScreenManager and records a screen view, and OnDestroy unregisters it.
 * The base AnimateIn and AnimateOut run their callbacks at once, so navigation still proceeds for
 * screens without animation.
 */
using UnityEngine;
using SmartLocalization;

public class BaseScreen : MonoBehaviour
{
    #region Subtypes

    public delegate void ButtonCallback();

    #endregion // Subtypes

    #region properties

    public GameObject           Background;
    protected bool              m_bInGame;
    protected string            m_strName = string.Empty;
    protected string            m_strLabel = string.Empty;
    protected string            m_strBackName = string.Empty;
    protected bool              m_bSkipNavigation;
    
    #endregion

    #region methods
    public virtual void Awake()
    {
        // Get the name
        if(m_strName == string.Empty)
        m_strName = this.GetType().Name;

        // Register this screen
        ScreenManager manager = ScreenManager.GetInstance();
        // Registration and tracking are skipped when their managers don't exist.
        if (manager != null)
        {
            manager.RegisterScreen(this);
        } 

        if(TrackingManager.GetInstance() != null)
        {
            TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Screen, new string[] { m_strName } );
        }
    }

    public virtual void AnimateIn(ButtonCallback cbAnimateIn)
    {
        if (cbAnimateIn != null)
        {
            cbAnimateIn();
        }
    }

    public virtual void AnimateOut(ButtonCallback cbAnimateOut)
    {
        if (cbAnimateOut != null)
        {
            cbAnimateOut();
        }
    }

    public virtual void HandleSwipe(ScreenManager.SwipeDirection dir)
    {

    }

    public virtual void HandlePress(int index)
    {

    }

    public bool InGame()
    {
        return m_bInGame;
    }

    public string GetLabel()
    {
        return m_strLabel;
    }

    public string GetName()
    {
        return m_strName;
    }

    public void SetBackName(string backName)
    {
        m_strBackName = backName;
    }

    public string GetBackName()
    {
        return m_strBackName;
    }

    public virtual void OnDestroy()
    {
        ScreenManager.GetInstance().UnregisterScreen(this);
    }

    public bool IsSkippable()
    {
        return m_bSkipNavigation;
    }

    public virtual float GetSwipeSensitivity()
    {
        // Defaults to ConstantManager.EPS; subclasses override this to change how far a swipe must
        // travel.
        return ConstantManager.EPS;
    }
    #endregion
}
