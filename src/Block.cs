/*
 * Drives one board tile that holds a BlockType in either a day (D_) or night (N_) variant and
 * plays matching Spine clips on its body and its arrow overlay. Init and SetData assign the type,
 * reset both skeletons to idle clips and deactivate the object for NONE. ChangeState flips the
 * variant, plays a turn clip whose completion callback from Play restores the idle clip, and runs
 * the arrow through ShowEffect in parallel. The fade methods tween the alpha of both graphics with
 * DOTween.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;

public class Block : MonoBehaviour
{
    /// <summary>
    /// Receives ShowGrow requests when ChangeState is called with select set.
    /// </summary>
    GameManager manager;

    [SerializeField]
    public int id;
    [SerializeField]
    public int index;
    [SerializeField]
    SkeletonGraphic _animation;
    [SerializeField]
    SkeletonGraphic arrow;

    public BlockType type;
    /// <summary>
    /// While true, ChangeState leaves the type and clips untouched; Init resets it to false.
    /// </summary>
    public bool pinned;

    /// <summary>
    /// Idle clips are chosen from the new type before the object is shown, and a NONE type leaves
    /// it inactive. Unlike SetData, alpha is not reset here.
    /// </summary>
    public void Init(int id, int index, GameManager manager, BlockType type)
    {
        name = string.Format("block_{0}", id);
        this.id = id;
        this.index = index;
        this.manager = manager;
        this.type = type;
        pinned = false;

        SetIdle();
        SetArrowIdle();
        
        if (type == BlockType.NONE)
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
    }

    /// <summary>
    /// Both branches also zero the alpha of body and arrow, so a non-NONE tile stays invisible
    /// until ShowFade runs; HideFade does nothing for NONE, which deactivation already hides.
    /// </summary>
    public void SetData(BlockType type)
    {
        this.type = type;
        SetIdle();
        SetArrowIdle();

        if (type == BlockType.NONE)
        {
            gameObject.SetActive(false);
            HideFade();
        }
        else
        {
            gameObject.SetActive(true);
            HideFade();
        }
    }

    /// <summary>
    /// Toggles the tile between its day and night variant and returns the turn clip's length for
    /// callers to wait on.
    /// </summary>
    public float ChangeState(bool select = false)
    {
        float duration = 0.0f;

        // A pinned or inactive tile does not turn; neither the type nor any clip changes, and a
        // fixed wait is returned instead of a clip length.
        if (pinned || !gameObject.activeSelf)
            return 1.167f;
        // The type flips first, so IsDay below sees the new variant: D_LEFT with id 2 becomes
        // N_LEFT, IsDay is false, and turn_day_2 plays.
        ChangeType();
        string ani = string.Empty;

        if (IsDay() == false)
            ani = string.Format("turn_day_{0}", id);
        else
            ani = string.Format("turn_night_{0}", id);
        // The completion callback swaps in the idle clip for the new type once the turn ends.
        duration = Play(ani, false, trackEntry =>
        {
            SetIdle();
        });

        if (select)
            manager.ShowGrow(transform.position);
        // The arrow overlay runs alongside the turn on its own timing.
        StartCoroutine(ShowEffect(duration));
        return duration;
    }

    public bool IsDay()
    {
        // NONE counts as day; any value not listed here falls through as night.
        bool day = false;
        switch(type)
        {
            case BlockType.NONE:
            case BlockType.D_NORMAL:
            case BlockType.D_LEFT:
            case BlockType.D_RIGHT:
            case BlockType.D_UP:
            case BlockType.D_DOWN:
            case BlockType.D_UP_DOWN:
            case BlockType.D_LEFT_RIGHT:
            case BlockType.D_CROSS:
            case BlockType.D_LOCK:
                day = true;
                break;
            case BlockType.N_NORMAL:
            case BlockType.N_LEFT:
            case BlockType.N_RIGHT:
            case BlockType.N_UP:
            case BlockType.N_DOWN:
            case BlockType.N_UP_DOWN:
            case BlockType.N_LEFT_RIGHT:
            case BlockType.N_CROSS:
            case BlockType.N_LOCK:
                day = false;
                break;
        }
        return day;
    }

    /// <summary>
    /// Swaps the D_ and N_ variants of the same shape; NONE and any unlisted value are left
    /// unchanged.
    /// </summary>
    void ChangeType()
    {
        switch (type)
        {
            case BlockType.D_NORMAL:
                type = BlockType.N_NORMAL;
                break;
            case BlockType.N_NORMAL:
                type = BlockType.D_NORMAL;
                break;
            case BlockType.D_LEFT:
                type = BlockType.N_LEFT;
                break;
            case BlockType.N_LEFT:
                type = BlockType.D_LEFT;
                break;
            case BlockType.D_RIGHT:
                type = BlockType.N_RIGHT;
                break;
            case BlockType.N_RIGHT:
                type = BlockType.D_RIGHT;
                break;
            case BlockType.D_UP:
                type = BlockType.N_UP;
                break;
            case BlockType.N_UP:
                type = BlockType.D_UP;
                break;
            case BlockType.D_DOWN:
                type = BlockType.N_DOWN;
                break;
            case BlockType.N_DOWN:
                type = BlockType.D_DOWN;
                break;
            case BlockType.D_UP_DOWN:
                type = BlockType.N_UP_DOWN;
                break;
            case BlockType.N_UP_DOWN:
                type = BlockType.D_UP_DOWN;
                break;
            case BlockType.D_LEFT_RIGHT:
                type = BlockType.N_LEFT_RIGHT;
                break;
            case BlockType.N_LEFT_RIGHT:
                type = BlockType.D_LEFT_RIGHT;
                break;
            case BlockType.D_CROSS:
                type = BlockType.N_CROSS;
                break;
            case BlockType.N_CROSS:
                type = BlockType.D_CROSS;
                break;
            case BlockType.D_LOCK:
                type = BlockType.N_LOCK;
                break;
            case BlockType.N_LOCK:
                type = BlockType.D_LOCK;
                break;
        }
    }

    /// <summary>
    /// Starts the arrow clip for the current type, then at half the turn length switches to its
    /// appear clip; for a 1.0-second turn that is at 0.5 seconds.
    /// </summary>
    IEnumerator ShowEffect(float duration)
    {
        SetArrow();
        yield return new WaitForSeconds(duration / 2.0f);
        SetArrowAppear();
        yield return null;
    }
    
    /// <summary>
    /// Picks day_idle_{id} or night_idle_{id} from the current type, e.g. a night tile with id 4
    /// plays night_idle_4.
    /// </summary>
    void SetIdle()
    {
        string ani = string.Empty;

        if (IsDay() == true)
            ani = string.Format("day_idle_{0}", id);
        else
            ani = string.Format("night_idle_{0}", id);
        AnimationMethods.Play(_animation, ani);
    }

    /// <summary>
    /// Arrow clip named from the current type; NORMAL, LOCK and NONE have no arrow, so the arrow
    /// object is hidden instead. Unlike SetArrowIdle it does not reactivate the arrow.
    /// </summary>
    void SetArrow()
    {
        string ani = string.Empty;

        switch (type)
        {
            case BlockType.D_LEFT:
                ani = "arrow_day_left";
                break;
            case BlockType.D_RIGHT:
                ani = "arrow_day_right";
                break;
            case BlockType.D_UP:
                ani = "arrow_day_top";
                break;
            case BlockType.D_DOWN:
                ani = "arrow_day_bottom";
                break;
            case BlockType.D_UP_DOWN:
                ani = "arrow_day_hstraight";
                break;
            case BlockType.D_LEFT_RIGHT:
                ani = "arrow_day_straight";
                break;
            case BlockType.D_CROSS:
                ani = "arrow_day_cross";
                break;
            case BlockType.N_LEFT:
                ani = "arrow_night_left";
                break;
            case BlockType.N_RIGHT:
                ani = "arrow_night_right";
                break;
            case BlockType.N_UP:
                ani = "arrow_night_top";
                break;
            case BlockType.N_DOWN:
                ani = "arrow_night_bottom";
                break;
            case BlockType.N_UP_DOWN:
                ani = "arrow_night_hstraight";
                break;
            case BlockType.N_LEFT_RIGHT:
                ani = "arrow_night_straight" ;
                break;
            case BlockType.N_CROSS:
                ani = "arrow_night_cross";
                break;
        }
        if (ani != string.Empty)
            AnimationMethods.Play(arrow, ani);
        else
            arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Maps each D_ type to a night appear clip and each N_ type to a day one; shapes without an
    /// arrow hide it.
    /// </summary>
    void SetArrowAppear()
    {
        string ani = string.Empty;

        switch (type)
        {
            case BlockType.D_LEFT:
                ani = "arrow_night_left_appear";
                break;
            case BlockType.D_RIGHT:
                ani = "arrow_night_right_appear";
                break;
            case BlockType.D_UP:
                ani = "arrow_night_top_appear";
                break;
            case BlockType.D_DOWN:
                ani = "arrow_night_bottom_appear";
                break;
            case BlockType.D_UP_DOWN:
                ani = "arrow_night_hstraight_appear";
                break;
            case BlockType.D_LEFT_RIGHT:
                ani = "arrow_night_straight_appear";
                break;
            case BlockType.D_CROSS:
                ani = "arrow_night_cross_appear";
                break;
            case BlockType.N_LEFT:
                ani = "arrow_day_left_appear";
                break;
            case BlockType.N_RIGHT:
                ani = "arrow_day_right_appear";
                break;
            case BlockType.N_UP:
                ani = "arrow_day_top_appear";
                break;
            case BlockType.N_DOWN:
                ani = "arrow_day_bottom_appear";
                break;
            case BlockType.N_UP_DOWN:
                ani = "arrow_day_hstraight_appear";
                break;
            case BlockType.N_LEFT_RIGHT:
                ani = "arrow_day_straight_appear";
                break;
            case BlockType.N_CROSS:
                ani = "arrow_day_cross_appear";
                break;
        }
        if (ani != string.Empty)
            AnimationMethods.Play(arrow, ani);
        else
            arrow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the same opposite-phase naming as SetArrowAppear with idle clips, and is the only arrow
    /// method that turns the arrow object back on, which Init and SetData depend on after a NONE or
    /// arrowless type.
    /// </summary>
    void SetArrowIdle()
    {
        string ani = string.Empty;

        switch (type)
        {
            case BlockType.D_LEFT:
                ani = "arrow_night_left_idle";
                break;
            case BlockType.D_RIGHT:
                ani = "arrow_night_right_idle";
                break;
            case BlockType.D_UP:
                ani = "arrow_night_top_idle";
                break;
            case BlockType.D_DOWN:
                ani = "arrow_night_bottom_idle";
                break;
            case BlockType.D_UP_DOWN:
                ani = "arrow_night_hstraight_idle";
                break;
            case BlockType.D_LEFT_RIGHT:
                ani = "arrow_night_straight_idle";
                break;
            case BlockType.D_CROSS:
                ani = "arrow_night_cross_idle";
                break;
            case BlockType.N_LEFT:
                ani = "arrow_day_left_idle";
                break;
            case BlockType.N_RIGHT:
                ani = "arrow_day_right_idle";
                break;
            case BlockType.N_UP:
                ani = "arrow_day_top_idle";
                break;
            case BlockType.N_DOWN:
                ani = "arrow_day_bottom_idle";
                break;
            case BlockType.N_UP_DOWN:
                ani = "arrow_day_hstraight_idle";
                break;
            case BlockType.N_LEFT_RIGHT:
                ani = "arrow_day_straight_idle";
                break;
            case BlockType.N_CROSS:
                ani = "arrow_day_cross_idle";
                break;
        }
        if (ani != string.Empty)
        {
            arrow.gameObject.SetActive(true);
            AnimationMethods.Play(arrow, ani);
        }           
        else
            arrow.gameObject.SetActive(false);
    }
    // Hide the block at once
    public void HideFade()
    {
        // NONE tiles are skipped; a zero-length tween sets alpha immediately.
        if (type != BlockType.NONE)
        {
            _animation.DOFade(0.0f, 0.0f);
            arrow.DOFade(0.0f, 0.0f);
        }      
    }
    // Fade the block out gradually
    public void ClearFade()
    {
        if (type != BlockType.NONE)
        {
            // Both tweens run for one second; NONE tiles are skipped.
            _animation.DOFade(0.0f, 1.0f);
            arrow.DOFade(0.0f, 1.0f);
        }
    }
    // Show the block gradually
    public void ShowFade()
    {
        if (type != BlockType.NONE)
        {         
            _animation.DOFade(1.0f, 1.0f);
            arrow.DOFade(1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Complete is subscribed on this clip's track entry, so it runs once, when this clip ends.
    /// </summary>
    float Play(string animationName, bool isLoop = false, Spine.AnimationState.TrackEntryDelegate callback = null)
    {
        AnimationMethods.Play(_animation, animationName);
        if (callback != null)
            _animation.AnimationState.GetCurrent(0).Complete += callback;
        // The returned length is what ChangeState hands back and what ShowEffect halves.
        return State.GetGraphicAnimationDuration(_animation, animationName);
    }
}
