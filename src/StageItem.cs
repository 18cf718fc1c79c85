/*
 * Builds one stage button. Init stores the manager and data, labels the button and wires its click
 * to StageManager.OnGamePlay. It then shifts the preview by map type, fills the preview cells and
 * sets the clear and lock state, which CheckClear can refresh later.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageItem : MonoBehaviour
{
    [SerializeField]
    private Text txt_stage_num;
    [SerializeField]
    public Button button;

    private StageManager stage_manager;
    private StageData stage_data;

    [SerializeField]
    public Image img_clear;

    [SerializeField]
    private GameObject dimmed;

    [SerializeField]
    private RectTransform preview_transform;

    [SerializeField]
    private PreviewItem[] preview_array;

    private int stage_num = 1;

    public void Init(StageManager stage_manager, StageData stage_data)
    {
        this.stage_manager = stage_manager;
        this.stage_data = stage_data;

        stage_num = stage_data.stageNum;
        txt_stage_num.text = string.Format("{0}", stage_num);

        // The lambda reads the stage_num field when clicked, not when it was added.
        button.onClick.AddListener(() => { this.stage_manager.OnGamePlay(stage_num); });

        // Reset first so a map type without a case stays centred; offsets are 14 units.
        preview_transform.localPosition = Vector2.zero;
        switch((MapType)stage_data.map_type)
        {
            case MapType.MAP_34:
            case MapType.MAP_54:
                preview_transform.localPosition = new Vector2(0f, 14f);
                break;
            case MapType.MAP_43:
            case MapType.MAP_45:
                preview_transform.localPosition = new Vector2(14f, 0f);
                break;
            case MapType.MAP_44:
                preview_transform.localPosition = new Vector2(14f, 14f);
                break;
        }

        SetPreView();

        CheckClear();
    }

    public void CheckClear()
    {
        // With clear_stage_num 3, stages 1 to 3 show the clear mark, stage 4 is playable without
        // it, and stage 5 onward is disabled and dimmed.
        if(stage_data.stageNum <= stage_manager.main_manager.clear_stage_num)
        {
            img_clear.enabled = true;
        }
        else
        {
            img_clear.enabled = false;
        }

        if(stage_data.stageNum <= stage_manager.main_manager.clear_stage_num + 1)
        {
            button.enabled = true;
            dimmed.SetActive(false);
        }
        else
        {
            button.enabled = false;
            dimmed.SetActive(true);
        }
    }

    public void SetPreView()
    {
        int[] data = DataManager.it.LoadStageData(stage_data.data);

        // Each decoded value becomes a BlockType for one preview cell, so preview_array needs at
        // least as many cells as data has values.
        for(int i = 0; i < data.Length; i++)
        {
            preview_array[i].SetImage((BlockType)data[i]);
        }
    }
}
