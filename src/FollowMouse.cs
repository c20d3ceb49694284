using UnityEngine;

/// <summary>
/// The hand pointer: it follows the mouse and shows only while Active and not ForceHide.
/// </summary>
public class FollowMouse : MonoBehaviour
{
    public bool Active;
    public bool ForceHide;

    private void Update()
    {
        transform.position = Input.mousePosition;
        GetComponent<SpriteRenderer>().enabled = Active && !ForceHide;
    }
}
