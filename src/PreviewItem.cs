/*
 * Draws one cell of a stage preview from a BlockType. SetImage stores the type, picks the day or
 * night background through IsDay, hides the background for NONE, and then chooses, mirrors or
 * rotates an arrow overlay for that type. IsDay reads only the stored field, so SetImage has to
 * assign it before the sprite choice, as it does.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class PreviewItem : MonoBehaviour
{
    [SerializeField]
    private int id;

    [SerializeField]
    private Image block_img;

    [SerializeField]
    private Sprite night_sprite;

    [SerializeField]
    private Sprite day_sprite;

    [SerializeField]
    private Image arrow_img;

    /// <summary>
    /// Indexed by position: 0 to 2 are the day single, double and cross arrows, and 3 to 5 are the
    /// night ones, so the array needs at least six entries. The single arrow points right in its
    /// unturned pose, and the double arrow lies horizontally.
    /// </summary>
    [SerializeField]
    private Sprite[] _arrow_sprites;

    private BlockType block_type;

    /// <summary>
    /// The block image, arrow scale and arrow rotation are set again on each call, so a reused cell
    /// keeps nothing from its previous type.
    /// </summary>
    public void SetImage(BlockType block_type)
    {
        this.block_type = block_type;

        block_img.sprite = IsDay() ? day_sprite : night_sprite;

        // NONE hides the background image, yet the day sprite is still assigned above because
        // IsDay treats NONE as day.
        if(block_type == BlockType.NONE)
        {
            block_img.enabled = false;
        }
        else
        {
            block_img.enabled = true;
        }

        arrow_img.transform.localScale = Vector3.one;
        arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

        // Types not listed here, such as D_LOCK and N_LOCK, leave the arrow's enabled flag and
        // sprite as the previous call set them; only its scale and rotation were reset above.
        switch (block_type)
        {
            case BlockType.NONE:
            case BlockType.D_NORMAL:
            case BlockType.N_NORMAL:
                arrow_img.enabled = false;
                break;
            case BlockType.D_LEFT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[0];
                // A negative x scale mirrors the right-pointing sprite, so left reuses the same
                // arrow.
                arrow_img.transform.localScale = new Vector3(-1f, 1f, 1f);
                break;

            case BlockType.D_RIGHT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[0];
                break;

            case BlockType.D_UP:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[0];
                // A positive z rotation turns counterclockwise, so 90 degrees makes the right
                // arrow point up and -90 makes it point down.
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                break;

            case BlockType.D_DOWN:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[0];
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                break;

            case BlockType.D_UP_DOWN:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[1];
                // The double arrow is horizontal as drawn: up-down turns it 90 degrees, while
                // left-right uses it unturned.
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                break;

            case BlockType.D_LEFT_RIGHT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[1];
                break;

            case BlockType.D_CROSS:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[2];
                break;

            // Night cases repeat the day layout with the sprite index shifted by three; for
            // example, D_LEFT uses 0 and N_LEFT uses 3.
            case BlockType.N_LEFT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[3];
                arrow_img.transform.localScale = new Vector3(-1f, 1f, 1f);
                break;

            case BlockType.N_RIGHT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[3];
                break;

            case BlockType.N_UP:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[3];
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                break;

            case BlockType.N_DOWN:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[3];
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
                break;

            case BlockType.N_UP_DOWN:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[4];
                arrow_img.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                break;

            case BlockType.N_LEFT_RIGHT:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[4];
                break;

            case BlockType.N_CROSS:
                arrow_img.enabled = true;
                arrow_img.sprite = _arrow_sprites[5];
                break;
        }
    }

    /// <summary>
    /// NONE counts as day; any value not listed falls through to false, which shows the night
    /// sprite.
    /// </summary>
    public bool IsDay()
    {
        bool is_day = false;

        switch (block_type)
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
                is_day = true;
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
                is_day = false;
                break;
        }

        return is_day;
    }
}
