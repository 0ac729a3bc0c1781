/*
 * Coroutine that plays a robot's 3.8-second overheat: the robot shakes, two sounds play, the body
 * slumps and its eyes and lights fade out. It captures the rest pose and each renderer's property
 * block up front, then writes modified blocks every frame. The finally block restores the pose and
 * blocks when the loop ends or the enumerator is disposed. The eye fade renders the body's base
 * texture through a mask shader into a runtime render texture, which the body renderer then uses.
 */
using System.Collections;
using UnityEngine;

namespace Umbra
{
    public static class UmbraRobotOverheat
    {
        public static IEnumerator Play(Transform robot)
        {
            Vector3 origin = robot.position;
            Quaternion rotation = robot.rotation;
            Transform body = null;
            foreach (Transform part in robot.GetComponentsInChildren<Transform>())
                if (part.name == "Body" && part.parent.name == "Chassis") body = part;
            Quaternion bodyRest = body != null ? body.localRotation : Quaternion.identity;
            // The tilt axis is the robot's right expressed in the body's own space, so rotating
            // localRotation about it tips the body about the robot's side-to-side axis.
            Vector3 bodyAxis = body != null ? body.InverseTransformDirection(robot.right) : Vector3.right;
            var renderers = robot.GetComponentsInChildren<Renderer>();
            // original keeps each renderer's starting block for the restore; emissive is a copy
            // that is edited every frame.
            var original = new MaterialPropertyBlock[renderers.Length];
            var emissive = new MaterialPropertyBlock[renderers.Length];
            Material eyeMask = null;
            RenderTexture eyes = null;
            Texture eyeBase = null;
            int bodyIndex = -1;
            for (int i = 0; i < renderers.Length; i++)
            {
                original[i] = new MaterialPropertyBlock();
                emissive[i] = new MaterialPropertyBlock();
                renderers[i].GetPropertyBlock(original[i]);
                renderers[i].GetPropertyBlock(emissive[i]);
                Material material = renderers[i].sharedMaterial;
                // Only body-material renderers get the eye effect, and only if the shader loads.
                // With several matches, the last one wins and the earlier texture and material are
                // freed.
                if (material == null || !(material.name.StartsWith("Robot_Body") || material.name == "Body")) continue;
                Shader shader = Resources.Load<Shader>("UmbraRobotEyeShutdown");
                if (shader == null) continue;
                bodyIndex = i;
                if (eyes != null) { eyes.Release(); Object.Destroy(eyes); Object.Destroy(eyeMask); }
                eyeBase = material.GetTexture("_BaseMap");
                eyeMask = new Material(shader);
                // The mask is the body's emission map, so the shader works on the parts that glow.
                eyeMask.SetTexture("_Mask", material.GetTexture("_EmissionMap"));
                eyes = new RenderTexture(eyeBase.width, eyeBase.height, 0) { name = "Robot eye shutdown" };
            }
            try
            {
                float previousOff = -1;
                bool shakeSound = false, shutdownSound = false;
                for (float time = 0; time < 3.8f; time += Time.deltaTime)
                {
                    if (!shakeSound && time >= 0.5f) { shakeSound = true; UmbraAudio.Play("first_polomka"); }
                    if (!shutdownSound && time >= 2.05f) { shutdownSound = true; UmbraAudio.Play("second_polomka"); }
                    // Shake ramps in from 0.5 s to full strength at 2.0 s, holds, then drops to
                    // zero after 2.15 s. off stays 0 until 2.05 s, because SmoothStep clamps, and
                    // reaches 1 at 2.27 s.
                    float shake = time < 0.5f || time > 2.15f ? 0 : Mathf.SmoothStep(0, 1, (time - 0.5f) / 1.5f);
                    float off = Mathf.SmoothStep(0, 1, (time - 2.05f) / 0.22f);
                    robot.position = origin + rotation * new Vector3(Mathf.Sin(time * 91) * 0.025f * shake, 0,
                        Mathf.Sin(time * 73) * 0.009f * shake);
                    robot.rotation = rotation * Quaternion.Euler(0,
                        Mathf.Sin(time * 65) * 3 * shake, Mathf.Sin(time * 85) * 2 * shake);
                    if (body != null) body.localRotation = bodyRest * Quaternion.AngleAxis(-12 * off, bodyAxis);
                    // The blit reruns only when off changes: once at the start, then during the
                    // fade.
                    if (eyeMask != null && off != previousOff)
                    {
                        eyeMask.SetFloat("_Off", off);
                        Graphics.Blit(eyeBase, eyes, eyeMask);
                        previousOff = off;
                    }
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        Material material = renderers[i].sharedMaterial;
                        if (material == null) continue;
                        if (material.HasProperty("_EmissionColor"))
                            emissive[i].SetColor("_EmissionColor", material.GetColor("_EmissionColor") * (1 - off));
                        if (i == bodyIndex) emissive[i].SetTexture("_BaseMap", eyes);
                        if (material.name.StartsWith("Robot_AntennaLight") || material.name == "AntennaLight")
                            emissive[i].SetColor("_BaseColor", Color.Lerp(material.color, new Color(.16f, .19f, .21f), off));
                        renderers[i].SetPropertyBlock(emissive[i]);
                    }
                    yield return null;
                }
            }
            finally
            {
                // The null checks cover a robot or renderers destroyed mid-animation.
                if (robot != null) robot.SetPositionAndRotation(origin, rotation);
                if (body != null) body.localRotation = bodyRest;
                for (int i = 0; i < renderers.Length; i++)
                    if (renderers[i] != null) renderers[i].SetPropertyBlock(original[i]);
                if (eyes != null) { eyes.Release(); Object.Destroy(eyes); }
                if (eyeMask != null) Object.Destroy(eyeMask);
            }
        }
    }
}
