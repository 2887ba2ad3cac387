/*
 * Drives in-game ads and cross-promotion prompts on Android, with each ad network switched on by a
 * SkinManager feature flag. OnReceive calls RefreshIds once loading completes. RefreshIds sets up
 * each enabled SDK, builds the ordered list of interstitial show callbacks and marks the manager
 * initialized, which most other entry points check first. ShowInterstitial walks that list and
 * stops at the first network that actually shows an ad. Level loads feed TriggerAction, which
 * every MARKETING_FREQ counted calls opens a rate, share, invite, sign-in or interstitial prompt.
 * A frame-driven cooldown, counted down in Update, throttles these prompts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityAndroid;

public class MarketingManager : MonoBehaviour, ISingletonManager
{
	/// <summary>
	/// Adxmi, Random and Count have no entry in the callback map, so they never match a network in
	/// the include or exclude filters.
	/// </summary>
	[Serializable]
	public enum MarketingAdType
	{
		Admob = 0, 
		Adbuddiz = 1, 
		Mobilecore = 2, 
		Vungle = 3, 
		Inmobi = 4, 
		Facebook = 5, 
		Chartboost = 6, 
		Adxmi = 7, 
		Random = 8, 
		Count = 9, 
	}

    [Serializable]
	public enum MarketingType
	{
		None = -2, 
		Random = -1, 
		Facebook = 0, 
		Rate = 1, 
		Revenue = 2, 
		Google = 3, 
		MaxEnum = 4, 
	}

	/// <summary>
	/// Level names; OnLevelWasLoaded skips TriggerAction for any level listed here.
	/// </summary>
	public string[] ExcludeList;
	/// <summary>
	/// When non-empty, only levels named here reach TriggerAction.
	/// </summary>
	public string[] IncludeList;

	/// <summary>
	/// Counts TriggerAction calls since the last prompt. It is reset to zero when it reaches
	/// MARKETING_FREQ.
	/// </summary>
	private int    m_nMarketingCounter;
	/// <summary>
	/// Cooldown in frame-scaled units; TriggerMarketingAction does nothing while this is above
	/// zero.
	/// </summary>
	private float  m_fMarketingTimer;
	private string m_strAdmobid;
	private bool   m_bInitialized;

	private AndroidJavaObject 	  m_activity;
	private AndroidJavaObject     m_facebookObject;
	private AndroidJavaObject     m_admob;
	private AndroidJavaObject     m_vungle;
	private AndroidJavaObject     m_adxmi;
	private MobilecoreAndroid       m_mobileCore;
	/// <summary>
	/// Show callbacks in priority order. Each returns true only when its network displayed an ad.
	/// </summary>
	private List<InterstitialCallback> m_arrInterstitials;
	/// <summary>
	/// Maps each callback back to its network type for the include and exclude filters. Delegate
	/// equality compares target and method, so the delegates in the list find their keys.
	/// </summary>
	private Dictionary<InterstitialCallback, MarketingAdType> m_arrInterstitialMap;

	public delegate bool InterstitialCallback();

	public Texture2D PromoImage;
	public string PromoText;
	private string m_strPromoUri;

	/// <summary>
	/// Set when a Facebook load is requested and cleared once that ad is shown, so the next
	/// ShowFacebookInterstitial starts a new load.
	/// </summary>
	private bool m_bFacebookLoading;
	/// <summary>
	/// Seconds left for CheckInterstitial. The field is shared, so a new WaitForInterstitial call
	/// also resets the countdown of any check already running.
	/// </summary>
	private int  m_nWaitTimer;

	private static MarketingManager instance = null;
	public static MarketingManager GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Keeps only the first instance across scene loads; a later copy removes its own component
	/// immediately.
	/// </summary>
	public void Awake ()
	{
		if(instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this); 
		}
		else
		{
			DestroyImmediate(this);
		}
	}

	public void GoToPromo()
	{
		Application.OpenURL(this.m_strPromoUri);
	}

	/// <summary>
	/// Returns early when there is no connection, leaving the manager uninitialized, so ad and
	/// prompt calls do nothing until this runs again online. Each enabled feature starts its SDK,
	/// using a fixed literal when the id var is missing.
	/// </summary>
	public void RefreshIds()
	{
		if(!ConnectionManager.HasConnection())
		{
			return;
		}
		
		if(SkinManager.HasFeature("CHARTBOOST"))
		{
			ChartboostSDK.CBSettings.Instance.androidAppId = SkinManager.GetVar("ChartboostId") ?? "YOUR_CHARTBOOST_APP_ID";
			ChartboostSDK.CBSettings.Instance.androidAppSecret = SkinManager.GetVar("ChartboostSecret") ?? "YOUR_CHARTBOOST_APP_SECRET"; 
			MetaManager.GetInstance().CreateManager("Chartboost");
		}
		
		if(SkinManager.HasFeature("INMOBI"))
		{
			// InMobi is initialized with fixed age and gender values, then an interstitial is
			// requested at once so one can be ready for the first show.
			Dictionary<string, string> _arrDict = new Dictionary<string, string>();

			_arrDict.Add("age", "20");
			_arrDict.Add("gender", "GENDER_MALE");

			InMobiAndroid.init (SkinManager.GetVar("InmobiId") ?? "YOUR_INMOBI_ID", _arrDict);

			InMobiAndroid.loadInterstitial (SkinManager.GetVar("InmobiId") ?? "YOUR_INMOBI_ID");

			//all callbacks
			InMobiAndroidManager.onInterstitialFailedEvent += InMobiAndroidManager_onInterstitialFailedEvent;
			InMobiAndroidManager.onInterstitialLoadedEvent += InMobiAndroidManager_onInterstitialLoadedEvent;
		    InMobiAndroid.setLogLevel (InMobiLogLevel.Debug);
		}
		
		if(SkinManager.HasFeature("ADMOB"))
		{
			this.m_strAdmobid = SkinManager.GetVar("AdmobId") ?? "YOUR_ADMOB_ID";
			this.m_admob = new AndroidJavaObject("com.example.googleplayplugin.playads",this.m_strAdmobid);
		}
   
		if(SkinManager.HasFeature("ADBUDDIZ"))
		{
			AdBuddizBinding.SetAndroidPublisherKey(SkinManager.GetVar("AdbuddizId") ?? String.Empty);
			AdBuddizBinding.CacheAds();
		}

		if(SkinManager.HasFeature("MOBILECORE"))
		{
			MobilecoreUserProperties userProperties = new MobilecoreUserProperties();
			userProperties.setAgeRange(10, 90);

			// The string array names the Mobilecore units requested: the Stickeez overlay and
			// interstitials.
			this.m_mobileCore = new MobilecoreAndroid (SkinManager.GetVar("MobilecoreId") ?? "YOUR_MOBILECORE_ID", 0, this.gameObject, userProperties, new string[]{"STICKEEZ","INTERSTITIAL"});
		}

		if(SkinManager.HasFeature("VUNGLE"))
		{
			AndroidJavaClass vunglePlayer = new AndroidJavaClass("com.vungle.VunglePlugin"); 
			this.m_vungle = vunglePlayer.CallStatic<AndroidJavaObject>("instance");
			this.m_vungle.Call("init", SkinManager.GetVar("VungleId") ?? "YOUR_VUNGLE_APP_ID");
		}

		if(SkinManager.HasFeature("FACEBOOKADS"))
		{
			// The Facebook ad object is created on the Android UI thread. m_facebookObject stays
			// null until that runnable has run, so the show and load paths check for null.
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			m_activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			m_activity.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
				m_facebookObject = new AndroidJavaObject ("com.facebook.ads.InterstitialAd", 
		                                   m_activity, SkinManager.GetVar("FacebookadId") ?? "YOUR_FACEBOOK_PLACEMENT_ID");
				m_facebookObject.Call ("loadAd");
			}));
		}
		
		if(SkinManager.HasFeature("9APPS"))
		{
			AdSdk.start();
			// int.Parse throws if the var is set but not numeric; 5 is used when the var is
			// absent.
			AdSdk.setLocationQuantity(int.Parse(SkinManager.GetVar("9APPS_LOCATION") ?? "5"));
			AdSdk.activityStart ();
			AdSdk.setTimeChestAnimation(true);
			
			string appId 		= SkinManager.GetVar("9AppId");
			string privateKey 	= SkinManager.GetVar("9AppPrivate");
			string publicKey 	= SkinManager.GetVar("9AppPublic");
			Dictionary<string, string> config = new Dictionary<string, string>(){
				{SDKUnityProtocolKeys.APP_ID, appId},
				{SDKUnityProtocolKeys.PRI_KEY, privateKey},
				{SDKUnityProtocolKeys.PUB_KEY, publicKey},
			};
			string strConfig = MiniJSON.Json.Serialize(config);
			SDKUnityCore.init(strConfig);
		}
		
		// Lets ShowInterstitial turn a callback back into its network type when include or exclude
		// lists are passed.
		this.m_arrInterstitialMap = new Dictionary<InterstitialCallback, MarketingAdType>()
		{
			{ShowAdmobInterstitial, MarketingAdType.Admob},
			{ShowAdbuddizInterstitial, MarketingAdType.Adbuddiz},
			{ShowMobilecoreInterstitial, MarketingAdType.Mobilecore},
			{ShowInmobInterstitial, MarketingAdType.Inmobi},
			{ShowFacebookInterstitial, MarketingAdType.Facebook},
			{ShowChartboostInterstitial, MarketingAdType.Chartboost},
			{ShowVungleInterstitial, MarketingAdType.Vungle},
		};
		// The skin var overrides the constant, and a non-numeric value makes int.Parse throw.
		int _i_ad_type  = ConstantManager.AD_TYPE;
		if(SkinManager.GetVar("AdInterstitialPriority") != null)
		{
			_i_ad_type = int.Parse(SkinManager.GetVar("AdInterstitialPriority"));
		}
		
		// With 9APPS enabled the priority setting is ignored and this fixed order is used.
		if(SkinManager.HasFeature("9APPS"))
		{
			this.m_arrInterstitials = new List<InterstitialCallback>()
			{
				ShowInmobInterstitial,
				ShowFacebookInterstitial,
				ShowChartboostInterstitial,
				ShowAdbuddizInterstitial,
				ShowAdbuddizInterstitial,
				ShowMobilecoreInterstitial,
			};
		}
		else 
		{
			// Chooses the order by priority value. For example, 3 puts Vungle first and is the
			// only order that contains Vungle. Any value outside 0 to 6 gets the last list, which
			// starts with Admob and leaves out Chartboost.
			this.m_arrInterstitials = _i_ad_type == 0 ?	new List<InterstitialCallback>()
															{
																ShowAdmobInterstitial,
																ShowFacebookInterstitial,
																ShowChartboostInterstitial,
																ShowInmobInterstitial,
																ShowAdbuddizInterstitial,
																ShowMobilecoreInterstitial,
															}
									: _i_ad_type == 1?  new List<InterstitialCallback>()
															{
																ShowAdbuddizInterstitial,
																ShowFacebookInterstitial,
																ShowChartboostInterstitial,
																ShowInmobInterstitial,
																ShowAdmobInterstitial,
																ShowMobilecoreInterstitial,
															}
									: _i_ad_type == 2?  new List<InterstitialCallback>()
															{
																ShowMobilecoreInterstitial,
																ShowFacebookInterstitial,
																ShowChartboostInterstitial,
																ShowInmobInterstitial,
																ShowAdmobInterstitial,
																ShowAdbuddizInterstitial,
															}
									: _i_ad_type == 3?	new List<InterstitialCallback>()
															{
																ShowVungleInterstitial,
																ShowFacebookInterstitial,
																ShowChartboostInterstitial,
																ShowInmobInterstitial,
																ShowAdmobInterstitial,
																ShowMobilecoreInterstitial,
																ShowAdbuddizInterstitial,
															}
									: _i_ad_type == 4?	new List<InterstitialCallback>()
															{
																ShowInmobInterstitial,
																ShowFacebookInterstitial,
																ShowChartboostInterstitial,
																ShowAdmobInterstitial,
																ShowAdbuddizInterstitial,
																ShowMobilecoreInterstitial,
															}
									: _i_ad_type == 5?	new List<InterstitialCallback>()
															{
																ShowFacebookInterstitial,
																ShowAdmobInterstitial,
																ShowChartboostInterstitial,
																ShowAdbuddizInterstitial,
																ShowMobilecoreInterstitial,
															}
									: _i_ad_type == 6?	new List<InterstitialCallback>()
															{
																ShowChartboostInterstitial,
																ShowFacebookInterstitial,
																ShowAdmobInterstitial,
																ShowAdbuddizInterstitial,
																ShowMobilecoreInterstitial,
															} : //default
															new List<InterstitialCallback>()
															{
																ShowAdmobInterstitial,
																ShowFacebookInterstitial,
																ShowInmobInterstitial,
																ShowAdbuddizInterstitial,
																ShowMobilecoreInterstitial,
															};
		}
		
		// Set before the promo downloads start, so ads and prompts work without waiting for them.
		this.m_bInitialized = true;
		
		if(SkinManager.HasFeature("MOREGAMES"))
		{
			// The promo image and text arrive asynchronously. PromoImage, PromoText and the promo
			// link stay unset until their callbacks run.
			ConnectionManager.GetInstance().GetTextureWithStorage(
				"https://promo.example/config/training//com", "promo", "promo", ".png",
				(object file) => {
					this.PromoImage = (Texture2D)file;
				}
			);
			
			ConnectionManager.GetInstance().GetFile(
				"https://promo.example/config/training//com/promo.xml", 
				(WWW webRequest) => {
					if(webRequest != null && webRequest.text != null)
					{
				        XmlDocument xmlDocument = new XmlDocument();
				        // External entity resolution is turned off for the downloaded XML. Only
				        // the root's "name" and "link" children are read.
				        xmlDocument.XmlResolver = null;
				        xmlDocument.LoadXml(webRequest.text);
				        foreach(XmlNode node in xmlDocument.ChildNodes[0].ChildNodes)
				        {
							if(node.Name == "name")
							{
								this.PromoText = node.InnerText;
							}
							
							if(node.Name == "link")
							{
								this.m_strPromoUri = node.InnerText;
							}
				        }
					}
				}
			);
		}
	}

	void InMobiAndroidManager_onInterstitialLoadedEvent ()
	{
	}
	
	public void InMobiAndroidManager_onInterstitialFailedEvent (IMErrorCode obj)
	{
	}

	/// <summary>
	/// Overlays are off when the AdOverlays var is "disabled". Otherwise 9APPS takes precedence
	/// over Mobilecore, whose Stickeez is shown only once ready, at position 15 unless
	/// STICKEEZ_POSITION is set.
	/// </summary>
	public void ShowOverlay()
	{
		if(SkinManager.GetVar("AdOverlays") == "disabled")
		{
			return;
		}

		if(SkinManager.HasFeature("9APPS"))
		{
			AdSdk.setShowAppList(true);
			AdSdk.setLocationQuantity(int.Parse(SkinManager.GetVar("9APPS_POSITION") ?? "5"));
			AdSdk.activityStart();
			AdSdk.setTimeChestAnimation(true);
		}
		else if(SkinManager.HasFeature("MOBILECORE") && this.m_mobileCore != null)
		{
			if(this.m_mobileCore.IsStickeeReady())
			{
				this.m_mobileCore.SetStickeezPosition((SkinManager.HasVar("STICKEEZ_POSITION") ? int.Parse(SkinManager.GetVar("STICKEEZ_POSITION")) : 15));
				this.m_mobileCore.ShowStickee();
			}
		}
	}
	public void HideOverlay()
	{
		if(SkinManager.HasFeature("9APPS"))
		{
			AdSdk.setShowAppList (false); //if we pass false we won't show our app list
		}
		if(m_mobileCore != null)
		{
			m_mobileCore.HideStickee ();
		}
	}
	/// <summary>
	/// Reports only the Mobilecore overlay; the 9APPS app list is not tracked here.
	/// </summary>
	public bool IsOverlayShowing()
	{
		return m_mobileCore == null ? false : m_mobileCore.IsStickeeShowing () ;
	}

	/// <summary>
	/// Does nothing when offline or before RefreshIds has finished. A null include list allows
	/// every network and a null exclude list blocks none. For example, with exclude [Admob] and the
	/// type-0 order, Admob is skipped and Facebook is tried next.
	/// </summary>
	public void ShowInterstitial(List<MarketingAdType> includeList = null, List<MarketingAdType> excludeList = null)
	{
		if(!ConnectionManager.HasConnection() || !this.m_bInitialized)
		{
			return;
		}
		
		foreach(InterstitialCallback callbacks_i in this.m_arrInterstitials)
		{
			if(includeList == null || (includeList != null && includeList.Contains(this.m_arrInterstitialMap[callbacks_i])))
			{
				if(excludeList == null || (excludeList != null && !excludeList.Contains(this.m_arrInterstitialMap[callbacks_i])))
				{
					// Stops at the first network that shows an ad, so at most one interstitial
					// appears per call.
					if(callbacks_i())
					{
						return;
					}
				}
			}
		}
	}

	private bool ShowChartboostInterstitial()
	{
		// The Chartboost location comes from the current level name, matching the location cached
		// in OnLevelWasLoaded.
		if(SkinManager.HasFeature("CHARTBOOST") && ChartboostSDK.Chartboost.hasInterstitial(ChartboostSDK.CBLocation.locationFromName(Application.loadedLevelName)))
		{
			ChartboostSDK.Chartboost.showInterstitial(ChartboostSDK.CBLocation.locationFromName(Application.loadedLevelName));
			return true;
		}
		
		return false;
	}

	private bool ShowFacebookInterstitial()
	{
		// A call while no load is pending only requests a load and returns false. A later call
		// shows the ad once it has loaded, then clears the flag.
		if(!this.m_bFacebookLoading)
		{
			this.LoadFacebookInterstitial();
		}
		else if(this.m_facebookObject != null && this.m_bFacebookLoading)
		{
			if(this.m_facebookObject.Call<bool>("isAdLoaded"))
			{
				this.m_bFacebookLoading = false;
				this.m_facebookObject.Call<bool>("show");
				return true;
			}
		}

		return false;
	}

	private void LoadFacebookInterstitial()
	{
		// Without the ad object the loading flag stays false, so later calls keep retrying the
		// load.
		if(this.m_facebookObject == null)
		{
			return;
		}

		this.m_bFacebookLoading = true;
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		activity.Call("runOnUiThread", new AndroidJavaRunnable(()=>{
			this.m_facebookObject.Call ("loadAd");
		}));

	}
	
	private bool ShowInmobInterstitial()
	{
		if(SkinManager.HasFeature("INMOBI") && InMobiAndroid.getInterstitialState().ToLower() == "ready")
		{
			InMobiAndroid.showInterstitial();
			// Requests the next InMobi interstitial straight after showing one.
			InMobiAndroid.loadInterstitial(SkinManager.GetVar("InmobiId") ?? "YOUR_INMOBI_ID");
			return true;
		}
		else
		{
		    return false;
		}
	}
	
	public bool ShowAdxmiInterstitial()
	{
		if(SkinManager.HasFeature("ADXMI") && this.m_adxmi != null)
		{	
			m_adxmi.Call("requestVideoAd", this.m_activity, null);
			return true;
		}
		
		return false;
	}

	public bool ShowVungleInterstitial()
	{
		if(!SkinManager.HasFeature("VUNGLE"))
		{
			return false;
		}

		if (this.m_vungle != null) 
		{	
			bool available = this.m_vungle.Call<bool>("isVideoAvailable");
			if(available)
			{
				this.m_vungle.Call("playAd", false, string.Empty);
				return true;
			}
		}
		
		return false;
	}
	
	private bool ShowAdbuddizInterstitial()
	{
		if(SkinManager.HasFeature("ADBUDDIZ") && AdBuddizBinding.IsReadyToShowAd())
		{	
			AdBuddizBinding.ShowAd();
			return true;
		}

		return false;
	}

	private bool ShowMobilecoreInterstitial()
	{
		// A paused popup is raised behind the Mobilecore interstitial unless another popup is
		// already up.
		if(this.m_mobileCore != null && this.m_mobileCore.isInterstitialReady())
		{	
			if(!PopupManager.IsShowing())
			{
				PopupManager.Show(
					"TXT_TITLE_POPUP_PAUSED", 
					new object[]{ 
						PopupManager.IconType.PauseLeftIcon, 
						PopupManager.IconType.PauseRightIcon, 
						"TXT_POPUP_ZZZ"
					},
					new string[]{ 
						"TXT_POPUP_RESUME" 
					},
					new PopupManager.PopupCallback[]{ 
						null
					},
					1,
					PopupManager.PopupType.IMAGES_AND_TEXT
				);
			}

			m_mobileCore.ShowInterstitial ();
			
			return true;
		}

		return false;
	}
	
	private bool ShowAdmobInterstitial()
	{
		if(this.m_admob != null && this.m_admob.Call<bool>("isInterstitialLoaded"))
		{
			this.m_admob.Call("displayInterstitial");
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Runs the callback once an Admob, AdBuddiz or Mobilecore interstitial reports ready, or after
	/// INTERSTITIAL_WAIT_TIME one-second polls, whichever comes first. It does not show the ad
	/// itself.
	/// </summary>
	public void WaitForInterstitial(Util.GenericCallback callback)
	{
		this.m_nWaitTimer = ConstantManager.INTERSTITIAL_WAIT_TIME;
		StartCoroutine(CheckInterstitial(callback));
	}

	IEnumerator CheckInterstitial(Util.GenericCallback callback)
	{
		if(ConnectionManager.HasConnection())
		{
			bool interstitialLoaded = false;
			while(this.m_nWaitTimer > 0 && ConnectionManager.HasConnection())
			{
				try 
				{
					interstitialLoaded = ((this.m_admob != null && this.m_admob.Call<bool>("isInterstitialLoaded")) ||
		                      (SkinManager.HasFeature("ADBUDDIZ") && AdBuddizBinding.IsReadyToShowAd()) ||
					    	  (SkinManager.HasFeature("MOBILECORE") && this.m_mobileCore.isInterstitialReady()));
				}
				catch(Exception)
				{
				}
				
				if(interstitialLoaded)
				{
					break;
				}
				this.m_nWaitTimer--;
				yield return new WaitForSeconds(1.0f);
			}
		}
		// Also reached when there is no connection at the start, so the caller still gets its
		// callback.
		callback();
		yield return null;
	}

	/// <summary>
	/// Chartboost is cached for the new level before the initialized check. Facebook preloading and
	/// the marketing trigger happen only after initialization, and the trigger must also pass the
	/// level include and exclude lists.
	/// </summary>
	public void OnLevelWasLoaded(int level) 
	{
		string level_name = Application.loadedLevelName;

		if(SkinManager.HasFeature("CHARTBOOST"))
		{
			ChartboostSDK.Chartboost.cacheInterstitial(ChartboostSDK.CBLocation.locationFromName(level_name));
		}

		if(!this.m_bInitialized)
		{
			return;
		}

		//preload facebook
		if(!this.m_bFacebookLoading)
		{
			this.LoadFacebookInterstitial();
		}
		
		if(this.ExcludeList != null && this.ExcludeList.Length > 0 && this.ExcludeList.Contains(level_name))
		{
			return;
		}
		
		if(this.IncludeList != null && this.IncludeList.Length > 0 && !this.IncludeList.Contains(level_name))
		{
			return;
		}

		this.TriggerAction();
	}

	public void TriggerAction(MarketingType type)
	{
		TriggerMarketingAction(type);
	}

	public void TriggerAction()
	{
		// The counter advances even before initialization. For example, with MARKETING_FREQ 3, the
		// third counted call fires the configured MARKETING_TYPE and resets the count.
		this.m_nMarketingCounter ++;
		if(!this.m_bInitialized)
		{
			return;
		}
		
		if(this.m_nMarketingCounter >= ConstantManager.MARKETING_FREQ)
		{
			this.m_nMarketingCounter = 0;
			try
			{
				// An unrecognized MARKETING_TYPE name throws in Enum.Parse; the exception is
				// swallowed and no action happens.
				MarketingType type = (MarketingType)Enum.Parse(typeof(MarketingType), ConstantManager.MARKETING_TYPE);

				TriggerMarketingAction(type);
			}
			catch
			{
				//do nothing
			}
		}
	}

	public void Update()
	{
		// Counts down by at most one unit per frame. At 60 fps each frame removes 1, or 60 per
		// second. At 30 fps each frame would remove 2 but is clamped to 1, so the cooldown runs
		// slower in real time.
		this.m_fMarketingTimer -= Mathf.Clamp01(Time.smoothDeltaTime * 60.0f);
	}

	private void TriggerMarketingAction(MarketingType action)
	{
		if(!this.m_bInitialized)
		{
			return;
		}

		if(this.m_fMarketingTimer > 0.0f)
		{
			return; 
		}

		// The cooldown starts before any branch runs, so it starts even when the action ends up
		// showing nothing. For example, a MARKETING_AD_DELAY of 3 gives 300 units, about five
		// seconds at 60 fps.
		this.m_fMarketingTimer = ConstantManager.MARKETING_AD_DELAY * 100;
		
		bool hasConnection = ConnectionManager.HasConnection();
		string popupText = "TXT_POPUP_LIKE_GAME";
		string currencyString = string.Empty;
		object[] args = null;
		PopupManager.PopupCallback callback = null;
		bool isPromo = false;
		switch(action)
		{
			case MarketingType.Random:
				// The int overload of Range excludes the max, so this picks from None through
				// Google. The cooldown is cleared first so the recursive call is not blocked. None
				// matches no case and shows nothing.
				int randType = UnityEngine.Random.Range((int)MarketingType.None, (int)MarketingType.MaxEnum);
				this.m_fMarketingTimer = 0.0f;
				TriggerMarketingAction((MarketingType)randType);
				return;

			case MarketingType.Rate:
				// A player who has not rated gets the rate prompt. One who has rated and is online
				// falls through to an interstitial; offline, nothing is shown.
				if(AchievementManager.GetInstance().Get("RATE") <= 0 && hasConnection)
				{
					popupText = "TXT_POPUP_LIKE_GAME";
					args = new object[]
					{ 
						PopupManager.IconType.LikeIcon, 
						PopupManager.IconType.RateIcon, 
						"TXT_POPUP_RATE"
					};
					currencyString = "RATE";
					callback = UserManager.Rate;
					break;
				}
				if(hasConnection)
				{
					goto case MarketingType.Revenue;
				}
				break;
			
			case MarketingType.Facebook:
				// The branches are tried in order: share a screenshot, then invite friends, then
				// connect. When none matches, nothing is shown.
				if(AchievementManager.GetInstance().Get("FB_CONNECT") > 0 && 
				   AchievementManager.GetInstance().Get("SHARE") <= 0  &&
					FacebookManager.GetInstance().GetScreenshot() != null &&
				   hasConnection
				  )
				{
					popupText = "TXT_POPUP_LIKE_GAME";
					args = new object[]
					{ 
						FacebookManager.GetInstance().GetScreenshot(), 
						"TXT_POPUP_SHARE"
					};
					currencyString = "SHARE";
					callback = ()=>
						{
							UserManager.Share(string.Empty);
						};
				}
				else if(AchievementManager.GetInstance().Get("FB_CONNECT") > 0 && 
				   AchievementManager.GetInstance().Get("FB_INVITE") <= 0 &&
				   hasConnection
				  )
				{
					popupText = "TXT_POPUP_LIKE_GAME";
					args = new object[]
					{ 
						PopupManager.IconType.LikeIcon, 
						PopupManager.IconType.LikeIcon, 
						"TXT_POPUP_INVITE"
					};
					currencyString = "INVITE";
					callback = FacebookManager.GetInstance().InviteFriends;
				}
				else if(AchievementManager.GetInstance().Get("FB_CONNECT") <= 0 && hasConnection)
				{
					popupText = "TXT_POPUP_LIKE_GAME";
					args = new object[]
					{ 
						PopupManager.IconType.ConnectLeftIcon, 
						PopupManager.IconType.ConnectRightIcon,
						"TXT_POPUP_CONNECT_FACEBOOK"
					};
					currencyString = "CONNECT";
					callback = FacebookManager.GetInstance().CallFBLogin;
				}
				break;

			case MarketingType.Google:
				if(AchievementManager.GetInstance().Get("G+_CONNECT") <= 0 && hasConnection)
				{
					popupText = "TXT_POPUP_LIKE_GAME";
					args = new object[]
					{ 
						PopupManager.IconType.ConnectLeftIcon, 
						PopupManager.IconType.ConnectRightIcon,
						"TXT_POPUP_CONNECT_GOOGLE"
					};
					currencyString = "CONNECT";
					callback = GoogleManager.GetInstance().Login;
				}
				break;

			case MarketingType.Revenue:
				Util.ShowInterstitial();
				break;
		}

		// A popup appears only when a branch set a callback. Its first button, "NO", has no
		// action; its second, labelled by currencyString, runs the callback.
		if(callback != null)
		{
			PopupManager.Show(
				popupText,
				args,
				new string[]
				{
					"NO",
					currencyString
				},
				new PopupManager.PopupCallback[]
				{
					null,
					callback
				},
				0,
				isPromo ? PopupManager.PopupType.WITH_VIDEO : PopupManager.PopupType.BIG_IMAGE_WITH_TEXT
			);
		}
	}

	/// <summary>
	/// Pausing hides the Stickeez overlay and stops the 9APPS activity. Resuming restarts 9APPS but
	/// leaves the overlay hidden until ShowOverlay is called again.
	/// </summary>
	public void OnApplicationPause(bool pauseStatus)
	{
		if(!this.m_bInitialized)
		{
			return;
		}
		
		if(pauseStatus && this.m_mobileCore != null)
		{
			this.m_mobileCore.HideStickee();
		}
		if(SkinManager.HasFeature("9APPS"))
		{
			if(pauseStatus) {
				AdSdk.activityStop();
			} else {
				AdSdk.setLocationQuantity(int.Parse(SkinManager.GetVar("9APPS_POSITION") ?? "5"));
				AdSdk.activityStart();
				AdSdk.setTimeChestAnimation(true);
			}
		}
	}

	/// <summary>
	/// Ad setup waits for the LoadingComplete message; other messages are ignored.
	/// </summary>
	public void OnReceive(MetaManager.ManagerMessage message)
	{
		if(message.MessageType == MetaManager.MessageType.LoadingComplete)
		{
			this.RefreshIds();
		}
	}
}
