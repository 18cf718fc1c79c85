using UnityEngine;

/// <summary>
/// Tells a horizontal drag: IsSwiping is true in the frame the mouse comes up far enough to one side
/// of where it went down.
/// </summary>
public class SwipeManager : MonoBehaviour
{
    public enum SwipeDirection
    {
        Left,
        Right
    }

    static SwipeManager _instance;

    // 스와이프로 인정하는 최소 거리 (픽셀)
    const float MIN_SWIPE_DISTANCE = 100f;

    Vector3 down_position;

    /// <summary>
    /// Created on first access and kept across scene loads.
    /// </summary>
    public static SwipeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject singleton_obj = new GameObject();
                singleton_obj.name = "(Singleton)SwipeManager";

                DontDestroyOnLoad(singleton_obj);
                _instance = singleton_obj.AddComponent<SwipeManager>();
            }
            return _instance;
        }
    }

    public bool IsSwiping(SwipeDirection direction)
    {
        if (Input.GetMouseButtonDown(0))
        {
            down_position = Input.mousePosition;
        }

        if (!Input.GetMouseButtonUp(0))
        {
            return false;
        }

        float dx = Input.mousePosition.x - down_position.x;
        float dy = Input.mousePosition.y - down_position.y;

        if (Mathf.Abs(dx) < MIN_SWIPE_DISTANCE || Mathf.Abs(dx) < Mathf.Abs(dy))
        {
            return false;
        }

        return direction == SwipeDirection.Right ? dx > 0 : dx < 0;
    }
}
