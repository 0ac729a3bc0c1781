/*
 * Leans a robot into a push. Awake records the rest rotation, tilt axis and peak angle of the
 * body, upper arms and forearms. Pose sets each bone from its rest rotation, so repeated calls
 * never accumulate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    public sealed class UmbraRobotPush : MonoBehaviour
    {
        private readonly List<Transform> bones = new();
        private readonly List<Quaternion> rest = new();
        private readonly List<Vector3> axes = new();
        private readonly List<float> angles = new();
        private Transform chassis;
        private Vector3 chassisRest;

        private void Awake()
        {
            foreach (Transform part in GetComponentsInChildren<Transform>())
            {
                if (part.name == "Chassis")
                {
                    chassis = part;
                    chassisRest = part.localPosition;
                }
                float angle = part.name == "Body" && part.parent.name == "Chassis" ? -18 :
                    part.name.StartsWith("UpperArm_") ? 55 : part.name.StartsWith("Forearm_") ? -25 : 0;
                // Robots named RobotWear_07 leave their left-side bones out of the pose.
                if (angle == 0 || transform.name.StartsWith("RobotWear_07") && part.name.EndsWith("_L")) continue;
                bones.Add(part);
                rest.Add(part.localRotation);
                axes.Add(part.InverseTransformDirection(transform.right).normalized);
                angles.Add(angle);
            }
        }

        public void Pose(float progress)
        {
            // The pose rises over progress 0–0.25, holds at 1 until 0.65 and falls to 0 at 1;
            // progress 0.8 gives about 0.61. The chassis slides back by up to 0.08 along the
            // robot's forward axis.
            float pose = Mathf.SmoothStep(0, 1, progress / .25f) *
                (1 - Mathf.SmoothStep(0, 1, (progress - .65f) / .35f));
            for (int i = 0; i < bones.Count; i++)
                bones[i].localRotation = rest[i] * Quaternion.AngleAxis(angles[i] * pose, axes[i]);
            if (chassis != null) chassis.localPosition = chassisRest +
                chassis.parent.InverseTransformVector(-transform.forward * (.08f * pose));
        }
    }
}
