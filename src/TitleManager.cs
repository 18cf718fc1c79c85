/*
 * Runs the title screen: a logo splash, the main buttons, sound toggling, the shop, social
 * screens, credits and quit. Init wires every button and starts a timed sequence: the logo fades
 * out, the menu images fade in, and at 2.5 seconds OnCompleteLogo starts the music and clears
 * action so Start can be pressed. Start runs Co_GoSelect, which switches main_manager.state to
 * SELECT, animates the title away and moves the cameras to the select screen. It then either
 * starts StageManager.Co_Intro on a first launch or disables this object. Start, Shop, Quit and
 * Credit act only while state is TITLE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TitleManager : MonoBehaviour
{
    MainManager main_manager;

    [SerializeField]
    Image img_team_logo;

    [SerializeField]
    Image img_title;

    [SerializeField]
    Button btn_start, btn_sound;

    [SerializeField]
    Sprite[] img_sounds;

    [SerializeField]
    GameObject title_buttons;

    [SerializeField]
    Button btn_shop, btn_achievement;

    [SerializeField]
    Button btn_leaderboard;

    [SerializeField]
    public Button btn_no_ads;

    [SerializeField]
    public GameObject credit_obj, quit_obj;

    [SerializeField]
    Text txt_quit;

    [SerializeField]
    Button btn_quit, btn_close;

    [SerializeField]
    Button btn_credit, btn_credit_close;

    [SerializeField]
    Image[] fade_imgs;                          //  페이드 인,아웃 시킬 이미지

    [SerializeField]
    public Image img_help;                          // 튜토리얼 이미지

    public int show_intro;                  // 0 이면 인트로 창 보여줌.

    /// <summary>
    /// Starts true so Start is ignored during the logo splash, until OnCompleteLogo clears it.
    /// </summary>
    public bool action = true;

    void Awake()
    {
        // Menu images start fully transparent so the fades in InitTitle and ResetMenu can bring
        // them in.
        for(int i = 0; i < fade_imgs.Length; i++)
        {
            fade_imgs[i].color = new Color(1, 1, 1, 0);
        }
    }

    public void Init(MainManager main_manager)
    {
        this.main_manager = main_manager;

        InitTitle();
    }

    public void ResetMenu( float delay = 0f)
    {
        // Alpha is reset first, so the fade always starts from transparent even if the images were
        // still visible.
        for(int i = 0; i < fade_imgs.Length; i++)
        {
            fade_imgs[i].color = new Color(1, 1, 1, 0);
        }

        for(int i = 0; i < fade_imgs.Length; i++)
        {
            fade_imgs[i].DOFade(1f, 0.5f).SetEase(Ease.Linear).SetDelay(delay);
        }
    }

    public void SetSound()
    {
        // A saved MuteBGM of 1 shows img_sounds[0]. Any other value, including the unset default
        // of 0, shows img_sounds[1].
        btn_sound.GetComponent<Image>().sprite = PlayerPrefs.GetInt("MuteBGM") == 1 ? this.img_sounds[0] : this.img_sounds[1];
    }

    private void InitTitle()
    {
        // Each call to Init adds another copy of every listener below.
        btn_start.onClick.AddListener(OnStart);
        btn_sound.onClick.AddListener(OnSound);

        btn_shop.onClick.AddListener(OnShop);

        btn_achievement.onClick.AddListener(OnAchievement);
        btn_leaderboard.onClick.AddListener(OnLeaderBoard);

        btn_no_ads.onClick.AddListener(OnNoAds);

        credit_obj.SetActive(false);

        btn_credit.onClick.AddListener(OnCredit);
        btn_credit_close.onClick.AddListener(OnCreditClose);

        quit_obj.SetActive(false);
        btn_quit.onClick.AddListener(OnQuit);
        btn_close.onClick.AddListener(OnClose);

        txt_quit.text = string.Empty;

        // Languages not listed get the English text.
        switch (main_manager.locale)
        {
            default:
                txt_quit.text = "QUIT GAME?";
                break;
            case SystemLanguage.Japanese:
                txt_quit.text = "ゲームをやめる？";
                break;
            case SystemLanguage.ChineseSimplified:
                txt_quit.text = "退出游戏？";
                break;
            case SystemLanguage.ChineseTraditional:
                txt_quit.text = "退出遊戲？";
                break;
            case SystemLanguage.Thai:
                txt_quit.text = "ออกจากเกม?";
                break;
            case SystemLanguage.Korean:
                txt_quit.text = "게임 종료?";
                break;
        }

        img_team_logo.gameObject.SetActive(true);
        // The logo starts fading at 2 seconds and is gone at 2.5 seconds, when the menu images
        // below begin their own fade.
        img_team_logo.DOFade(0f, 0.5f).SetDelay(2.0f);
        SoundManager.it.PlaySFX("sfx_selreria_logo");

        for (int i = 0; i < fade_imgs.Length; i++)
        {
            fade_imgs[i].DOFade(1f, 0.5f).SetEase(Ease.Linear).SetDelay(2.5f);
        }

        // Invoke finds the method by its name string, so renaming OnCompleteLogo means changing
        // this string as well.
        Invoke("OnCompleteLogo", 2.5f);

        SetSound();
    }

    void OnCompleteLogo()
    {
        SoundManager.it.InGameBGM();

        this.action = false;
    }

    void OnStart()
    {
        if (main_manager.state != CurrentState.TITLE)
            return;
        
        if (action)
            return;

        StartCoroutine(Co_GoSelect());
    }

    void OnSound()
    {
        // Both channels are first set to the opposite mute state. The new state is then saved to
        // PlayerPrefs and applied to both, so BGM and SFX always end up with the same setting.
        if(main_manager.on_mute == true)
        {
            SoundManager.it.SetMuteState(true, true);           // Clear All Mute
            SoundManager.it.SetMuteState(false, true);

            main_manager.on_mute = false;

            PlayerPrefs.SetInt("MuteBGM", 0);
            PlayerPrefs.SetInt("MuteSFX", 0);

            SoundManager.it.SetMuteState(true, false);
            SoundManager.it.SetMuteState(false, false);
        }
        else
        {
            SoundManager.it.SetMuteState(true, false);          // Clear All Mute
            SoundManager.it.SetMuteState(false, false);

            main_manager.on_mute = true;

            PlayerPrefs.SetInt("MuteBGM", 1);
            PlayerPrefs.SetInt("MuteSFX", 1);

            SoundManager.it.SetMuteState(true, true);
            SoundManager.it.SetMuteState(false, true);
        }

        // The icon follows the same rule as SetSound.
        btn_sound.GetComponent<Image>().sprite = PlayerPrefs.GetInt("MuteBGM") == 1 ? img_sounds[0] : img_sounds[1];
        SoundManager.it.PlaySFX("sfx_button_common");
    }

    void OnShop()
    {
        if (main_manager.state != CurrentState.TITLE)
            return;

        SoundManager.it.PlaySFX("sfx_button_common");

        main_manager.shop_manager.OnShow();
    }

    /// <summary>
    /// Works in any state, unlike Start or Shop.
    /// </summary>
    void OnAchievement()
    {
        SoundManager.it.PlaySFX("sfx_button_common");

        if (!Social.localUser.authenticated)
        {
            // Signed out, the achievements show only once the sign-in succeeds.
            Social.localUser.Authenticate((bool success) => {
                if (success)
                {
                    Social.ShowAchievementsUI();
                    return;
                }
            });
            return;
        }

        Social.ShowAchievementsUI();
    }

    void OnLeaderBoard()
    {
        SoundManager.it.PlaySFX("sfx_button_common");

        // Same flow as OnAchievement: a failed sign-in shows nothing.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) => {
                if (success)
                {
                    Social.ShowLeaderboardUI();
                    return;
                }
            });
            return;
        }

        Social.ShowLeaderboardUI();
    }

    void OnNoAds()
    {
        SoundManager.it.PlaySFX("sfx_button_common");
        main_manager.iap_manager.BuyProductID(IAPManager.c_google_remove_ad);
    }

    IEnumerator Co_GoSelect()
    {
        // State changes first, so OnStart's TITLE check stops a second press from starting this
        // again, and the select screen's SELECT-gated input opens.
        main_manager.state = CurrentState.SELECT;

        SoundManager.it.PlaySFX("sfx_button_start");

        string key = "INTRO";

        // If this object already holds 1, the saved lookup is skipped. Otherwise INTRO is read,
        // defaulting to 0 on a first launch.
        if (this.show_intro != 1)
            this.show_intro = PlayerPrefs.GetInt(key, 0);

        if (this.show_intro == 0)
        {
            // Storing 1 means the intro plays only once across launches.
            PlayerPrefs.SetInt(key, 1);
            main_manager.stage_manager.intro_obj.SetActive(true);
        }
        else
        {
            main_manager.stage_manager.intro_obj.SetActive(false);
        }

        btn_start.GetComponent<Image>().DOFade(0f, 1f);

        // The button row slides down out of view in 0.3 seconds while the other title images fade
        // over one second.
        title_buttons.transform.DOLocalMoveY(-750f, 0.3f);

        img_title.DOFade(0f, 1f);

        btn_credit.GetComponent<Image>().DOFade(0f, 1f);

        yield return new WaitForSeconds(1f);

        // After the fades, both cameras move to the select height over 1.5 seconds, which matches
        // the wait that follows.
        main_manager._camera.transform.DOMoveY(main_manager.select_pos.y, 1.5f).SetEase(Ease.InCubic);
        main_manager.guide_camera.transform.DOMoveY(main_manager.select_pos.y, 1.5f).SetEase(Ease.InCubic);

        yield return new WaitForSeconds(1.5f);

        // Colors and the button row position are restored while off screen, so the title is
        // complete when shown again. The menu images are faded back separately by ResetMenu.
        btn_start.GetComponent<Image>().color = Color.white;

        title_buttons.transform.localPosition = new Vector2(0f, -564f);

        img_title.color = Color.white;

        // On the intro path this object stays active, so the intro coroutine can run on it.
        if (this.show_intro == 0)
            ShowIntro();
        else
            this.gameObject.SetActive(false);
        
        yield return null;
    }

    void ShowIntro()
    {
        // Runs on this object, which stays active until Co_Intro switches it off after its last wait.
        StartCoroutine(main_manager.stage_manager.Co_Intro());
    }

    void OnQuit()
    {
        if (main_manager.state != CurrentState.TITLE)
            return;

        SoundManager.it.PlaySFX("sfx_button_common");

        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    void OnClose()
    {
        SoundManager.it.PlaySFX("sfx_button_common");
        quit_obj.SetActive(false);
    }

    void OnCredit()
    {
        if (main_manager.state != CurrentState.TITLE)
            return;

        SoundManager.it.PlaySFX("sfx_button_common");
        credit_obj.SetActive(true);
    }

    /// <summary>
    /// Close handlers have no state check, so an open panel can be dismissed in any state.
    /// </summary>
    void OnCreditClose()
    {
        SoundManager.it.PlaySFX("sfx_button_common");
        credit_obj.SetActive(false);
    }
}
