/*
 * Runs the pause popup shown during play and routes its buttons to close, replay, stage select,
 * shop and a sound toggle. Init stores MainManager and wires the buttons; OnShow activates the
 * object and sets the sound icon from the MuteBGM preference. Replay bumps a stored continue count
 * and an achievement, counts toward a popup ad, then restarts through game_manager.PauseRePlay.
 * Each path that leaves the popup ends in OnClose.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    private MainManager main_manager;

    [SerializeField] private Button btn_close;
    [SerializeField] private Button btn_dimmed;
    [SerializeField] private Button btn_pause_replay;
    [SerializeField] private Button btn_pause_stage;

    [SerializeField] private Button btn_pause_shop;

    [SerializeField] private Button btn_sound;
    [SerializeField] private Sprite[] img_sounds;

    private void Awake()
    {
    }

    /// <summary>
    /// Must run before the popup is used, since each handler reads main_manager.
    /// </summary>
    public void Init(MainManager main_manager)
    {
        this.main_manager = main_manager;

        btn_close.onClick.AddListener(OnClose);

        btn_dimmed.onClick.AddListener(OnClose);

        btn_pause_replay.onClick.AddListener(OnReplay);

        btn_pause_stage.onClick.AddListener(OnStage);

        btn_sound.onClick.AddListener(OnSound);

        btn_pause_shop.onClick.AddListener(OnShop);
    }
    public void OnShop()
    {
        SoundManager.it.PlaySFX("sfx_button_common", false);

        main_manager.shop_manager.OnShow();

        OnClose();
    }

    public void OnShow()
    {
        this.gameObject.SetActive(true);

        // PlayerPrefs.GetInt returns 0 when the key is absent, so with no stored choice
        // img_sounds[1], the unmuted icon, is shown; img_sounds needs at least two entries.
        btn_sound.GetComponent<Image>().sprite = PlayerPrefs.GetInt("MuteBGM") == 1 ? img_sounds[0] : img_sounds[1];
    }

    public void OnClose()
    {
        SoundManager.it.PlaySFX("sfx_button_common", false);
        this.gameObject.SetActive(false);
    }

    private void OnReplay()
    {
        // Ignored outside the PLAY state.
        if(main_manager.state != CurrentState.PLAY)
        {
            return;
        }

        SoundManager.it.PlaySFX("sfx_button_common", false);
        main_manager.continue_count += 1;
        // The stored count stays within 0 to 100, so at 100 a further replay keeps it at 100.
        main_manager.continue_count = Mathf.Clamp(main_manager.continue_count,0,100);
        PlayerPrefs.SetInt("CONTINUE_COUNT", main_manager.continue_count);
        GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 1, null);

        // Replays count toward the ad only once clear_stage_num has reached State.AD_SHOW_STAGE.
        if (main_manager.clear_stage_num >= State.AD_SHOW_STAGE)
        {
            main_manager.ad_show_score++;
        }

        if (main_manager.ad_show_score >= State.AD_SHOW_COUNT)
        {
            main_manager.ad_show_score = 0;
            // Invoke finds the method by name, so renaming ShowPopupAd stops the ad without a
            // compile error.
            this.Invoke("ShowPopupAd", 0.5f);
        }

        main_manager.game_manager.PauseRePlay();
        OnClose();
    }

    private void ShowPopupAd()
    {
        if (!main_manager.remove_ad)
            main_manager.ShowGooglePopupAd();
    }

    private void OnStage()
    {
        OnClose();

        if(main_manager.state == CurrentState.FAILED)
        {
            SoundManager.it.InGameBGM();
        }
        main_manager.game_manager.GoSelect();
    }

    private void OnSound()
    {
        // on_mute and both PlayerPrefs keys are changed together, and the icon below is read back
        // from MuteBGM so it matches what was stored.
        if (main_manager.on_mute) // soundOn
        {
            SoundManager.it.SetMuteState(true, true);
            SoundManager.it.SetMuteState(false, true);

            main_manager.on_mute = false;
            PlayerPrefs.SetInt("MuteBGM", 0);
            PlayerPrefs.SetInt("MuteSFX", 0);

            SoundManager.it.SetMuteState(true, false);
            SoundManager.it.SetMuteState(false, false);
        }
        else
        {
            SoundManager.it.SetMuteState(true, false);
            SoundManager.it.SetMuteState(false, false);

            main_manager.on_mute = true;
            PlayerPrefs.SetInt("MuteBGM", 1);
            PlayerPrefs.SetInt("MuteSFX", 1);

            SoundManager.it.SetMuteState(true, true);
            SoundManager.it.SetMuteState(false, true);
        }

        btn_sound.GetComponent<Image>().sprite = PlayerPrefs.GetInt("MuteBGM") == 1 ? img_sounds[0] : img_sounds[1];
    }
}
