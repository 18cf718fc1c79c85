/*
 * Builds the stage-select screen and handles moves from it to the title screen and to gameplay.
 * Init wires the buttons, has SetPage create one page object per nine stages, then fills those
 * pages with a StageItem for each stage. Page turns come from the arrow buttons or horizontal
 * swipes and slide a shared container 720 units per page. The action flag is shared by every
 * transition coroutine and blocks swipes and buttons while one runs, and the handlers also require
 * main_manager.state to be SELECT. Co_Intro is started by TitleManager, plays the localized story
 * text, then hands off to stage 1 through OnGamePlay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StageManager : MonoBehaviour
{
    public MainManager main_manager;

    [SerializeField]
    Text txt_chapter_num;

    [SerializeField]
    Button btn_before, btn_after, btn_down;

    [SerializeField]
    RectTransform page_transform;

    [SerializeField]
    GameObject page_obj;

    [SerializeField]
    GameObject stage_obj;

    /// <summary>
    /// This is a float so that the division in Init is a float division that CeilToInt can round
    /// up. It is cast to int wherever it divides an index.
    /// </summary>
    public const float STAGE_ITEM_COUNT = 9;        // 한 페이지당 스테이지 수.

    public List<GameObject> page_list = new List<GameObject>();
    public List<StageItem> stage_item_list = new List<StageItem>();

    /// <summary>
    /// Set in Init, so the last valid page index is page_count - 1.
    /// </summary>
    public int page_count = 1;
    public int current_page_num;

    /// <summary>
    /// True while a page slide or screen transition runs. Update and every handler here return
    /// early while it is set.
    /// </summary>
    public bool action = false;

    [SerializeField]
    public Text[] txt_intros;

    [SerializeField]
    public GameObject intro_obj;

    void Awake()
    {
    }

    void Update()
    {
        if (action)
            return;

        // A rightward swipe goes to the previous page and a leftward swipe to the next one. The
        // handlers do their own bounds and state checks.
        if ( SwipeManager.Instance.IsSwiping(SwipeManager.SwipeDirection.Right))
        {
            OnBefore();
        }
        else if( SwipeManager.Instance.IsSwiping(SwipeManager.SwipeDirection.Left))
        {
            OnAfter();
        }
    }

    public void Init(MainManager main_manager)
    {
        this.main_manager = main_manager;

        btn_before.onClick.AddListener(OnBefore);
        btn_after.onClick.AddListener(OnAfter);
        btn_down.onClick.AddListener(OnTitle);

        // At most 90 stages are shown, which caps the screen at ten pages. For example, 20 stages
        // give 20 / 9f = 2.22, which rounds up to 3 pages.
        int stage_count = Mathf.Clamp(DataManager.it.stageDatas.Count, 0, 90);
        page_count = Mathf.CeilToInt(stage_count / STAGE_ITEM_COUNT);

        // Both lists are emptied first because SetPage only appends, and the loop below indexes
        // page_list from 0.
        page_list.Clear();
        stage_item_list.Clear();

        // SetPage must run before the loop so the page objects exist to parent the stage items.
        SetPage();

        for (int i = 0; i < stage_count; i++)
        {
            StageData data = DataManager.it.stageDatas[i];
            // A null entry is skipped but still takes its slot, so later stages keep their page
            // position.
            if (data == null)
                continue;

            // Integer division picks the page: stages 0 to 8 go on page 0, stages 9 to 17 on page
            // 1, and so on.
            GameObject obj = Instantiate(stage_obj, page_list[i / (int)STAGE_ITEM_COUNT].transform);

            if (obj != null)
            {
                StageItem stage_item = obj.GetComponent<StageItem>();

                if (stage_item != null)
                {
                    obj.SetActive(true);

                    stage_item.Init(this, data);

                    stage_item_list.Add(stage_item);
                }
                else
                {
                    // A clone without a StageItem component is destroyed rather than left on the
                    // page.
                    Destroy(obj);
                }
            }
        }

        
        intro_obj.SetActive(false);
    }

    public void SetPage()
    {
        // Opens on the page that holds the player's progress. With clear_stage_num 10, 10 / 9 = 1,
        // so page index 1 is shown and labelled 2. The clamp keeps the index inside the built
        // pages.
        current_page_num = Mathf.Clamp(main_manager.clear_stage_num / (int)STAGE_ITEM_COUNT, 0, page_count - 1);

        // Both arrows show first, then the one at an edge hides, as in Co_MoveChapter.
        btn_before.gameObject.SetActive(true);
        btn_after.gameObject.SetActive(true);
        if (current_page_num <= 0)
        {
            btn_before.gameObject.SetActive(false);
        }

        if (current_page_num >= page_count - 1)
        {
            btn_after.gameObject.SetActive(false);
        }

        txt_chapter_num.text = string.Format("{0}", current_page_num + 1);

        // 미리 생성해둔다.
        for (int i = 0; i < page_count; i++)
        {
            GameObject obj = Instantiate(page_obj, page_transform);

            if (obj != null)
            {
                obj.SetActive(true);

                // Pages are laid side by side, 720 units apart, inside page_transform.
                obj.transform.localPosition = new Vector2(i * 720, 0);

                page_list.Add(obj);
            }
        }

        // Moving the container by the negative offset brings the current page to the origin; for
        // page 2 the container sits at -1440.
        page_transform.transform.localPosition = new Vector2(current_page_num * -720, 0);

        // Only the current page stays active. Other pages are switched on just before they slide
        // in.
        for (int i = 0; i < page_list.Count; i++)
        {
            if (i == current_page_num)
                page_list[i].SetActive(true);
            else
                page_list[i].SetActive(false);
        }
    }

    void OnBefore()
    {
        // 뒤로 넘기는 조건 체크
        if (main_manager.state != CurrentState.SELECT)
            return;

        if (current_page_num <= 0)
            return;

        if (action)
            return;

        // The index changes before the coroutine starts because Co_MoveChapter reads
        // current_page_num for both the target page and its position.
        current_page_num--;

        StartCoroutine(Co_MoveChapter());
    }

    void OnAfter()
    {
        // 앞으로 넘기는 조건 체크
        if (main_manager.state != CurrentState.SELECT)
            return;

        if (current_page_num >= page_count - 1)
            return;

        if (action)
            return;

        // Same ordering as OnBefore: the new index must be set before Co_MoveChapter reads it.
        current_page_num++;

        StartCoroutine(Co_MoveChapter());
    }

    

    IEnumerator Co_MoveChapter()
    {
        action = true;

        // The target page is enabled before the slide so it is visible as it moves in. The old
        // page is hidden only after the slide ends.
        page_list[current_page_num].SetActive(true);

        page_transform.DOLocalMoveX(current_page_num * -720, 0.3f).SetEase(Ease.InCubic);

        // Waits the same 0.3 seconds as the tween, so the label, arrows and page visibility change
        // only once the container has arrived.
        yield return new WaitForSeconds(0.3f);

        txt_chapter_num.text = string.Format("{0}", current_page_num + 1);

        btn_before.gameObject.SetActive(true);
        btn_after.gameObject.SetActive(true);

        if (current_page_num <= 0)
        {
            btn_before.gameObject.SetActive(false);
        }

        if (current_page_num >= page_count - 1)
        {
            btn_after.gameObject.SetActive(false);
        }

        for (int i = 0; i < page_list.Count; i++)
        {
            if (i == current_page_num)
                continue;

            page_list[i].SetActive(false);
        }

        action = false;

        yield return null;
    }

    public void OnTitle()
    {
        if (main_manager.state != CurrentState.SELECT)
            return;

        if (action)
            return;

        SoundManager.it.PlaySFX("sfx_button_common");

        StartCoroutine(Co_GoTitle());
    }

    IEnumerator Co_GoTitle()
    {
        action = true;

        // State leaves SELECT at once, so every SELECT-gated handler here refuses input for the
        // rest of the transition.
        main_manager.state = CurrentState.TITLE;

        main_manager.game_manager.gameObject.SetActive(false);
        main_manager.title_manager.gameObject.SetActive(true);
        // Refreshes the title's sound icon from the saved mute setting before the title is shown.
        main_manager.title_manager.SetSound();

        yield return new WaitForSeconds(0.5f);

        main_manager._camera.transform.DOMoveY(main_manager.title_pos.y, 1.5f).SetEase(Ease.InCubic);
        main_manager.guide_camera.transform.DOMoveY(main_manager.title_pos.y, 1.5f).SetEase(Ease.InCubic);

        // The title images fade in after a 1.5 second delay, which matches the camera's arrival.
        main_manager.title_manager.ResetMenu(1.5f);

        yield return new WaitForSeconds(1.5f);

        action = false;

        yield return null;
    }

    public void OnGamePlay(int stage_num)
    {
        if (main_manager.state != CurrentState.SELECT)
            return;

        if (action)
            return;

        SoundManager.it.PlaySFX("sfx_button_common");

        StartCoroutine(Co_GoGamePlay(stage_num));
    }

    IEnumerator Co_GoGamePlay(int stage_num)
    {
        // A stage number with no index ends the coroutine before action or state change, so the
        // select screen stays as it was.
        int index = DataManager.it.GetStageIndex(stage_num);
        if (index == -1)
        {
            yield break;
        }

        action = true;

        main_manager.state = CurrentState.PLAY;
        main_manager.select_stage_num = stage_num;

        main_manager.game_manager.gameObject.SetActive(true);

        main_manager.game_manager.SetStage(stage_num);

        // game_manager.action is held true for the whole reveal and is cleared only after
        // CheckTutorial.
        main_manager.game_manager.action = true;

        yield return new WaitForSeconds(0.5f);

        // The cameras go to title_pos.y here too, the same height used when returning to the
        // title.
        main_manager._camera.transform.DOMoveY(main_manager.title_pos.y, 1.5f).SetEase(Ease.InCubic);
        main_manager.guide_camera.transform.DOMoveY(main_manager.title_pos.y, 1.5f).SetEase(Ease.InCubic);

        // Waits 2 seconds, half a second longer than the camera move, before revealing the board.
        yield return new WaitForSeconds(2f);

        intro_obj.SetActive(false);

        for(int i = 0; i < main_manager.game_manager.block_list.Count; i++)
        {
            Block block = main_manager.game_manager.block_list[i];
            if(block != null)
            {
                block.ShowFade();
            }
        }
        
        yield return new WaitForSeconds(1.0f);

        // Runs after the one-second fade wait. Both action flags are then cleared so input
        // resumes.
        main_manager.game_manager.CheckTutorial(stage_num);

        main_manager.game_manager.action = false;

        action = false;

        yield return null;
    }

    public void CheckClear()
    {
        // Passes the check on to each StageItem built in Init, in stage order.
        for(int i = 0; i < stage_item_list.Count; i++)
        {
            stage_item_list[i].CheckClear();
        }
    }

    /// <summary>
    /// Plays the story intro: the text lines fade in one after another, then fade out, and play
    /// goes straight to stage 1.
    /// </summary>
    public IEnumerator Co_Intro()
    {
        // Holding action blocks swipes and page buttons for the whole intro.
        action = true;

        yield return new WaitForSeconds(0.5f);

        // Every text is made transparent and emptied first, so any slot a language leaves unfilled
        // stays blank and is skipped by the fade loop.
        for(int i = 0; i < txt_intros.Length; i++)
        {
            txt_intros[i].color = new Color(1, 1, 1, 0);
            txt_intros[i].text = string.Empty;
        }

        switch (main_manager.locale)
        {
            // English is the fallback for any locale not listed. English, Korean and Japanese each
            // have seven lines, so txt_intros needs at least seven entries.
            default:
                {
                    string[] s = {"There was a little girl who liked to travel.",
                        "But...",
                        "The little girl was afraid of the night.",
                        "and could not travel..",
                        "To allow a young girl to travel..",
                        "Turn the dark into light..",
                        "A little girl needs your help."};

                    for(int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }                   
                }
                break;
            case SystemLanguage.Korean:
                {
                    string[] s = {"여행을 좋아하는 어린 소녀가 있었어요.",
                        "하지만..",
                        "어린 소녀는 밤이 무서워",
                        "여행을 떠날 수가 없었어요.",
                        "어린 소녀가 여행을 떠날 수 있도록,",
                        "어둠을 빛으로 바꿔주세요.",
                        "어린 소녀는 당신의 도움이 필요해요."};

                    for (int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }
                }
                break;
            case SystemLanguage.Japanese:
                {
                    string[] s = {"旅行を好きな少女がいました。",
                        "しかし..",
                        "少女は夜を恐れて",
                        "旅行することができませんでした。",
                        "若い女の子の旅行を許可するには、",
                        "暗闇を明るくする。",
                        "少女はあなたの助けが必要です。"};

                    for (int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }
                }
                break;
            // The Chinese and Thai texts have six lines, which leaves the seventh slot empty.
            case SystemLanguage.ChineseSimplified:
                {
                    string[] s = {"有一个喜欢旅行的小女孩。",
                        "但..",
                        "那个小女孩怕夜，不能旅行。",
                        "为了让一个年轻的女孩旅行，",
                        "把黑暗变成光明。",
                        "一个小女孩需要你的帮助。"};

                    for (int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }
                }
                break;
            case SystemLanguage.ChineseTraditional:
                {
                    string[] s = {"有一個喜歡旅行的小女孩。",
                        "但..",
                        "那個小女孩怕夜，不能旅行。",
                        "為了讓一個年輕的女孩旅行，",
                        "把黑暗變成光明。",
                        "一個小女孩需要你的幫助。"};

                    for (int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }
                }
                break;
            case SystemLanguage.Thai:
                {
                    string[] s = {"มีเด็กหญิงตัวเล็ก ๆ คนหนึ่งที่ชอบเดินทาง",
                        "แต่..",
                        "เด็กหญิงตัวน้อยกลัวกลางคืนและไม่สามารถเดินทางได้",
                        "เพื่อให้เด็กสาวเดินทาง,",
                        "เปลี่ยนความมืดเป็นแสง",
                        "เด็กหญิงตัวเล็ก ๆ ต้องการความช่วยเหลือจากคุณ"};

                    for (int i = 0; i < s.Length; i++)
                    {
                        txt_intros[i].text = s[i];
                    }
                }
                break;

        }

        // Tweens appended to a sequence run back to back, so one line appears every 1.3 seconds.
        Sequence seq = DOTween.Sequence();
        int count = 0;
        float fade_time = 1.3f;
        for(int i = 0; i < txt_intros.Length; i++)
        {
            if(txt_intros[i].text != string.Empty)
            {
                count += 1;
                seq.Append(txt_intros[i].DOFade(1.0f, fade_time));
            }
        }
        seq.Play();

        // Waits for all the fades plus one second: seven lines give 7 × 1.3 + 1 = 10.1 seconds,
        // and six lines give 8.8 seconds.
        yield return new WaitForSeconds(count * fade_time + 1.0f);

        for(int i = 0; i < txt_intros.Length; i++)
        {
            // All texts fade out over one second, but only half a second passes before the handoff
            // below.
            txt_intros[i].DOFade(0f, 1f);
        }

        yield return new WaitForSeconds(0.5f);


        // This coroutine was started on the title object, so switching that object off makes Unity
        // stop the coroutine at its next yield. The remaining lines still run in this step.
        this.main_manager.title_manager.gameObject.SetActive(false);
        // action is cleared before OnGamePlay because OnGamePlay returns early while it is set.
        // OnGamePlay also needs state SELECT, which Co_GoSelect already set.
        this.action = false;

        // OnGamePlay starts its coroutine on this StageManager, so it keeps running after the
        // title object is off.
        OnGamePlay(1);
    }
}
