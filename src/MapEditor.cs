/*
 * Drives an in-game level editor that builds and edits numbered stages held in
 * DataManager.it.stageDatas. Init wires the palette, board-size, stage-navigation and control
 * buttons and then loads stage 1. Picking a stage rebuilds the board through OnMap and
 * manager.SetMapData, and writes that stage back into the list. OnSave stores the current board,
 * while OnMakeData hands the whole list to SaveStageData. OnPlay toggles edit_mode, and while it
 * is false almost every handler returns at once, so the board is left to the game for a play-test.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditor : MonoBehaviour
{
    /// <summary>
    /// The day and night buttons choose which variant the palette buttons select; blank, normal and
    /// the direction buttons below form the palette that OnSelect highlights in red.
    /// </summary>
    [SerializeField] private Button btn_day;
    [SerializeField] private Button btn_night;
    [SerializeField] private Button btn_blank;
    [SerializeField] private Button btn_normal;

    [SerializeField] private Button btn_left;
    [SerializeField] private Button btn_right;
    [SerializeField] private Button btn_up;
    [SerializeField] private Button btn_down;
    [SerializeField] private Button btn_up_down;
    [SerializeField] private Button btn_left_right;
    [SerializeField] private Button btn_cross;
    [SerializeField] private Button btn_lock;

    /// <summary>
    /// stageText and targetText hold the last accepted stage and target, which the input fields
    /// fall back to when a value below 1 is entered.
    /// </summary>
    [SerializeField] private Text stageText;
    [SerializeField] private Text targetText;
    [SerializeField] private Button btn_stage_left;
    [SerializeField] private Button btn_stage_right;

    [SerializeField] private InputField stage_inputField;
    [SerializeField] private InputField move_inputField;
    [SerializeField] private InputField rand_inputField;

    /// <summary>
    /// The digits give columns then rows of the cells OnMap fills, e.g. btn_34 gives 3 columns by 4
    /// rows.
    /// </summary>
    [SerializeField] private Button btn_33;
    [SerializeField] private Button btn_34;
    [SerializeField] private Button btn_43;
    [SerializeField] private Button btn_44;
    [SerializeField] private Button btn_45;
    [SerializeField] private Button btn_54;
    [SerializeField] private Button btn_55;

    [SerializeField] private Button btn_before;
    [SerializeField] private Button btn_save;
    [SerializeField] private Button btn_next;
    [SerializeField] private Button btn_make_data;
    [SerializeField] private Button btn_rand;
    [SerializeField] private Button btn_play;

    private GameManager manager;

    /// <summary>
    /// Set only through OnSelect in this class, so it always matches the red palette button.
    /// </summary>
    public BlockType select_block_type;

    /// <summary>
    /// While false, each handler returns at its guard except OnPlay; OnBefore and OnNext reach the
    /// guard inside OnStageLeft and OnStageRight.
    /// </summary>
    public bool edit_mode = true;

    /// <summary>
    /// Written by OnMap and read by OnSave, so a save stores the size of the last board built.
    /// </summary>
    private MapType select_map_type;

    /// <summary>
    /// Stays false until the day button is pressed, so palette buttons pick N_ variants at
    /// start-up.
    /// </summary>
    private bool select_day = false;

    private void Awake()
    {
    }

    /// <summary>
    /// Must run before any handler, since OnMap and OnSave use manager.
    /// </summary>
    public void Init(GameManager manager)
    {
        this.manager = manager;

        edit_mode = true;

        // days
        btn_day.onClick.AddListener(() => {

            OnChangeDay(true);

        });

        btn_night.onClick.AddListener(() => {

            OnChangeDay(false);

        });

        // btns

        btn_blank.onClick.AddListener(() => {
            OnSelect(BlockType.NONE);
        });

        btn_normal.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_NORMAL : BlockType.N_NORMAL);
        });

        btn_left.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_LEFT : BlockType.N_LEFT);
        });

        btn_right.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_RIGHT : BlockType.N_RIGHT);
        });

        btn_up.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_UP : BlockType.N_UP);
        });

        btn_down.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_DOWN : BlockType.N_DOWN);
        });

        btn_up_down.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_UP_DOWN : BlockType.N_UP_DOWN);
        });

        btn_left_right.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_LEFT_RIGHT : BlockType.N_LEFT_RIGHT);
        });

        btn_cross.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_CROSS : BlockType.N_CROSS);
        });

        btn_lock.onClick.AddListener(() => {
            OnSelect(IsDay() ? BlockType.D_LOCK : BlockType.N_LOCK);
        });

        // map

        btn_33.onClick.AddListener(() => {
            OnMap(MapType.MAP_33);
        });
        btn_34.onClick.AddListener(() => {
            OnMap(MapType.MAP_34);
        });
        btn_43.onClick.AddListener(() => {
            OnMap(MapType.MAP_43);
        });
        btn_44.onClick.AddListener(() => {
            OnMap(MapType.MAP_44);
        });
        btn_45.onClick.AddListener(() => {
            OnMap(MapType.MAP_45);
        });
        btn_54.onClick.AddListener(() => {
            OnMap(MapType.MAP_54);
        });
        btn_55.onClick.AddListener(() => {
            OnMap(MapType.MAP_55);
        });

        // ctrls

        btn_before.onClick.AddListener(OnBefore);
        btn_save.onClick.AddListener(OnSave);
        btn_next.onClick.AddListener(OnNext);
        btn_make_data.onClick.AddListener(OnMakeData);
        btn_rand.onClick.AddListener(OnRand);
        btn_play.onClick.AddListener(OnPlay);

        // Swapping in a fresh SubmitEvent drops any end-edit listeners already on the field, so
        // only the handler added next runs.
        stage_inputField.onEndEdit = new InputField.SubmitEvent();
        stage_inputField.onEndEdit.AddListener(OnSelectStage);

        move_inputField.onEndEdit = new InputField.SubmitEvent();
        move_inputField.onEndEdit.AddListener(OnMoveTarget);

        rand_inputField.onEndEdit = new InputField.SubmitEvent();
        rand_inputField.onEndEdit.AddListener(OnRand);

        btn_stage_left.onClick.AddListener(OnStageLeft);
        btn_stage_right.onClick.AddListener(OnStageRight);
        // 초기화
        DataManager.it.LoadStageData();
        OnSelectStage(1.ToString());
    }

    /// <summary>
    /// Sets the move target shown on screen. int.Parse throws on empty or non-numeric text, and
    /// values below 1 are ignored and the field shows the target again, so the target stays at
    /// least 1.
    /// </summary>
    private void OnMoveTarget(string target)
    {
        if (!edit_mode)
        {
            return;
        }

        // The target text is reused as the fallback: with "Target : 4" shown, entering 0 puts "4"
        // back in the field.
        if (int.Parse(target) < 1)
        {
            move_inputField.text = targetText.text.Replace("Target : ", string.Empty);
            return;
        }

        targetText.text = string.Format("Target : {0}", target);

        move_inputField.text = target;
    }

    /// <summary>
    /// Handler for rand_inputField's end-edit event; it returns without doing anything whether or
    /// not edit mode is on.
    /// </summary>
    private void OnRand(string arg0)
    {
        if (!edit_mode)
        {
            return;
        }
    }

    private void OnStageLeft()
    {
        if (!edit_mode)
        {
            return;
        }

        // Works from the field text, so a stage typed but not confirmed is still the base; from
        // stage 1 this yields 0, which OnSelectStage rejects and the field shows 1 again.
        int current = int.Parse(stage_inputField.text) - 1;
        OnSelectStage(current.ToString());
    }

    private void OnStageRight()
    {
        if (!edit_mode)
        {
            return;
        }

        int current = int.Parse(stage_inputField.text) + 1;
        OnSelectStage(current.ToString());
    }

    /// <summary>
    /// Called by Init, the stage arrows, the stage field and OnPlay; the value must parse as an int
    /// or int.Parse throws.
    /// </summary>
    public void OnSelectStage(string stage_num)
    {
        if (!edit_mode)
        {
            return;
        }

        // Values below 1 are refused and the field is refilled from stageText, e.g. "Stage 7" puts
        // "7" back.
        if (int.Parse(stage_num) < 1)
        {
            stage_inputField.text = stageText.text.Replace("Stage ", string.Empty);
            return;
        }

        StageData stageData = DataManager.it.GetStageData(int.Parse(stage_num));

        // A stage with no stored data starts with a target of 1 and a 3x3 board, and is not added
        // to the list until OnSave.
        if (stageData == null)
        {
            stageText.text = string.Format("Stage {0}", stage_num);
            stage_inputField.text = stage_num;
            targetText.text = string.Format("Target : {0}", 1);
            move_inputField.text = 1.ToString();

            // 기본 맵 설정
            SetDefaultSaveMapData(MapType.MAP_33);
        }
        else
        {
            stageText.text = string.Format("Stage {0}", stage_num);
            // The field must hold the new stage number before SetSaveMapData, which reads it back
            // as stageNum.
            stage_inputField.text = stage_num;
            targetText.text = string.Format("Target : {0}", stageData.moveCount);
            // Likewise move_inputField must already hold this stage's moveCount, since
            // SetSaveMapData reads it for the entry it writes.
            move_inputField.text = stageData.moveCount.ToString();

            int[] map_data = DataManager.it.LoadStageData(stageData.data);

            SetSaveMapData((MapType)stageData.map_type, map_data);
        }
        
    }

    private void SetDefaultSaveMapData(MapType map_type)
    {
        // 맵 생성
        OnMap(map_type);
    }

    /// <summary>
    /// Builds the stored board and writes the stage straight back into stageDatas with the same
    /// add-or-replace steps as OnSave, but taking the map type passed in rather than
    /// select_map_type.
    /// </summary>
    private void SetSaveMapData(MapType map_type, int[] map_data)
    {
        // 맵 생성
        OnMap(map_type);
        // 맵 보여줌
        manager.SetMapData(map_data);
        // 저장

        string new_stageMap = DataManager.it.MakeStageData(manager.block_list);

        StageData new_stageData = new StageData();
        new_stageData.stageNum = int.Parse(stage_inputField.text);
        new_stageData.moveCount = int.Parse(move_inputField.text);
        new_stageData.map_type = (int)map_type;
        new_stageData.data = new_stageMap;

        // An empty encoding is logged and nothing is written.
        if (new_stageData.data == string.Empty)
        {
            Debug.Log("맵데이터 오류!!!");
            return;
        }

        // -1 is taken to mean the stage number is not in the list yet.
        int stageIndex = DataManager.it.GetStageIndex(new_stageData.stageNum);

        // add
        if (stageIndex == -1)
        {
            DataManager.it.stageDatas.Add(new_stageData);
            // Appending and then sorting keeps stageDatas in ascending stageNum order: saving
            // stage 3 into 1, 2, 5 gives 1, 2, 3, 5.
            DataManager.it.stageDatas.Sort((StageData a, StageData b) => {

                if(a.stageNum < b.stageNum)
                {
                    return -1;
                }
                else if (a.stageNum > b.stageNum)
                {
                    return 1;
                }
                return 0;
            });
        }
        // edit
        else
        {
            DataManager.it.stageDatas[stageIndex] = new_stageData;
        }
    }

    /// <summary>
    /// Also resets the palette selection to the normal block of the chosen variant; blocks already
    /// on the board are not changed.
    /// </summary>
    private void OnChangeDay(bool day = false)
    {
        if (!edit_mode)
        {
            return;
        }

        select_day = day;

        btn_day.GetComponent<Image>().color = Color.white;
        btn_night.GetComponent<Image>().color = Color.white;

        if (select_day)
        {
            btn_day.GetComponent<Image>().color = Color.red;
        }
        else
        {
            btn_night.GetComponent<Image>().color = Color.red;
        }

        OnSelect(IsDay() ? BlockType.D_NORMAL : BlockType.N_NORMAL);
    }

    private bool IsDay()
    {
        return select_day;
    }

    /// <summary>
    /// Whitens every palette button so OnSelect can leave just one red.
    /// </summary>
    private void ResetBlock()
    {
        btn_blank.GetComponent<Image>().color = Color.white;
        btn_normal.GetComponent<Image>().color = Color.white;
        btn_left.GetComponent<Image>().color = Color.white;
        btn_right.GetComponent<Image>().color = Color.white;
        btn_up.GetComponent<Image>().color = Color.white;
        btn_down.GetComponent<Image>().color = Color.white;
        btn_up_down.GetComponent<Image>().color = Color.white;
        btn_left_right.GetComponent<Image>().color = Color.white;
        btn_cross.GetComponent<Image>().color = Color.white;
        btn_lock.GetComponent<Image>().color = Color.white;
    }

    /// <summary>
    /// The red highlight marks the chosen kind. The default branch covers D_NORMAL, N_NORMAL and any
    /// kind not listed, all shown on the plain block button.
    /// </summary>
    private void OnSelect(BlockType type)
    {
        if (!edit_mode)
        {
            return;
        }
        select_block_type = type;

        ResetBlock();

        switch (type)
        {
            case BlockType.NONE:
                btn_blank.GetComponent<Image>().color = Color.red;
                break;
            // Falls through from no case above, since C# allows default anywhere in a switch.
            default:
                btn_normal.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_LEFT:
            case BlockType.N_LEFT:
                btn_left.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_RIGHT:
            case BlockType.N_RIGHT:
                btn_right.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_UP:
            case BlockType.N_UP:
                btn_up.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_DOWN:
            case BlockType.N_DOWN:
                btn_down.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_UP_DOWN:
            case BlockType.N_UP_DOWN:
                btn_up_down.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_LEFT_RIGHT:
            case BlockType.N_LEFT_RIGHT:
                btn_left_right.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_CROSS:
            case BlockType.N_CROSS:
                btn_cross.GetComponent<Image>().color = Color.red;
                break;
            case BlockType.D_LOCK:
            case BlockType.N_LOCK:
                btn_lock.GetComponent<Image>().color = Color.red;
                break;
        }

    }

    /// <summary>
    /// Clears the board and lays a 25-cell, row-major 5x5 array in which the cells holding 11 make
    /// up the named size, and highlights the matching size button.
    /// </summary>
    private void OnMap(MapType type)
    {
        if (!edit_mode)
        {
            return;
        }

        select_map_type = type;

        // Resetting first means a size change drops every block placed on the old board.
        manager.ResetBlocks();

        btn_33.GetComponent<Image>().color = Color.white;
        btn_34.GetComponent<Image>().color = Color.white;
        btn_43.GetComponent<Image>().color = Color.white;
        btn_44.GetComponent<Image>().color = Color.white;
        btn_45.GetComponent<Image>().color = Color.white;
        btn_54.GetComponent<Image>().color = Color.white;
        btn_55.GetComponent<Image>().color = Color.white;

        switch (type)
        {
            case MapType.MAP_33:
                {
                    // Rows 1 to 3 by columns 1 to 3 hold 11; each case below fills a
                    // columns-by-rows block the same way.
                    int[] map_data = {0, 0, 0, 0, 0,
                                        0, 11, 11, 11, 0,
                                        0, 11, 11, 11, 0,
                                        0, 11, 11, 11, 0,
                                        0, 0, 0, 0, 0};

                    btn_33.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
            case MapType.MAP_34:
                {
                    int[] map_data = {0, 0, 0, 0, 0,
                                        0, 11, 11, 11, 0,
                                        0, 11, 11, 11, 0,
                                        0, 11, 11, 11, 0,
                                        0, 11, 11, 11, 0};

                    btn_34.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
            case MapType.MAP_43:
                {
                    int[] map_data = {0, 0, 0, 0, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        0, 0, 0, 0, 0};

                    btn_43.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
            case MapType.MAP_44:
                {
                    int[] map_data = {0, 0, 0, 0, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0};

                    btn_44.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
            case MapType.MAP_45:
                {
                    int[] map_data = {11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0,
                                        11, 11, 11, 11, 0};

                    btn_45.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
            case MapType.MAP_54:
                {
                    int[] map_data = {0, 0, 0, 0, 0,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11};

                    btn_54.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;

            // A MapType not listed here leaves the board reset, no size button red and SetMapData
            // not called.
            case MapType.MAP_55:
                {
                    int[] map_data = {11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11,
                                        11, 11, 11, 11, 11};

                    btn_55.GetComponent<Image>().color = Color.red;

                    manager.SetMapData(map_data);
                }
                break;
        }

    }

    private void OnBefore()
    {
        OnStageLeft();
    }

    /// <summary>
    /// Encodes manager.block_list and adds or replaces the entry for the stage number in the field;
    /// this only changes the in-memory list.
    /// </summary>
    private void OnSave()
    {
        if (!edit_mode)
        {
            return;
        }

        // Uses select_map_type, so the stored size is the last one OnMap built, whether from a
        // button or from loading a stage.
        string new_stageMap = DataManager.it.MakeStageData(manager.block_list);

        StageData new_stageData = new StageData();
        new_stageData.stageNum = int.Parse(stage_inputField.text);
        new_stageData.moveCount = int.Parse(move_inputField.text);
        new_stageData.map_type = (int)select_map_type;
        new_stageData.data = new_stageMap;

        // An empty encoding is logged and the list is left as it was.
        if (new_stageData.data == string.Empty)
        {
            Debug.Log("맵데이터 오류!!!");
            return;
        }

        // Same add-then-sort or replace-in-place steps as SetSaveMapData: a new stage number is
        // appended and the list re-sorted by stageNum.
        int stageIndex = DataManager.it.GetStageIndex(new_stageData.stageNum);

        // add
        if (stageIndex == -1)
        {
            DataManager.it.stageDatas.Add(new_stageData);
            DataManager.it.stageDatas.Sort((StageData a, StageData b) => {

                if (a.stageNum < b.stageNum)
                {
                    return -1;
                }
                else if (a.stageNum > b.stageNum)
                {
                    return 1;
                }
                return 0;
            });
        }
        // edit
        else
        {
            DataManager.it.stageDatas[stageIndex] = new_stageData;
        }
    }

    private void OnNext()
    {
        OnStageRight();
    }

    /// <summary>
    /// Hands the whole stageDatas list to SaveStageData; unsaved board edits are not included
    /// unless OnSave ran first.
    /// </summary>
    private void OnMakeData()
    {
        if (!edit_mode)
        {
            return;
        }

        Debug.Log("OnMakeData File!!!!!");
        DataManager.it.SaveStageData();
    }

    /// <summary>
    /// Handler for btn_rand; it returns without doing anything whether or not edit mode is on.
    /// </summary>
    private void OnRand()
    {
        if (!edit_mode)
        {
            return;
        }
    }

    /// <summary>
    /// Flips edit_mode first so the guards in the handlers reflect the new mode before anything
    /// else runs.
    /// </summary>
    public void OnPlay()
    {
        edit_mode = !edit_mode;

        if(edit_mode)
        {
            btn_play.GetComponent<Image>().color = Color.white;

            // Back in edit mode, reloading the stage rebuilds the board from stageDatas and
            // discards the play-test state; an unsaved new stage comes back as the default 3x3
            // board.
            int current = int.Parse(stage_inputField.text);
            OnSelectStage(current.ToString());
        }
        else
        {
            btn_play.GetComponent<Image>().color = Color.red;

            // The play-test checks its clear against the stage shown here, from an uncleared board.
            manager.stage_data = DataManager.it.GetStageData(int.Parse(stage_inputField.text)) ?? new StageData();
            manager.clear = false;
        }
        // Runs in both branches, so the target shown in move_inputField applies whether entering
        // or leaving play.
        manager.SetMoveTarget(int.Parse(move_inputField.text));
    }
}
