/*
 * Poses a rigged character by writing local rotations onto its bone transforms from a map of
 * per-segment rotations. It can also turn, reset and recolour the whole object. Rotation first
 * converts the incoming map against CurrentPose and the avatar mapping through
 * MotionDataConverter. It then sets chest and hip, sets each limb from its own and its parent
 * segment's rotation, and blends the abdomen. RotationExtra handles optional segments, and the IK
 * controller updates its arm poles last. The demo mode read from AvatarIkController decides
 * whether an arm is held at identity.
 */
using System.Collections.Generic;
using UnityEngine;
using MoxiEnum;

public class Avatar : MonoBehaviour {

    public const string ResourcePath = "Prefab/Avatar";

    public Material color;

    public Transform chest;

    public Transform leftForearm;

    public Transform leftArm;

    public Transform rightForearm;

    public Transform rightArm;

    public Transform head;

    public Transform leftShoulder;
    public Transform rightShoulder;
    public Transform leftWrist;
    public Transform rightWrist;

    public Transform hip;

    public Transform leftCalf;

    public Transform leftThigh;

    public Transform rightCalf;

    public Transform rightThigh;

    public Transform leftFoot;
    public Transform rightFoot;

    public Transform abdomen;

    /// <summary>
    /// Initial pose the incoming data is converted against on each Rotation call; only ChangePose
    /// sets it, so it keeps its default value until then.
    /// </summary>
    public InitialPose CurrentPose { get; private set; }

    /// <summary>
    /// Looked up on the same GameObject in Start; when it is absent, Rotation drives both arms from
    /// motion data and skips the pole update.
    /// </summary>
    private AvatarIkController ikController;

    private void Start()
    {
        // The Inspector material is applied once at start, replacing every matching slot material
        // in the child renderers.
        if (color != null) {
            ChangeMainColor(color);
        }

        ikController = GetComponent<AvatarIkController>();
    }

    /// <summary>
    /// Adds y degrees of yaw about the local Y axis on top of the current rotation, so repeated
    /// calls add up.
    /// </summary>
    public void RotateAvatar(float y)
    {
        transform.Rotate(new Vector3(0, y, 0));
    }

    /// <summary>
    /// Zeroing the local Euler angles undoes all earlier RotateAvatar calls at once.
    /// </summary>
    public void ResetAvatar()
    {
        transform.localEulerAngles = Vector3.zero;
    }

    /// <summary>
    /// The map must hold every MoxiPosition key read here and in RotationExtra, because the
    /// dictionary indexer throws on a missing key.
    /// </summary>
    public void Rotation(Dictionary<MoxiPosition, Quaternion> motionDataOrigin)
    {
        Dictionary<MoxiPosition, Quaternion> motionData = MotionDataConverter.ChangeInitialPose(motionDataOrigin, CurrentPose, true);

        motionData = MotionDataConverter.MappingToAvatar(motionData);

        // Chest gets its full converted rotation for now, because the abdomen blend below reads it
        // before it is rewritten relative to the abdomen.
        chest.localRotation = motionData[MoxiPosition.Chest];

        // In Baseball_R the left arm and forearm are held at identity instead of following motion
        // data; Baseball_L does the same for the right side.
        if (ikController == null || ikController.demoMode != AvatarIkController.DemoMode.Baseball_R)
        {
            // Each limb is set through MotionDataConverter.ToRelativeQ with its parent segment's
            // rotation first and its own second, along the chain chest, arm, forearm.
            leftArm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.LeftArm]);
            leftForearm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.LeftArm], motionData[MoxiPosition.LeftForearm]);
        }
        else {
            leftArm.localRotation = Quaternion.identity;
            leftForearm.localRotation = Quaternion.identity;
        }

        if (ikController == null || ikController.demoMode != AvatarIkController.DemoMode.Baseball_L)
        {
            rightArm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.RightArm]);
            rightForearm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.RightArm], motionData[MoxiPosition.RightForearm]);
        }
        else {
            rightArm.localRotation = Quaternion.identity;
            rightForearm.localRotation = Quaternion.identity;
        }

        hip.localRotation = motionData[MoxiPosition.Hip];

        // Legs follow the chain hip, thigh, calf in the same way.
        leftThigh.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Hip], motionData[MoxiPosition.LeftThigh]);
        leftCalf.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.LeftThigh], motionData[MoxiPosition.LeftCalf]);

        rightThigh.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Hip], motionData[MoxiPosition.RightThigh]);
        rightCalf.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.RightThigh], motionData[MoxiPosition.RightCalf]);

        Quaternion from = chest.localRotation;
        Quaternion to = hip.localRotation;
        // The abdomen takes the rotation halfway between chest and hip; with the chest yawed 40
        // degrees and the hip at identity, the abdomen sits at 20 degrees.
        abdomen.localRotation = Quaternion.Slerp(from, to, 0.5f);

        // Chest is now re-expressed against the abdomen, so its rotation ends up split across the
        // two bones.
        chest.localRotation = MotionDataConverter.ToRelativeQ(abdomen.localRotation, motionData[MoxiPosition.Chest]);

        // Runs after the arms are set, so where shoulder data exists it replaces the arm rotations
        // computed above.
        RotationExtra(motionData);

        // Poles are aimed from the same converted data after the bones are posed.
        ikController?.RotateIkPoleArm(motionData);
    }

    private void RotationExtra(Dictionary<MoxiPosition, Quaternion> motionData)
    {

        // An identity rotation marks a segment with no data: the bone is reset to identity and its
        // children keep their earlier parent.
        if (motionData[MoxiPosition.Head] != Quaternion.identity) {
            head.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.Head]);
        } else {
            head.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.LeftShoulder] != Quaternion.identity) {
            leftShoulder.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.LeftShoulder]);
            // With shoulder data, the arm is measured against the shoulder rather than the chest.
            leftArm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.LeftShoulder], motionData[MoxiPosition.LeftArm]);
        } else {
            leftShoulder.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.RightShoulder] != Quaternion.identity) {
            rightShoulder.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.Chest], motionData[MoxiPosition.RightShoulder]);
            rightArm.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.RightShoulder], motionData[MoxiPosition.RightArm]);
        } else {
            rightShoulder.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.LeftWrist] != Quaternion.identity) {
            // Wrists are measured against forearms, and feet against calves.
            leftWrist.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.LeftForearm], motionData[MoxiPosition.LeftWrist]);
        } else {
            leftWrist.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.RightWrist] != Quaternion.identity) {
            rightWrist.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.RightForearm], motionData[MoxiPosition.RightWrist]);
        } else {
            rightWrist.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.LeftFoot] != Quaternion.identity) {
            leftFoot.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.LeftCalf], motionData[MoxiPosition.LeftFoot]);
        } else {
            leftFoot.localRotation = Quaternion.identity;
        }

        if (motionData[MoxiPosition.RightFoot] != Quaternion.identity) {
            rightFoot.localRotation = MotionDataConverter.ToRelativeQ(motionData[MoxiPosition.RightCalf], motionData[MoxiPosition.RightFoot]);
        } else {
            rightFoot.localRotation = Quaternion.identity;
        }

    }

    public void ChangePose(InitialPose InitialPose)
    {
        CurrentPose = InitialPose;
    }

    public void ChangeMainColor(Material color)
    {
        // Only active child renderers are found, since GetComponentsInChildren skips inactive ones
        // by default.
        MeshRenderer[] meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer meshRenderer in meshRenderers) 
        {
            // The array from materials is a copy, so replacements are made in it and assigned back
            // below; without that assignment the renderer does not change.
            Material[] materials = meshRenderer.materials;
            for (int i = 0; i < meshRenderer.materials.Length; i++) 
            {
                // Slots are matched by a substring of the material name, so other materials on the
                // same renderer are left as they are.
                if (meshRenderer.materials[i].name.Contains("basew Slot #1") || meshRenderer.materials[i].name.Contains("transparent basew Slot #1"))
                {
                    materials[i] = color;
                }
            }

            meshRenderer.materials = materials;
        }
    }

    /// <summary>
    /// Forwards to the IK controller, which stores the mode that Rotation reads on its next call.
    /// </summary>
    public void ChangeDemoMode(AvatarIkController.DemoMode mode)
    {
        ikController.ChangeDemoMode(mode);
    }
}
