/*
 * Keeps the robot visible to this camera. Every LateUpdate it rescans the scene for solid
 * renderers and switches any whose bounds lie between the camera and points around the robot's
 * head to shadows-only. Renderers that no longer block go back to the mode recorded when they were
 * hidden. The late execution order lets this run after other LateUpdates have moved things.
 * OnDisable puts every hidden renderer back, and nothing happens until Initialize sets the robot
 * and camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Umbra
{
    [RequireComponent(typeof(Camera)), DefaultExecutionOrder(10000)]
    public sealed class UmbraRobotVisibility : MonoBehaviour
    {
        private Transform robot;
        private Camera view;
        /// <summary>
        /// Maps each renderer this component hid to its own shadow mode, recorded the first time it
        /// was hidden.
        /// </summary>
        private readonly Dictionary<Renderer, ShadowCastingMode> hidden = new();
        private readonly HashSet<Renderer> blocked = new();
        private readonly List<Renderer> restore = new();
        private readonly List<Renderer> candidates = new();
        public int HiddenCount => hidden.Count;

        public void Initialize(Transform target)
        {
            robot = target; view = GetComponent<Camera>();
        }

        private void LateUpdate()
        {
            RefreshVisibility();
        }

        public void RefreshCandidates()
        {
            candidates.Clear();
            foreach (Renderer renderer in Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None))
            {
                if (!(renderer is MeshRenderer || renderer is SkinnedMeshRenderer) || !renderer.enabled || !renderer.gameObject.activeInHierarchy) continue;
                if (renderer.transform.IsChildOf(robot) || renderer.GetComponent<UmbraLunarGround>() != null ||
                    renderer is TrailRenderer || renderer.bounds.size.y < .15f) continue;
                if ((view.cullingMask & (1 << renderer.gameObject.layer)) == 0) continue;
                candidates.Add(renderer);
            }
        }

        public bool BlocksRobot(Renderer renderer)
        {
            if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy) return false;
            // Five samples sit around a point 0.62 above the robot's origin, spread along world up
            // and the camera's right, so partial cover still counts.
            Vector3 head = robot.position + Vector3.up * .62f;
            Vector3[] targets =
            {
                head, head + Vector3.up * .25f, head + Vector3.down * .2f,
                head + view.transform.right * .18f, head - view.transform.right * .18f
            };
            foreach (Vector3 target in targets)
            {
                Vector3 screen = view.WorldToScreenPoint(target);
                if (screen.z <= 0) continue;
                Ray ray = view.ScreenPointToRay(screen);
                float targetDistance = Vector3.Dot(target - ray.origin, ray.direction);
                // The test uses axis-aligned bounds, and a hit must be at least 0.08 nearer than
                // the target along the ray.
                if (renderer.bounds.IntersectRay(ray, out float rayDistance) && rayDistance < targetDistance - .08f)
                    return true;
            }
            return false;
        }

        public void RefreshVisibility(bool rescan = true)
        {
            if (robot == null || view == null) return;
            if (rescan) RefreshCandidates();

            blocked.Clear();
            foreach (Renderer renderer in candidates)
            {
                // Renderers that are already shadows-only but were not hidden here are left alone,
                // so their own mode is never tracked or changed.
                if (renderer == null || !hidden.ContainsKey(renderer) && renderer.shadowCastingMode == ShadowCastingMode.ShadowsOnly) continue;
                if (!BlocksRobot(renderer)) continue;
                blocked.Add(renderer);
                if (!hidden.ContainsKey(renderer)) hidden.Add(renderer, renderer.shadowCastingMode);
                renderer.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
            }

            // Restores go through a separate list because hidden can't be changed while it is
            // being enumerated; destroyed renderers are dropped too.
            restore.Clear();
            foreach (KeyValuePair<Renderer, ShadowCastingMode> pair in hidden)
                if (pair.Key == null || !blocked.Contains(pair.Key)) restore.Add(pair.Key);
            foreach (Renderer renderer in restore)
            {
                if (renderer != null) renderer.shadowCastingMode = hidden[renderer];
                hidden.Remove(renderer);
            }
        }

        private void OnDisable()
        {
            foreach (KeyValuePair<Renderer, ShadowCastingMode> pair in hidden)
                if (pair.Key != null) pair.Key.shadowCastingMode = pair.Value;
            hidden.Clear();
        }
    }
}
