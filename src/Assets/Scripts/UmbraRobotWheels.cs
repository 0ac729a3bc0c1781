/*
 * Spins the wheel parts to match distance travelled. Awake records each wheel's rest rotation and
 * axle, and SetDistance sets rotations from rest, so it expects the total distance, not a step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Umbra
{
    public sealed class UmbraRobotWheels : MonoBehaviour
    {
        private readonly List<Transform> wheels = new();
        private readonly List<Quaternion> rest = new();
        private readonly List<Vector3> axes = new();
        private float radius = .1f;
        public float Distance { get; private set; }

        private void Awake()
        {
            foreach (Transform wheel in GetComponentsInChildren<Transform>())
            {
                if (!wheel.name.StartsWith("Wheel_")) continue;
                wheels.Add(wheel); rest.Add(wheel.localRotation);
                axes.Add(wheel.InverseTransformDirection(-transform.right).normalized);
                // The radius is the wheel pivot's height above the robot origin minus 0.012, at
                // least 0.01. The last wheel found sets it.
                radius = Mathf.Max(.01f, Vector3.Dot(wheel.position - transform.position, transform.up) - .012f);
            }
        }

        public void SetDistance(float distance)
        {
            Distance = distance;
            // The angle is arc length over radius: a distance of 0.5 at radius 0.1 gives 5 rad,
            // about 286°.
            float angle = distance / radius * Mathf.Rad2Deg;
            for (int i = 0; i < wheels.Count; i++)
                wheels[i].localRotation = rest[i] * Quaternion.AngleAxis(angle, axes[i]);
        }
    }
}
