/*
 * Runs one stage of a tile-flipping puzzle. Awake lays out 25 Block objects, SetStage loads a
 * stage's layout and move budget, and Update turns a click on a block into Co_CheckBlockState. A
 * counted tap flips the tapped block and, through CheckNeighborBlock, the blocks its type reaches;
 * CheckClear then picks Co_Clear when no block reports night, or Co_Fail when the moves are used
 * up. The action flag is the shared input lock: each animating coroutine sets it and clears it
 * when done, and Update and the buttons return while it is set. main_manager.state decides which
 * buttons respond, moving through PLAY, CLEAR, FAILED, NEXT, REPLAY, SELECT and TITLE. Init must
 * run before play because most handlers read main_manager, and in the "Map" scene a MapEditor is
 * created so that clicks can paint blocks instead of playing them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;
using Spine;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake. Update casts click rays from this camera, so the blocks' 2D colliders must
    /// be reachable along its view.
    /// </summary>
    private Camera _camera;
    [SerializeField]
    private RectTransform _transform;
    [SerializeField]
    private Image dimmed;

    [SerializeField]
    private SkeletonGraphic spine_character;

    [SerializeField]
    private RectTransform rt_block;
    [SerializeField]
    private Button btn_magic_touch;
    [SerializeField]
    private Image magic_touch_grow;
    [SerializeField]
    private Button btn_pause;
    [SerializeField]
    private GameObject block_obj;
    /// <summary>
    /// Filled once by CreateBlocks in creation order. SetMapData reads map entries by list
    /// position, while GetBlock searches by each block's own index.
    /// </summary>
    public List<Block> block_list = new List<Block>();
    [SerializeField]
    private SkeletonGraphic grow;
    [SerializeField]
    private SkeletonGraphic tutorial_touch;
    /// <summary>
    /// A single Spine graphic serves both the clear and fail animations. Its clip and position are
    /// set for each result, later fades make it transparent, and SetStage restores full alpha.
    /// </summary>
    [SerializeField]
    private SkeletonGraphic end_effect;

    // Map Editor
    private MapEditor editor;
    [SerializeField]
    private GameObject editor_obj;

    // Play
    [SerializeField]
    public Text txt_stage;
    [SerializeField]
    public Text txt_move_count;
    [SerializeField]
    public Text txt_ment;
    [SerializeField]
    public Text txt_magic_touch;
    [SerializeField]
    private ButtonItem btn_result_stage;
    [SerializeField]
    private ButtonItem btn_result_next;
    [SerializeField]
    private ButtonItem btn_result_replay;
    [SerializeField]
    private ButtonItem btn_failed_stage;
    [SerializeField]
    private ButtonItem btn_failed_replay;
    [SerializeField]
    private ButtonItem btn_replay;
    [SerializeField]
    private GameObject failed_obj;
    [SerializeField]
    private Text txt_failed;
    /// <summary>
    /// Each entry may carry an Image, a Text, or both. Co_Clear fades them out, SetStage snaps them
    /// back to full alpha, and the next and clear-replay paths fade them in again.
    /// </summary>
    [SerializeField]
    private GameObject[] fade_clear_objs;
    /// <summary>
    /// Counts only taps that cost a move. Magic-touch taps leave it unchanged.
    /// </summary>
    private int current_move;
    /// <summary>
    /// The move budget, taken from stage data or from SetMoveTarget. The label shows max_move minus
    /// current_move.
    /// </summary>
    private int max_move;
    /// <summary>
    /// Clearing this stage number leads into Co_Ending instead of the result buttons. Co_Clear also
    /// fades the stage label and pause button for it.
    /// </summary>
    private int end_stage = 90;
    /// <summary>
    /// Input lock. Update, OnMagicTouch, OnPause and OnReplay return while it is true, and every
    /// animating coroutine sets it and clears it at its end.
    /// </summary>
    public bool action;
    /// <summary>
    /// When true, the next tapped block flips alone. Co_CheckBlockState then skips the move count
    /// and the neighbour spread, and resets the flag.
    /// </summary>
    public bool magic_touch;
    /// <summary>
    /// Set by CheckClear once no block reports night. Within this class only SetStage sets it back
    /// to false.
    /// </summary>
    public bool clear;
    private MainManager main_manager;
    public StageData stage_data;
    /// <summary>
    /// A value of -1 means no block sound has played yet this stage, so all eight sounds are
    /// candidates. SetStage resets it.
    /// </summary>
    private int last_block_sound_index = -1;

    // Ending
    [SerializeField]
    public Text[] txt_endings;

    /// <summary>
    /// Runs before Init, so it touches only serialized references. It builds the board and, in the
    /// "Map" scene, creates the editor under _transform and hands it this manager.
    /// </summary>
    private void Awake()
    {
        _camera = Camera.main;
        // Only the first touch is reported, so taps reach Update one at a time.
        Input.multiTouchEnabled = false;
        grow.gameObject.SetActive(false);
        tutorial_touch.gameObject.SetActive(false);
        CreateBlocks();
        AnimationMethods.Play(spine_character, "idle", true);
        if (SceneManager.GetActiveScene().name == "Map")
        {
            var obj = Instantiate(editor_obj, _transform);
            if (obj != null)
            {
                editor = obj.GetComponent<MapEditor>();
                if (editor != null)
                {
                    editor.Init(this);
                }
            }
        }
        else
        {
            // A zero-duration fade restores full alpha, then the effect is hidden until a clear or
            // fail activates it.
            end_effect.DOFade(1.0f, 0);
            end_effect.gameObject.SetActive(false);
        }
    }

    // Init
    public void Init(MainManager main_manager)
    {
        // Stores the manager that every handler relies on. It also puts the magic-touch glow,
        // result buttons, fail banner and ending texts into their hidden starting state.
        this.main_manager = main_manager;
        magic_touch = false;
        magic_touch_grow.DOKill(false);
        magic_touch_grow.enabled = false;
        magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        txt_move_count.color = Color.white;

        // AddListener appends rather than replaces, so each call to Init adds one more handler to
        // each button.
        btn_magic_touch.onClick.AddListener(OnMagicTouch);
        btn_pause.onClick.AddListener(OnPause);

        // Play
        btn_result_stage.gameObject.SetActive(false);
        btn_result_stage.ResetFade();
        btn_result_next.gameObject.SetActive(false);
        btn_result_next.ResetFade();
        btn_result_replay.gameObject.SetActive(false);
        btn_result_replay.ResetFade();
        btn_result_stage.button.onClick.AddListener(OnResultStage);
        btn_result_next.button.onClick.AddListener(OnResultNext);
        // Both replay buttons share OnResultReplay and pass the screen they belong to.
        // Co_ResultRePlay uses that value to choose its fade-out.
        btn_result_replay.button.onClick.AddListener(()=> { OnResultReplay(CurrentState.CLEAR); });
        btn_failed_stage.gameObject.SetActive(false);
        btn_failed_stage.ResetFade();
        btn_failed_replay.gameObject.SetActive(false);
        btn_failed_replay.ResetFade();
        btn_failed_stage.button.onClick.AddListener(OnResultStage);
        btn_failed_replay.button.onClick.AddListener(() => { OnResultReplay(CurrentState.FAILED); });
        btn_replay.button.onClick.AddListener(OnReplay);
        failed_obj.SetActive(false);

        // Reads the count from main_manager, so it must come after the assignment above.
        SetMagicTouchCount();
        txt_ment.text = string.Empty;
        // The fail banner text follows main_manager.locale. Any language not listed gets the
        // default branch.
        switch (main_manager.locale)
        {
            default:
                txt_failed.text = "No More Moves!";
                break;
            case SystemLanguage.Japanese:
                txt_failed.text = "それ以上動くな！";
                break;
            case SystemLanguage.ChineseSimplified:
                txt_failed.text = "没有更多的动作！";
                break;
            case SystemLanguage.ChineseTraditional:
                txt_failed.text = "沒有更多的動作！";
                break;
            case SystemLanguage.Thai:
                txt_failed.text = "ไม่มีการย้ายเพิ่มเติม!";
                break;
            case SystemLanguage.Korean:
                txt_failed.text = "턴 부족!";
                break;
        }
        // Ending lines start empty and fully transparent. Co_Ending fills them in and fades them
        // up.
        for (int i = 0; i < txt_endings.Length; i++)
        {
            txt_endings[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            txt_endings[i].text = string.Empty;
        }
    }
    public void SetMagicTouchCount()
    {
        // The label is empty when the count is zero or less, and shows the number otherwise. Every
        // call also saves the count under "MAGIC_TOUCH" through ObscuredPrefs.
        txt_magic_touch.text = (main_manager.magic_touch_count > 0) ? main_manager.magic_touch_count.ToString() : string.Empty;
        ObscuredPrefs.SetInt("MAGIC_TOUCH", main_manager.magic_touch_count);
    }
    // Play
    private void OnMagicTouch()
    {
        // Magic touch toggles only during PLAY and only while no animation holds the action lock.
        if (main_manager.state != CurrentState.PLAY) return;
        if (action) return;
        // Cancelling before any tap refunds the charge through IncreaseMagicTouch and removes the
        // dim, the glow and the prompt.
        if (magic_touch)
        {
            SoundManager.it.StopSFX();
            magic_touch = false;
            magic_touch_grow.DOKill(false);
            magic_touch_grow.enabled = false;
            magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            dimmed.enabled = false;
            main_manager.IncreaseMagicTouch();
            txt_ment.text = string.Empty;
            txt_ment.gameObject.SetActive(false);
        }
        else
        {
            // With no charges left, the button opens the shop instead of activating.
            if (main_manager.magic_touch_count <= 0)
            {
                main_manager.shop_manager.OnShow();
            }
            else
            {
                // Starts a looping sound, which the StopSFX on cancel or on the next block tap
                // ends, plus a one-shot.
                SoundManager.it.PlaySFX("sfx_magictouch_loop", true);
                SoundManager.it.PlaySFX("sfx_magictouch", false);
                // The charge is spent when magic touch is switched on, not when a block is tapped,
                // which is why cancelling refunds it.
                main_manager.DecreaseMagicTouch();
                magic_touch_grow.enabled = true;
                magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                // The glow pulses between 0 and full alpha every 0.5 s and loops forever until a
                // DOKill on cancel, tap, SetStage or replay stops it.
                magic_touch_grow.DOFade(1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                magic_touch = true;
                dimmed.enabled = true;
                string phrase = string.Empty;
                switch (main_manager.locale)
                {
                    default:
                        phrase = "MAGIC TOUCH ACTIVE\nTouch the block you want to flip.";
                        break;
                    case SystemLanguage.Japanese:
                        phrase = "マジックタッチアクティブ\nフリップしたいブロックをタップします。";
                        break;
                    case SystemLanguage.ChineseSimplified:
                        phrase = "魔术触摸活跃\n触摸你想要翻转的块。";
                        break;
                    case SystemLanguage.ChineseTraditional:
                        phrase = "魔術觸摸活躍\n觸摸你想要翻轉的塊。";
                        break;
                    case SystemLanguage.Thai:
                        phrase = "Magic touch ใช้งานได้ดี\nแตะบล็อกที่คุณต้องการพลิก";
                        break;
                    case SystemLanguage.Korean:
                        phrase = "매직 터치 활성\n뒤집고 싶은 블록을 터치하세요.";
                        break;
                }
                txt_ment.text = phrase;
                txt_ment.gameObject.SetActive(true);
            }
        }
    }
    public void OnPause()
    {
        // Pause opens during PLAY and on the fail screen, but not while the action lock is held.
        if (main_manager.state == CurrentState.PLAY || main_manager.state == CurrentState.FAILED)
        {
            if (action) return;
            SoundManager.it.PlaySFX("sfx_button_common", false);
            main_manager.pause_manager.OnShow();
        }
    }
    public IEnumerator Co_GoSelect()
    {
        SoundManager.it.InGameBGM();
        // The state becomes SELECT at once, so the result handlers' state checks reject further
        // clicks during the one-second delay.
        main_manager.state = CurrentState.SELECT;
        yield return new WaitForSeconds(1.0f);
        // Both cameras tween to the same Y over 1.5 s with the same easing, which keeps them
        // aligned. The coroutine then waits out the tween.
        main_manager._camera.transform.DOMoveY(main_manager.select_pos.y, 1.5f, false).SetEase(Ease.InCubic);
        main_manager.guide_camera.transform.DOMoveY(main_manager.select_pos.y, 1.5f, false).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(1.5f);
        yield return null;
    }
    public void GoSelect()
    {
        StartCoroutine(Co_GoSelect());
    }
    /// <summary>
    /// Loads stage data by number and resets the board and HUD to that stage's start. It does
    /// nothing when DataManager returns null. It runs for each new stage and again on every next or
    /// replay path, using select_stage_num.
    /// </summary>
    public void SetStage(int stage_num)
    {
        stage_data = DataManager.it.GetStageData(stage_num);
        if (stage_data != null)
        {
            // Once clear_stage_num reaches AD_SHOW_STAGE, every stage load adds one to the ad
            // score, replays included. The result screens compare that score with AD_SHOW_COUNT.
            if (main_manager.clear_stage_num >= State.AD_SHOW_STAGE)
            {
                main_manager.ad_show_score++;
            }
            txt_ment.text = string.Empty;
            txt_ment.gameObject.SetActive(false);
            magic_touch = false;
            magic_touch_grow.DOKill(false);
            magic_touch_grow.enabled = false;
            magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            dimmed.enabled = false;
            txt_stage.text = string.Format("STAGE {0}", stage_num);
            txt_move_count.color = Color.white;
            last_block_sound_index = -1;
            failed_obj.SetActive(false);
            for (int i = 0; i < txt_endings.Length; i++)
            {
                txt_endings[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
                txt_endings[i].text = string.Empty;
            }
            // Zero-duration fades snap these objects back to full alpha after Co_Clear faded them
            // out.
            for (int i = 0; i < fade_clear_objs.Length; i++)
            {
                var img = fade_clear_objs[i].GetComponent<Image>();
                if (img != null)
                {
                    img.DOFade(1.0f, 0.0f);
                }
                var txt = fade_clear_objs[i].GetComponent<Text>();
                if (txt != null)
                {
                    txt.DOFade(1.0f, 0.0f);
                }
            }
            clear = false;
            // Example: with moveCount 5 the label shows "5", and after two counted taps SetMove
            // shows "3".
            current_move = 0;
            max_move = stage_data.moveCount;
            SetMove();
            end_effect.DOFade(1.0f, 0);
            end_effect.gameObject.SetActive(false);

            btn_result_stage.gameObject.SetActive(false);
            btn_result_stage.ResetFade();
            btn_result_next.gameObject.SetActive(false);
            btn_result_next.ResetFade();
            btn_result_replay.gameObject.SetActive(false);
            btn_result_replay.ResetFade();

            btn_failed_stage.gameObject.SetActive(false);
            btn_failed_stage.ResetFade();
            btn_failed_replay.gameObject.SetActive(false);
            btn_failed_replay.ResetFade();

            // The decoded array needs an entry for each of the 25 blocks, read in creation order.
            int[] map_data = DataManager.it.LoadStageData(stage_data.data);
            SetMapData(map_data);
            // MAP_43, MAP_44 and MAP_45 place the block container at x -291, which is 69 units
            // right of the -360 used by every other type. The y stays at -640 in all cases.
            switch ((MapType)stage_data.map_type)
            {
                case MapType.MAP_33:
                    rt_block.localPosition = new Vector3(-360.0f, -640f);
                    break;
                case MapType.MAP_43:
                case MapType.MAP_44:
                case MapType.MAP_45:
                    rt_block.localPosition = new Vector3(-291.0f, -640f);
                    break;
                default:
                    rt_block.localPosition = new Vector3(-360.0f, -640f);
                    break;
            }
            // Removes any hint left from the previous stage. CheckTutorial may show a new one
            // afterwards.
            HideTutorialTouch();
        }
    }
    /// <summary>
    /// Tutorial hints: stages 1 and 19 point at block index 24, and stage 10 at 25. The hint is
    /// shown only while it was not seen yet and when that block exists.
    /// </summary>
    public void CheckTutorial(int stage_num)
    {
        bool is_tutorial = false;
        string tutorial_prefs = string.Empty;
        int tutorial_block_index = -1;

        switch (stage_num)
        {
            case 1:
            case 19:
                tutorial_prefs = string.Format("TUTORIAL_{0}", stage_num);
                // A stored 0, or no key at all, means the hint has not been seen yet.
                is_tutorial = PlayerPrefs.GetInt(tutorial_prefs, 0) == 0;
                tutorial_block_index = 24;
                break;
            case 10:
                tutorial_prefs = string.Format("TUTORIAL_{0}", stage_num);
                is_tutorial = PlayerPrefs.GetInt(tutorial_prefs, 0) == 0;
                tutorial_block_index = 25;
                break;
        }
        
        if (is_tutorial)
        {
            var block = GetBlock(tutorial_block_index);
            if (block != null)
            {
                // Stores the stage number, which is non-zero for all three tutorial stages, so a
                // later visit reads the hint as seen. The key is written only when the target
                // block exists, so a missing block leaves the hint pending.
                PlayerPrefs.SetInt(tutorial_prefs, stage_num);
                ShowTutorialTouch(block.transform.position);
                string phrase = string.Empty;
                switch (main_manager.locale)
                {
                    default:
                        phrase = "Touch this tile";
                        break;
                    case SystemLanguage.Japanese:
                        phrase = "このタイルに触れる";
                        break;
                    case SystemLanguage.ChineseSimplified:
                        phrase = "触摸这个瓷砖";
                        break;
                    case SystemLanguage.ChineseTraditional:
                        phrase = "觸摸這個瓷磚";
                        break;
                    case SystemLanguage.Thai:
                        phrase = "แตะกระเบื้องนี้";
                        break;
                    case SystemLanguage.Korean:
                        phrase = "이 타일을 터치하세요";
                        break;
                }
                txt_ment.text = phrase;
                txt_ment.gameObject.SetActive(true);
            }
        }
    }
    private void SetMove()
    {
        // Shows the moves left. When it reaches 0 with night blocks remaining, CheckClear fails
        // the stage.
        txt_move_count.text = string.Format("{0}", max_move - current_move);
    }
    /// <summary>
    /// The map editor's play-test counts its moves from zero against the target it shows, with no
    /// fail left over from the last one.
    /// </summary>
    public void SetMoveTarget(int move_count)
    {
        // Hides any fail banner or result effect left on screen and turns the counter white again
        // before the new count starts.
        failed_obj.SetActive(false);
        end_effect.gameObject.SetActive(false);
        txt_move_count.color = Color.white;
        current_move = 0;
        max_move = move_count;
        SetMove();
    }
    /// <summary>
    /// Sets every block back to N_NORMAL without any fade, leaving a blank board.
    /// </summary>
    public void ResetBlocks()
    {
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.SetData(BlockType.N_NORMAL);
            }
        }
    }
    private void CreateBlocks()
    {
        // Runs once from Awake. Clearing first means block_list holds only the blocks created
        // here.
        block_list.Clear();
        for (int i = 0; i < 25; i++)
        {
            var obj = Instantiate(block_obj, rt_block);
            if (obj != null)
            {
                var block = obj.GetComponent<Block>();
                if (block != null)
                {
                    obj.SetActive(true);
                    // Block i sits in column i % 5 and row i / 5, spaced State.BLOCK_GAP apart
                    // from (START_X, START_Y), with rows going down. For example, i = 7 is column
                    // 2, row 1.
                    obj.transform.localPosition = new Vector3(State.START_X + ((i % 5) * State.BLOCK_GAP), State.START_Y - ((i / 5) * State.BLOCK_GAP), 0.0f);
                    // Block ids start at 1, so tile i = 0 has id 1; the id names the tile and its
                    // animations.
                    int id = i + 1;
                    // Tutorial and neighbour lookups use this index, a cell of a 7x7 grid whose
                    // border stays empty. For example, i = 7 gives 8 + 2 + BOARD_WIDTH * 1.
                    int index = (8 + (i % 5)) + (State.BOARD_WIDTH * (i / 5));
                    // Every block starts as N_NORMAL until SetMapData assigns the stage's types.
                    block.Init(id, index, this, BlockType.N_NORMAL);
                    block_list.Add(block);
                }
            }
        }
    }
    public void SetMapData(int[] map_data)
    {
        // Assigns map_data[i] to block i in creation order. An array shorter than block_list
        // throws IndexOutOfRangeException.
        for (int i = 0; i < block_list.Count; i++)
        {
            block_list[i].SetData((BlockType)map_data[i]);
            // The editor's board has no stage start to fade it in.
            if (editor != null)
                block_list[i].ShowFade();
        }
    }
    private void Start()
    {
    }
    private void Update()
    {
        // Clicks are ignored while a tap or result animation holds the lock.
        if (action) return;
        // The "Map" scene skips the state and pause checks, so the editor board accepts clicks
        // without a MainManager state.
        if (SceneManager.GetActiveScene().name != "Map")
        {
            if (main_manager.state != CurrentState.PLAY) return;
            if (main_manager.pause_manager.gameObject.activeSelf) return;
        }
        // A single touch also arrives here, through Unity's mouse emulation for touches.
        if (Input.GetMouseButtonDown(0))
        {
            Ray mouse_ray = _camera.ScreenPointToRay(Input.mousePosition);
            float max_distance = 10f;
            // Collects every 2D collider within 10 units along the camera ray, and each Block
            // among the hits is handled.
            RaycastHit2D[] hits = Physics2D.RaycastAll(mouse_ray.origin, mouse_ray.direction, max_distance);
            foreach (RaycastHit2D hit in hits)
            {
                if (hit && hit.collider != null)
                {
                    Block block = hit.collider.GetComponent<Block>();
                    if (block != null)
                    {
                        // In the editor's edit mode a click paints the selected type. In its play
                        // mode, and in the game, a click plays a tap.
                        if (editor != null)
                        {
                            if (!editor.edit_mode)
                            {
                                StartCoroutine(Co_CheckBlockState(block));
                            }
                            else
                            {
                                SetBlock(block);
                            }
                        }
                        else
                        {
                            StartCoroutine(Co_CheckBlockState(block));
                        }
                    }
                }
            }
        }
    }
    public void SetBlock(Block block)
    {
        // Reads editor.select_block_type, so it is only valid while editor is set, as in Update's
        // edit-mode branch.
        block.SetData(editor.select_block_type);
        block.ShowFade();
    }
    public void ShowTutorialTouch(Vector3 pos)
    {
        // Ignored while the marker is already showing, so a second call keeps the first position.
        if (tutorial_touch.gameObject.activeSelf) return;
        tutorial_touch.gameObject.SetActive(true);
        tutorial_touch.transform.position = pos;
        AnimationMethods.Stop(tutorial_touch);
        AnimationMethods.Play(tutorial_touch, "animation", true);
    }
    public void HideTutorialTouch()
    {
        // Also clears txt_ment, so any message there disappears with the marker, including the
        // magic-touch prompt.
        tutorial_touch.gameObject.SetActive(false);
        txt_ment.text = string.Empty;
        txt_ment.gameObject.SetActive(false);
    }
    public void ShowGrow(Vector3 pos)
    {
        // Ignored while a glow is already playing.
        if (grow.gameObject.activeSelf) return;
        grow.gameObject.SetActive(true);
        grow.transform.position = pos;
        // The completion callback hides the glow, which lets the next call play it again.
        GrowPlay("glow", false, (trackEntry) =>
        {
            grow.gameObject.SetActive(false);
        });
    }
    /// <summary>
    /// The Complete handler goes on this clip's track entry, so it runs once, when the glow ends.
    /// </summary>
    private float GrowPlay(string animationName, bool isLoop = false, AnimationState.TrackEntryDelegate callback = null)
    {
        AnimationMethods.Play(grow, animationName, false);
        if (callback != null)
        {
            grow.AnimationState.GetCurrent(0).Complete += callback;
        }
        // Returns the clip's length from State.GetGraphicAnimationDuration, which callers can wait
        // on.
        return State.GetGraphicAnimationDuration(grow, animationName);
    }
    private IEnumerator Co_CheckBlockState(Block block)
    {
        // The lock is taken before the first yield, so Update ignores clicks in the following
        // frames until this tap finishes.
        action = true;
        List<int> play_sound_num = new List<int>();

        // The candidates are sounds 0 to 7 minus the one played last, so two taps in a row never
        // repeat a sound. The first tap of a stage has 8 candidates and later taps have 7.
        for (int i = 0; i < 8; i++)
        {
            if (last_block_sound_index != -1)
            {
                if (i != last_block_sound_index)
                {
                    play_sound_num.Add(i);
                }
            }
            else
            {
                play_sound_num.Add(i);
            }
        }

        // Random.Range with int bounds excludes the upper bound, so rand is always a valid list
        // position.
        int rand = UnityEngine.Random.Range(0, play_sound_num.Count);
        last_block_sound_index = play_sound_num[rand];
        SoundManager.it.StopSFX();
        var sfx = string.Format("block_{0}", play_sound_num[rand]);
        SoundManager.it.PlaySFX(sfx, false);
        // The tapped block always flips and is the only one called with true. The returned
        // duration is replaced by the fixed wait below.
        float duration = block.ChangeState(true);
        // A magic-touch tap flips only this block and costs no move. A normal tap counts a move
        // and spreads the flip to neighbours.
        if (!magic_touch)
        {
            ++current_move;
            SetMove();
            CheckNeighborBlock(block);
        }
        // Magic touch lasts for one tap: the flag, glow and dim end here whichever branch ran.
        magic_touch = false;
        magic_touch_grow.DOKill(false);
        magic_touch_grow.enabled = false;
        magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        dimmed.enabled = false;
        HideTutorialTouch();
        // The wait is a fixed 1.167 s, and the lock stays held until it ends.
        duration = 1.167f;
        yield return new WaitForSeconds(duration);
        // The lock is released before CheckClear so that Co_Clear or Co_Fail can take it again.
        action = false;
        CheckClear();
    }
    private void CheckClear()
    {
        // Counts blocks whose IsDay returns false. A count of zero means the stage is cleared.
        int night_block_count = 0;
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                if (!block.IsDay())
                {
                    night_block_count++;
                }
            }
        }
        if (night_block_count == 0)
        {
            clear = true;
        }
        // Reads stage_data, so it must be set on both the game and editor paths.
        int stage_num = stage_data.stageNum;
        if(clear)
        {
            if(editor != null)
            {
                // In the editor's play mode a clear only calls editor.OnPlay, with no progress,
                // analytics or clear animation.
                if(!editor.edit_mode)
                {
                    editor.OnPlay();
                }
            }
            else
            {
                // Progress advances only on the first clear of a stage numbered above
                // clear_stage_num. Replaying an older stage leaves it unchanged.
                if (stage_num > main_manager.clear_stage_num)
                {
                    main_manager.ClearStage(stage_num);
                    main_manager.stage_manager.SetPage();
                }
                StartCoroutine(Co_Clear());
                // Unity Analytics and Firebase each get one event whose parameter names the stage.
                // For example, stage 12 logs "stage_num_12" = 1.
                Analytics.CustomEvent("stage_clear", new Dictionary<string, object>
                {
                   { string.Format("stage_num_{0}", stage_num), 1 }
                });
                Firebase.Analytics.FirebaseAnalytics.LogEvent("stage_clear", string.Format("stage_num_{0}", stage_num), 1);
            }
        }
        else if (!clear && current_move >= max_move)
        {
            // Failing needs all moves used while night blocks remain. A clear on the final move
            // wins, because clear is tested first.
            Analytics.CustomEvent("stage_failed", new Dictionary<string, object>
            {
                { string.Format("stage_num_{0}", stage_num), 1 }
            });
            Firebase.Analytics.FirebaseAnalytics.LogEvent("stage_failed", string.Format("stage_num_{0}", stage_num), 1);
            StartCoroutine(Co_Fail());
        }
    }
    private IEnumerator Co_Clear()
    {
        SoundManager.it.WinnerBGM();
        // Holds the lock through the whole clear animation, so no tap, pause or replay can start
        // during it.
        action = true;
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.ClearFade();
            }
        }
        for (int i = 0; i < fade_clear_objs.Length; i++)
        {
            var img = fade_clear_objs[i].GetComponent<Image>();
            if (img != null)
            {
                img.DOFade(0.0f, 0.5f);
            }
            var txt = fade_clear_objs[i].GetComponent<Text>();
            if (txt != null)
            {
                txt.DOFade(0.0f, 0.5f);
            }
        }
        // On the final stage the stage label and pause button fade as well. Co_Ending restores
        // them.
        if (stage_data.stageNum == end_stage)
        {
            txt_stage.DOFade(0.0f, 0.5f);
            btn_pause.GetComponent<Image>().DOFade(0.0f, 0.5f);
        }
        yield return new WaitForSeconds(0.5f);
        string animationName = string.Empty;
        Vector3 pos = Vector3.zero;
        // The clip name and height follow the map type, and unlisted types use the 3x3 clip.
        // Heights 121 and 53 differ by 68, the same gap as between the -257 and -325 button rows
        // in ShowClearMenu for the same map types.
        switch ((MapType)stage_data.map_type)
        {
            default:
            case MapType.MAP_33:
                animationName = "clear_3x3";
                pos = new Vector3(0.0f, 121.0f);
                break;
            case MapType.MAP_34:
                animationName = "clear_3x4";
                pos = new Vector3(0.0f, 53.0f);
                break;
            case MapType.MAP_43:
                animationName = "clear_4x3";
                pos = new Vector3(0.0f, 121.0f);
                break;
            case MapType.MAP_44:
                animationName = "clear_4x4";
                pos = new Vector3(0.0f, 53.0f);
                break;
            case MapType.MAP_45:
                animationName = "clear_4x5";
                pos = new Vector3(0.0f, 121.0f);
                break;
            case MapType.MAP_54:
                animationName = "clear_5x4";
                pos = new Vector3(0.0f, 53.0f);
                break;
            case MapType.MAP_55:
                animationName = "clear_5x5";
                pos = new Vector3(0.0f, 121.0f);
                break;
        }
        end_effect.gameObject.SetActive(true);
        end_effect.transform.localPosition = pos;
        // The wait is the clip's length plus 0.5 s.
        float duration = EndEffectPlay(animationName, false, (trackEntry) =>
        {
            grow.gameObject.SetActive(false);
        });
        yield return new WaitForSeconds(duration + 0.5f);
        action = false;
        // The stage list updates before the result buttons appear.
        main_manager.stage_manager.CheckClear();
        ShowClearMenu((MapType)stage_data.map_type);
    }
    private void ShowClearMenu(MapType map_type)
    {
        // The CLEAR state is what lets OnResultStage, OnResultNext and the clear replay button
        // act.
        main_manager.state = CurrentState.CLEAR;
        // MAP_43 and MAP_45 take the default layout, the same as 3x3 and 5x5.
        switch (map_type)
        {
            default:
            case MapType.MAP_33:
            case MapType.MAP_55:
                btn_result_stage.transform.localPosition = new Vector2(0.0f, -257.0f);
                btn_result_next.transform.localPosition = new Vector2(78.0f, -180.0f);
                btn_result_replay.transform.localPosition = new Vector2(-78.0f, -180.0f);
                break;
            case MapType.MAP_34:
            case MapType.MAP_44:
            case MapType.MAP_54:
                btn_result_stage.transform.localPosition = new Vector2(0.0f, -325.0f);
                btn_result_next.transform.localPosition = new Vector2(78.0f, -248.0f);
                btn_result_replay.transform.localPosition = new Vector2(-78.0f, -248.0f);
                break;
        }
        // On end_stage no buttons appear and the ending plays instead.
        if (stage_data.stageNum != end_stage)
        {
            btn_result_stage.gameObject.SetActive(true);
            btn_result_stage.ShowFade();
            btn_result_next.gameObject.SetActive(true);
            btn_result_next.ShowFade();
            btn_result_replay.gameObject.SetActive(true);
            btn_result_replay.ShowFade();
            // Reaching AD_SHOW_COUNT resets the score and schedules ShowPopupAd 0.5 s later.
            // Invoke finds the method by its name, so the string must match the method's name.
            if (main_manager.ad_show_score >= State.AD_SHOW_COUNT)
            {
                main_manager.ad_show_score = 0;
                Invoke("ShowPopupAd", 0.5f);
            }
            // In-game music returns 2 s after the menu appears.
            Invoke("ContinueBGM", 2.0f);
        }
        else
        {
            StartCoroutine(Co_Ending());
        }
    }
    private void ContinueBGM()
    {
        // Called through Invoke by name from the clear and fail menus.
        SoundManager.it.InGameBGM();
    }
    private IEnumerator Co_Ending()
    {
        // Holds the lock through the whole ending: it fades the clear effect, shows the ending
        // lines, plays the character's "fin" clip, then returns to the title.
        action = true;
        yield return new WaitForSeconds(0.5f);
        end_effect.DOFade(0.0f, 0.5f);
        yield return new WaitForSeconds(1.0f);
        SoundManager.it.EndingBGM();
        for (int i = 0; i < txt_endings.Length; i++)
        {
            txt_endings[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            txt_endings[i].text = string.Empty;
        }
        // Each locale writes two lines into txt_endings[0] and [1], so txt_endings needs at least
        // two entries. Any further entries stay empty.
        switch (main_manager.locale)
        {
            default:
                string[] ending_english =
                {
                    "The little girl delighted and went on a trip.",
                    "Thank you for helping the girl travel.",
                };

                for (int i = 0; i < ending_english.Length; i++)
                {
                    txt_endings[i].text = ending_english[i];
                }
                break;
            case SystemLanguage.Japanese:
                string[] ending_japanese =
                {
                    "少女は喜んで旅行に行きました。",
                    "少女の旅行を手伝ってくれてありがとう。",
                };

                for (int i = 0; i < ending_japanese.Length; i++)
                {
                    txt_endings[i].text = ending_japanese[i];
                }
                break;
            case SystemLanguage.ChineseSimplified:
                string[] ending_chinese =
                {
                    "小女孩高兴地去了一趟。",
                    "谢谢你帮助女孩旅行。",
                };

                for (int i = 0; i < ending_chinese.Length; i++)
                {
                    txt_endings[i].text = ending_chinese[i];
                }
                break;
            case SystemLanguage.ChineseTraditional:
                string[] ending_chinese_traditional =
                {
                    "小女孩高興地去了一趟。",
                    "謝謝你幫助女孩旅行。",
                };

                for (int i = 0; i < ending_chinese_traditional.Length; i++)
                {
                    txt_endings[i].text = ending_chinese_traditional[i];
                }
                break;
            case SystemLanguage.Thai:
                string[] ending_thai =
                {
                    "เด็กหญิงตัวน้อยดีใจและไปเที่ยว",
                    "ขอบคุณที่ช่วยให้สาวเดินทาง",
                };

                for (int i = 0; i < ending_thai.Length; i++)
                {
                    txt_endings[i].text = ending_thai[i];
                }
                break;
            case SystemLanguage.Korean:
                string[] ending_korean =
                {
                    "어린 소녀는 기뻐하며 여행을 무사히 떠났어요.",
                    "소녀의 여행을 도와줘서 고마워요.",
                };

                for (int i = 0; i < ending_korean.Length; i++)
                {
                    txt_endings[i].text = ending_korean[i];
                }
                break;
        }
        // Appended tweens run one after another, so each non-empty line fades in over 3 s in turn.
        // With two lines the wait below is 2 × 3 + 1 = 7 s.
        Sequence seq = DOTween.Sequence();
        int count = 0;
        float fade_time = 3.0f;
        for (int i = 0; i < txt_endings.Length; i++)
        {
            if (txt_endings[i].text != string.Empty)
            {
                count++;
                seq.Append(txt_endings[i].DOFade(1.0f, fade_time));
            }
        }
        seq.Play();
        yield return new WaitForSeconds((count * fade_time) + 1.0f);
        for (int i = 0; i < txt_endings.Length; i++)
        {
            txt_endings[i].DOFade(0.0f, 1.0f);
        }
        yield return new WaitForSeconds(1.0f);
        // The character plays "fin" at half speed. The fixed 7.5 s wait covers it, and timeScale
        // is set back to 1 afterwards.
        spine_character.timeScale = 0.5f;
        AnimationMethods.Play(spine_character, "fin", false);
        yield return new WaitForSeconds(7.5f);
        spine_character.DOFade(0.0f, 0.5f);
        yield return new WaitForSeconds(1.0f);
        action = false;
        // Switching to TITLE hides this object and shows the title. The resets that follow leave
        // the character, stage label and pause button visible for the next play.
        main_manager.state = CurrentState.TITLE;
        this.gameObject.SetActive(false);
        main_manager.title_manager.gameObject.SetActive(true);
        main_manager.title_manager.ResetMenu(0f);
        spine_character.timeScale = 1;
        spine_character.DOFade(1.0f, 0.0f);
        AnimationMethods.Play(spine_character, "idle", true);
        txt_stage.DOFade(1.0f, 0.0f);
        btn_pause.GetComponent<Image>().DOFade(1.0f, 0.0f);
        SoundManager.it.InGameBGM();
    }
    private IEnumerator Co_Fail()
    {
        SoundManager.it.FailedBGM();
        // Holds the lock until the fail animation ends and the menu is shown.
        action = true;
        string animationName = "failed";
        Vector3 pos = new Vector3(0.0f, -300.0f);
        end_effect.gameObject.SetActive(true);
        end_effect.transform.localPosition = pos;
        float duration = EndEffectPlay(animationName, false, (trackEntry) =>
        {
            grow.gameObject.SetActive(false);
        });
        // The move counter turns red-pink over 0.67 s. SetStage, SetMoveTarget and Co_ResultRePlay
        // turn it white again.
        txt_move_count.DOColor(new Color(1.0f, 0.23f, 0.49f), 0.67f);
        yield return new WaitForSeconds(duration + 0.5f);
        action = false;
        ShowFailMenu();
    }
    private void ShowFailMenu()
    {
        // The FAILED state lets OnResultStage, OnResultReplay, OnPause and OnReplay's failed
        // branch act.
        main_manager.state = CurrentState.FAILED;
        failed_obj.GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        txt_failed.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        failed_obj.SetActive(true);
        failed_obj.GetComponent<Image>().DOFade(1.0f, 0.5f);
        txt_failed.DOFade(1.0f, 0.5f);
        // DOKill comes first so that repeated fails do not stack loops. The banner then bobs 5
        // units up and back from its current Y without end.
        failed_obj.transform.DOKill(false);
        failed_obj.transform.DOMoveY(failed_obj.transform.position.y + 5f, 0.5f, false).SetLoops(-1, LoopType.Yoyo);
        // The magic-touch glow pulses on the fail screen. Co_ResultRePlay and SetStage stop it.
        magic_touch_grow.enabled = true;
        magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        magic_touch_grow.DOFade(1.0f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
        if (main_manager.ad_show_score >= State.AD_SHOW_COUNT)
        {
            main_manager.ad_show_score = 0;
            Invoke("ShowPopupAd", 0.5f);
        }
        // In-game music returns 3.5 s after the fail menu appears.
        Invoke("ContinueBGM", 3.5f);
    }
    private void ShowPopupAd()
    {
        // Skipped while remove_ad is set.
        if (!main_manager.remove_ad)
        {
            main_manager.ShowGooglePopupAd();
        }
    }
    private float EndEffectPlay(string animationName, bool isLoop = false, AnimationState.TrackEntryDelegate callback = null)
    {
        AnimationMethods.Play(end_effect, animationName, false);
        if (callback != null)
        {
            // The handler is attached to the current entry on track 0, which is the clip just
            // started. The callers' handlers hide grow, and end_effect stays shown until a later
            // fade.
            end_effect.AnimationState.GetCurrent(0).Complete += callback;
        }
        return State.GetGraphicAnimationDuration(end_effect, animationName);
    }
    private void OnResultStage()
    {
        // Works from both the clear and fail screens. Any other state is ignored.
        if (main_manager.state != CurrentState.CLEAR && main_manager.state != CurrentState.FAILED) return;
        SoundManager.it.PlaySFX("sfx_button_common", false);
        GoSelect();
    }
    private void OnResultNext()
    {
        if (main_manager.state != CurrentState.CLEAR) return;
        main_manager.state = CurrentState.PLAY;
        SoundManager.it.PlaySFX("sfx_button_common", false);
        // Advances select_stage_num. If the new number is past GetLastStageNum, the game returns
        // to the select screen instead of loading a stage.
        ++main_manager.select_stage_num;
        int last_stage_num = DataManager.it.GetLastStageNum();
        if (main_manager.select_stage_num > last_stage_num)
        {
            GoSelect();
        }
        else
        {
            // The NEXT state makes the result handlers reject clicks until Co_ResultNext sets
            // PLAY.
            main_manager.state = CurrentState.NEXT;
            ResultNext();
        }
    }
    public void ResultNext()
    {
        StartCoroutine(Co_ResultNext());
    }
    public IEnumerator Co_ResultNext()
    {
        SoundManager.it.InGameBGM();
        // Holds the lock during the 1 s fade-out, the reload, and the 1 s fade-in.
        action = true;
        btn_result_stage.HideFade();
        btn_result_next.HideFade();
        btn_result_replay.HideFade();
        end_effect.DOFade(0, 0.5f);
        yield return new WaitForSeconds(1.0f);
        // Reloads the board at the new number. The blocks were faded out by Co_Clear and fade back
        // in below.
        SetStage(main_manager.select_stage_num);

        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.ShowFade();
            }
        }
        for (int i = 0; i < fade_clear_objs.Length; i++)
        {
            var img = fade_clear_objs[i].GetComponent<Image>();
            if (img != null)
            {
                img.DOFade(1.0f, 0.5f);
            }
            var txt = fade_clear_objs[i].GetComponent<Text>();
            if (txt != null)
            {
                txt.DOFade(1.0f, 0.5f);
            }
        }
        yield return new WaitForSeconds(1.0f);
        main_manager.state = CurrentState.PLAY;
        action = false;
        yield return null;
    }
    private void OnReplay()
    {
        // Ignored during any animation.
        if (action) return;
        SoundManager.it.PlaySFX("sfx_button_common", false);
        // In CLEAR only the click sound plays. In FAILED it behaves like the fail screen's replay
        // button. In PLAY it restarts the stage and counts that as a failure.
        switch (main_manager.state)
        {
            case CurrentState.CLEAR:
                break;
            case CurrentState.FAILED:
                OnResultReplay(main_manager.state);
                break;
            case CurrentState.PLAY:
                // continue_count is clamped to 0..100 and saved under "CONTINUE_COUNT". At 100 it
                // stays 100.
                main_manager.continue_count = Mathf.Clamp(main_manager.continue_count + 1, 0, 100);
                PlayerPrefs.SetInt("CONTINUE_COUNT", main_manager.continue_count);
                // The Play Games achievement advances by one step for each replay.
                GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 1, null);
                int stage_num = stage_data.stageNum;
                Analytics.CustomEvent("stage_failed", new Dictionary<string, object>
                {
                   { string.Format("stage_num_{0}", stage_num), 1 }
                });
                Firebase.Analytics.FirebaseAnalytics.LogEvent("stage_failed", string.Format("stage_num_{0}", stage_num), 1);
                // The REPLAY state keeps further clicks from restarting again until Co_PauseRePlay
                // sets PLAY.
                main_manager.state = CurrentState.REPLAY;
                // Uses the same ad rule as SetStage. Because SetStage adds again when the stage
                // reloads, one mid-play replay past AD_SHOW_STAGE adds 2 to the score.
                if (main_manager.clear_stage_num >= State.AD_SHOW_STAGE)
                {
                    main_manager.ad_show_score++;
                }
                if (main_manager.ad_show_score >= State.AD_SHOW_COUNT)
                {
                    main_manager.ad_show_score = 0;
                    Invoke("ShowPopupAd", 0.5f);
                }
                main_manager.game_manager.PauseRePlay();
                break;
        }
    }
    private void OnResultReplay(CurrentState state)
    {
        // The state check comes first, and REPLAY is set right after, so a second click fails the
        // check.
        if (main_manager.state != CurrentState.CLEAR && main_manager.state != CurrentState.FAILED) return;
        SoundManager.it.InGameBGM();
        // Counted like OnReplay, but without failure analytics or an ad check here. SetStage's ad
        // increment still applies.
        main_manager.continue_count = Mathf.Clamp(main_manager.continue_count + 1, 0, 100);
        PlayerPrefs.SetInt("CONTINUE_COUNT", main_manager.continue_count);
        GooglePlayGames.PlayGamesPlatform.Instance.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 1, null);
        main_manager.state = CurrentState.REPLAY;
        ResultRePlay(state);
    }
    public void ResultRePlay(CurrentState state)
    {
        StartCoroutine(Co_ResultRePlay(state));
    }
    public IEnumerator Co_ResultRePlay(CurrentState state)
    {
        // Stops the glow that ShowFailMenu started.
        magic_touch_grow.DOKill(false);
        magic_touch_grow.enabled = false;
        magic_touch_grow.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        action = true;
        // From the fail screen the blocks are still showing and fade out here, for 1.5 s of
        // waiting in total. From the clear screen, Co_Clear already faded them, and the wait is 1
        // s.
        if (state == CurrentState.FAILED)
        {
            for (int i = 0; i < block_list.Count; i++)
            {
                var block = block_list[i];
                if (block != null)
                {
                    block.ClearFade();
                }
            }
            txt_move_count.DOColor(Color.white, 0.67f);
            end_effect.DOFade(0, 0.5f);
            failed_obj.GetComponent<Image>().DOFade(0.0f, 0.5f);
            txt_failed.DOFade(0.0f, 0.5f);
            yield return new WaitForSeconds(0.5f);
            failed_obj.SetActive(false);
            yield return new WaitForSeconds(1.0f);
        }
        else
        {
            btn_result_stage.HideFade();
            btn_result_next.HideFade();
            btn_result_replay.HideFade();
            end_effect.DOFade(0, 0.5f);
            yield return new WaitForSeconds(1.0f);
        }
        // Reloads the same stage number.
        SetStage(main_manager.select_stage_num);
        // Only the clear path faded fade_clear_objs, so only that path fades them back in.
        if (state == CurrentState.CLEAR)
        {
            for (int i = 0; i < fade_clear_objs.Length; i++)
            {
                var img = fade_clear_objs[i].GetComponent<Image>();
                if (img != null)
                {
                    img.DOFade(1.0f, 0.5f);
                }
                var txt = fade_clear_objs[i].GetComponent<Text>();
                if (txt != null)
                {
                    txt.DOFade(1.0f, 0.5f);
                }
            }
        }
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.ShowFade();
            }
        }
        yield return new WaitForSeconds(1.0f);
        // PLAY and the released lock together re-enable input.
        main_manager.state = CurrentState.PLAY;
        action = false;
        yield return null;
    }
    public void PauseRePlay()
    {
        // Removes the tutorial marker and hint before the board fades.
        HideTutorialTouch();
        StartCoroutine(Co_PauseRePlay());
    }
    public IEnumerator Co_PauseRePlay()
    {
        // Fades out for 1.5 s, reloads, fades in for 1 s, then sets PLAY and releases the lock.
        action = true;

        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.ClearFade();
            }
        }
        yield return new WaitForSeconds(1.5f);
        SetStage(main_manager.select_stage_num);
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null)
            {
                block.ShowFade();
            }
        }
        yield return new WaitForSeconds(1.0f);
        main_manager.state = CurrentState.PLAY;
        action = false;
        yield return null;
    }
    private void CheckNeighborBlock(Block block)
    {
        // Indexes outside 0..max-1 are skipped. In-range cells with no block make GetBlock return
        // null and are passed over, so a ray continues across them until the loop count or the
        // range ends.
        int max = State.BOARD_WIDTH * State.BOARD_HEIGHT;
        // Plain blocks flip the cells at -1, +1, +BOARD_WIDTH and -BOARD_HEIGHT from their own
        // index.
        int[] offsets = { -1, 1, State.BOARD_WIDTH, -State.BOARD_HEIGHT };
        int index = 0;
        var block_type = block.type;
        var block_index = block.index;
        // D_ and N_ variants of a type spread the same way. Only the tapped block's type picks the
        // pattern, and every block reached is flipped whatever its own type.
        switch (block_type)
        {
            case BlockType.D_NORMAL:
            case BlockType.N_NORMAL:
                for (int i = 0; i < offsets.Length; i++)
                {
                    index = block_index + offsets[i];
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
            case BlockType.D_UP:
            case BlockType.D_DOWN:
            case BlockType.N_UP:
            case BlockType.N_DOWN:
                // Vertical rays step BOARD_HEIGHT per cell, subtracting for up and adding for
                // down, for up to BOARD_HEIGHT steps. Going up from index b visits b - H, b - 2H,
                // and so on.
                for (int i = 0; i < State.BOARD_HEIGHT; i++)
                {
                    if (block_type == BlockType.D_UP || block_type == BlockType.N_UP)
                    {
                        index = block_index - (State.BOARD_HEIGHT * (i + 1));
                    }
                    else
                    {
                        index = block_index + (State.BOARD_HEIGHT * (i + 1));
                    }
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
            case BlockType.D_LEFT:
            case BlockType.D_RIGHT:
            case BlockType.N_LEFT:
            case BlockType.N_RIGHT:
                // Horizontal rays step one index at a time, for up to BOARD_WIDTH steps.
                for (int i = 0; i < State.BOARD_WIDTH; i++)
                {
                    if (block_type == BlockType.D_LEFT || block_type == BlockType.N_LEFT)
                    {
                        index = block_index - (i + 1);
                    }
                    else
                    {
                        index = block_index + (i + 1);
                    }
                    if (index < 0 || index >= max) continue;
                    // Skips any cell whose index / BOARD_HEIGHT differs from the tapped block's,
                    // so the ray stays within the row as that division defines it.
                    if (index / State.BOARD_HEIGHT != block_index / State.BOARD_HEIGHT) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
            // Up-down runs both vertical rays from the tapped block, flipping blocks above and
            // below it.
            case BlockType.D_UP_DOWN:
            case BlockType.N_UP_DOWN:
                for (int i = 0; i < State.BOARD_HEIGHT; i++)
                {
                    index = block_index - (State.BOARD_HEIGHT * (i + 1));
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                for (int i = 0; i < State.BOARD_HEIGHT; i++)
                {
                    index = block_index + (State.BOARD_HEIGHT * (i + 1));
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
            // Left-right runs both horizontal rays, each with the same row check.
            case BlockType.D_LEFT_RIGHT:
            case BlockType.N_LEFT_RIGHT:
                for (int i = 0; i < State.BOARD_WIDTH; i++)
                {
                    index = block_index - (i + 1);
                    if (index < 0 || index >= max) continue;
                    if (index / State.BOARD_HEIGHT != block_index / State.BOARD_HEIGHT) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                for (int i = 0; i < State.BOARD_WIDTH; i++)
                {
                    index = block_index + (i + 1);
                    if (index < 0 || index >= max) continue;
                    if (index / State.BOARD_HEIGHT != block_index / State.BOARD_HEIGHT) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
            // Cross runs all four rays: up, down, left and right.
            case BlockType.D_CROSS:
            case BlockType.N_CROSS:
                for (int i = 0; i < State.BOARD_HEIGHT; i++)
                {
                    index = block_index - (State.BOARD_HEIGHT * (i + 1));
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                for (int i = 0; i < State.BOARD_HEIGHT; i++)
                {
                    index = block_index + (State.BOARD_HEIGHT * (i + 1));
                    if (index < 0 || index >= max) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                for (int i = 0; i < State.BOARD_WIDTH; i++)
                {
                    index = block_index - (i + 1);
                    if (index < 0 || index >= max) continue;
                    if (index / State.BOARD_HEIGHT != block_index / State.BOARD_HEIGHT) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                for (int i = 0; i < State.BOARD_WIDTH; i++)
                {
                    index = block_index + (i + 1);
                    if (index < 0 || index >= max) continue;
                    if (index / State.BOARD_HEIGHT != block_index / State.BOARD_HEIGHT) continue;
                    var neighbor = GetBlock(index);
                    if (neighbor != null)
                    {
                        neighbor.ChangeState();
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Linear search on Block.index, which runs 8 to 40 (see CreateBlocks), not the list position.
    /// Returns null when nothing matches.
    /// </summary>
    public Block GetBlock(int index)
    {
        for (int i = 0; i < block_list.Count; i++)
        {
            var block = block_list[i];
            if (block != null && block.index == index)
            {
                return block;
            }
        }
        return null;
    }
}
