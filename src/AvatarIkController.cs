/*
 * Switches hand IK rigs and held objects on and off according to a demo mode, and aims the arm
 * poles from motion data. ChangeDemoMode stores the mode, enables one combination of IK rigs and
 * hand objects per mode, and resets the rotation of each IK object's parent. Avatar.Rotation reads
 * demoMode to decide which arm it holds at identity, then calls RotateIkPoleArm.
 */
using DitzelGames.FastIK;
using System.Collections.Generic;
using UnityEngine;
using MoxiEnum;

public class AvatarIkController : MonoBehaviour {

    [Header("Right Hand")]
    public FastIKFabric rightHandIk;
    public GameObject leftHandObject;
    public Transform rightArmPole;

    [Header("Left Hand")]
    public FastIKFabric leftHandIk;
    public GameObject rightHandObject;
    public Transform leftArmPole;

    public enum DemoMode
    {
        General,
        Baseball_R,
        Baseball_L,
    }

    /// <summary>
    /// Starts as General, the first enum value, unless ChangeDemoMode runs before Start.
    /// </summary>
    public DemoMode demoMode { get; private set; }

    void Start()
    {
        // Applies the stored mode so the active objects in the scene match it on start.
        ChangeDemoMode(demoMode);
    }

    void Update()
    {
        
    }

    public void RotateIkPoleArm(Dictionary<MoxiPosition, Quaternion> motionData)
    {
        // Each pole takes its arm's rotation relative to the chest, from the converted data that
        // Avatar passes in.
        leftArmPole.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.LeftArm]);
        rightArmPole.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.RightArm]);
    }

    public void ChangeDemoMode(DemoMode mode)
    {
        demoMode = mode;
        switch (demoMode)
        {
            case DemoMode.General:
                this.rightHandIk.gameObject.SetActive(false);
                this.leftHandIk.gameObject.SetActive(false);
                this.leftHandObject.SetActive(false);
                this.rightHandObject.SetActive(false);
                break;
            // Baseball_R enables the left-hand IK and rightHandObject, and Avatar.Rotation holds
            // the left arm at identity in this mode; Baseball_L mirrors both choices.
            case DemoMode.Baseball_R:
                this.rightHandIk.gameObject.SetActive(false);
                this.leftHandIk.gameObject.SetActive(true);
                this.leftHandObject.SetActive(false);
                this.rightHandObject.SetActive(true);
                break;
            case DemoMode.Baseball_L:
                this.rightHandIk.gameObject.SetActive(true);
                this.leftHandIk.gameObject.SetActive(false);
                this.leftHandObject.SetActive(true);
                this.rightHandObject.SetActive(false);
                break;
        }
        // Both parents are reset on every switch, whichever mode is chosen.
        this.rightHandIk.transform.parent.localRotation = Quaternion.identity;
        this.leftHandIk.transform.parent.localRotation = Quaternion.identity;
    }
}
