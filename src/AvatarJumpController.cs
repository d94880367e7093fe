/*
 * Gives this rigidbody an upward velocity whenever the tracked root point rises while the body
 * touches the object named Plane. Each physics step, Jump estimates the root's vertical speed from
 * its change since the previous step. The collision callbacks keep isOnGround matched to that
 * contact.
 */
using UnityEngine;

public class AvatarJumpController : MonoBehaviour {
    public Transform rootPoint;
    private Rigidbody rig;

    private float preRootY;

    private bool isOnGround = false;

    private void Start()
    {
        rig = GetComponent<Rigidbody>();

        preRootY = rootPoint.position.y;
    }

    private void FixedUpdate()
    {
        Jump();

        // key for test
        if (Input.GetKeyDown(KeyCode.A)) {
            rig.velocity = new Vector3(0, 1f, 0);
        }
    }

    private void Jump()
    {
        float deltaTime = Time.fixedDeltaTime;
        // Speed is the height change per fixed step; a rise of 0.02 over a 0.02 s step gives 1
        // unit per second.
        float vel = (rootPoint.position.y - preRootY) / deltaTime;

        if (vel / deltaTime > 0 && isOnGround) {
            rig.velocity = new Vector3(0, vel, 0);
        }

        // Stored on every step, even when no velocity is set, so each estimate covers exactly one
        // step.
        preRootY = rootPoint.position.y;
    }

    private void OnCollisionStay(Collision collision)
    {
        // Ground is recognised by GameObject name, so renaming the plane stops all jumps.
        if (collision.gameObject.name == "Plane") {
            isOnGround = true;
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        if (collision.gameObject.name == "Plane") {
            isOnGround = false;
        }
    }
}
