/*
 * Lets the mouse spin the avatar on this GameObject about its vertical axis and snap it back. A
 * left press whose ray hits this object's rigidbody starts a drag. While dragging, each frame's
 * horizontal mouse movement becomes yaw through Avatar.RotateAvatar, and releasing the button
 * anywhere ends the drag. A right click on the object calls Avatar.ResetAvatar.
 */
using UnityEngine;

public class AvatarController : MonoBehaviour {

    private Avatar avatar;

    // Rotate Avatar
    bool isRotateAvatar = false;

    Vector3 prePosition;

    void Start()
    {
        avatar = GetComponent<Avatar>();
    }

    void Update()
    {
        // Rotate Avatar By Mouse
        RaycastHit hit;
        if (Input.GetMouseButtonDown(0))
        {
            // The hit must be on a rigidbody attached to this GameObject; clicks on other
            // colliders are ignored.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit) && hit.rigidbody != null)
            {
                if (hit.rigidbody.gameObject == this.gameObject)
                {
                    OnRotateAvatarBegin();
                }
            }
        }

        // Also runs in the frame of the press, where it only records the starting mouse position.
        if (isRotateAvatar)
        {
            OnRotateAvatar();
        }

        if (Input.GetMouseButtonUp(0))
        {
            OnRotateAvatarEnd();
        }

        // Reset Avatar By Mouse
        RaycastHit hit2;
        if (Input.GetMouseButtonDown(1))
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit2))
            {
                if (hit2.rigidbody != null)
                {
                    if (hit2.rigidbody.gameObject == this.gameObject)
                    {
                        OnClickMouseButton();
                    }
                }
            }
        }
    }


    public void OnRotateAvatarBegin()
    {
        isRotateAvatar = true;
        // Zero marks that no previous mouse sample exists yet.
        prePosition = Vector3.zero;
    }

    public void OnRotateAvatar()
    {
        Vector3 mousePosition = Input.mousePosition;

        // The first sample after a begin only records the position, so the first delta is not
        // measured from the screen origin.
        if (prePosition == Vector3.zero) {
            prePosition = mousePosition;
            return;
        }

        // Moving right turns the avatar the opposite way: from x 100 to 110, y is -10, so it yaws
        // -10 degrees.
        float y = -(mousePosition - prePosition).x;

        prePosition = mousePosition;

        avatar.RotateAvatar(y);
    }

    public void OnRotateAvatarEnd()
    {
        isRotateAvatar = false;
    }

    public void OnClickMouseButton()
    {
        avatar.ResetAvatar();
    }

}
