using UnityEngine;
using UnityEngine.Advertisements;
using GooglePlayGames;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The start of the Main scene. Start reads what was kept, Inits every manager with itself and
/// starts the store, the ads and the games service; the managers reach each other through it.
/// </summary>
public class MainManager : MonoBehaviour
{
    public CurrentState state;

    public TitleManager title_manager;
    public StageManager stage_manager;
    public GameManager game_manager;
    public PauseManager pause_manager;
    public ShopManager shop_manager;
    public IAPManager iap_manager;

    public Camera _camera;
    public Camera guide_camera;

    /// <summary>
    /// Where the cameras stand for the title and for stage select.
    /// </summary>
    public Vector3 title_pos;
    public Vector3 select_pos;

    public SystemLanguage locale;
    public bool on_mute;
    public int clear_stage_num;
    public int continue_count;

    /// <summary>
    /// Stage starts and replays since the last popup ad, counted once clear_stage_num reaches
    /// State.AD_SHOW_STAGE.
    /// </summary>
    public int ad_show_score;
    public bool remove_ad;
    public int magic_touch_count;
    public int select_stage_num;

    private static readonly string[] page_achievements =
    {
        GPGSIds.achievement_page_1_complete, GPGSIds.achievement_page_2_complete, GPGSIds.achievement_page_3_complete,
        GPGSIds.achievement_page_4_complete, GPGSIds.achievement_page_5_complete, GPGSIds.achievement_page_6_complete,
        GPGSIds.achievement_page_7_complete, GPGSIds.achievement_page_8_complete, GPGSIds.achievement_page_9_complete
    };

    /// <summary>
    /// Runs after every object's Awake. Kept values are read before the managers' Init, since
    /// GameManager.Init shows magic_touch_count and writes it back.
    /// </summary>
    private void Start()
    {
        DataManager.it.LoadStageData();

        on_mute = PlayerPrefs.GetInt("MuteBGM") == 1;
        continue_count = PlayerPrefs.GetInt("CONTINUE_COUNT");
        magic_touch_count = ObscuredPrefs.GetInt("MAGIC_TOUCH");
        clear_stage_num = PlayerPrefs.GetInt("CLEAR_STAGE");
        remove_ad = PlayerPrefs.GetInt("REMOVE_AD") == 1;

        // A SoundManager made before this start has not read the kept mute.
        SoundManager.it.SetMuteState(true, on_mute);
        SoundManager.it.SetMuteState(false, on_mute);

        locale = Application.systemLanguage;
        state = CurrentState.TITLE;

        title_manager.Init(this);
        stage_manager.Init(this);
        game_manager.Init(this);
        pause_manager.Init(this);
        shop_manager.Init(this);
        AndroidBackKeyManager.Instance.Init(this);

        iap_manager = new IAPManager();
        iap_manager.Init(this);

        Advertisement.Initialize(State.GAME_ID, State.TEST_MODE);

        PlayGamesPlatform.Activate();
        Social.localUser.Authenticate((bool success) => Debug.Log("Games service sign-in: " + success));
    }

    /// <summary>
    /// Shows the rewarded ad; one charge is added when it was watched to the end.
    /// </summary>
    public void ShowRewardAd()
    {
        if (!Advertisement.IsReady(State.PLACEMENT_ID))
            return;

        var options = new ShowOptions();
        options.resultCallback = (ShowResult result) =>
        {
            if (result == ShowResult.Finished)
                IncreaseMagicTouch();
        };
        Advertisement.Show(State.PLACEMENT_ID, options);
    }

    /// <summary>
    /// Shows the interstitial popup ad. Callers check remove_ad first.
    /// </summary>
    public void ShowGooglePopupAd()
    {
        if (Advertisement.IsReady())
            Advertisement.Show();
    }

    /// <summary>
    /// Adds charges and keeps them (GameManager.SetMagicTouchCount shows and stores the count).
    /// </summary>
    public void IncreaseMagicTouch(int amount = 1)
    {
        magic_touch_count += amount;
        game_manager.SetMagicTouchCount();
    }

    /// <summary>
    /// Spends one charge, never going below zero, and keeps the count.
    /// </summary>
    public void DecreaseMagicTouch()
    {
        if (magic_touch_count > 0)
            magic_touch_count -= 1;
        game_manager.SetMagicTouchCount();
    }

    /// <summary>
    /// Keeps stage_num as the cleared stage, reports it to the leaderboard and, when it ends one of
    /// the pages 1 to 9 (stages 9, 18, ... 81), unlocks that page's achievement.
    /// </summary>
    public void ClearStage(int stage_num)
    {
        clear_stage_num = stage_num;
        PlayerPrefs.SetInt("CLEAR_STAGE", stage_num);

        Social.ReportScore(stage_num, GPGSIds.leaderboard_stage_ranking, null);

        int page = stage_num / (int)StageManager.STAGE_ITEM_COUNT;
        if (stage_num % (int)StageManager.STAGE_ITEM_COUNT == 0 && page >= 1 && page <= page_achievements.Length)
            Social.ReportProgress(page_achievements[page - 1], 100.0, null);
    }
}
