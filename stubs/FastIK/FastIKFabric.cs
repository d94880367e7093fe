// Stands in for the FastIK asset's DitzelGames.FastIK.FastIKFabric, an inverse-kinematics
// component: only the type, which the avatar names; it moves no bones.
using UnityEngine;

namespace DitzelGames.FastIK
{
    public class FastIKFabric : MonoBehaviour
    {
    }
}
