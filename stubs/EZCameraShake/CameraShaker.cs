// Stand-in for EZ Camera Shake: shakes move the shaker's transform around its rest pose, fading in and out, then settle back.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        private static CameraShaker instance;
        private readonly List<CameraShakeInstance> shakes = new List<CameraShakeInstance>();
        private Vector3 restPosition;
        private Vector3 restRotation;

        public static CameraShaker Instance => instance != null ? instance : instance = FindObjectOfType<CameraShaker>();

        private void Awake() => instance = this;

        public CameraShakeInstance Shake(CameraShakeInstance shake)
        {
            if (shakes.Count == 0)
            {
                restPosition = transform.localPosition;
                restRotation = transform.localEulerAngles;
            }
            shakes.Add(shake);
            return shake;
        }

        private void Update()
        {
            if (shakes.Count == 0) return;
            Vector3 position = Vector3.zero;
            Vector3 rotation = Vector3.zero;
            foreach (CameraShakeInstance shake in shakes)
            {
                Vector3 offset = shake.Advance(Time.deltaTime);
                position += Vector3.Scale(offset, shake.PositionInfluence);
                rotation += Vector3.Scale(offset, shake.RotationInfluence);
            }
            shakes.RemoveAll(s => s.Finished);
            transform.localPosition = restPosition + position;
            transform.localEulerAngles = restRotation + rotation;
        }
    }

    public class CameraShakeInstance
    {
        public Vector3 PositionInfluence;
        public Vector3 RotationInfluence;
        private readonly float magnitude;
        private readonly float roughness;
        private readonly float fadeInTime;
        private readonly float fadeOutTime;
        private float time;

        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            this.magnitude = magnitude;
            this.roughness = roughness;
            this.fadeInTime = fadeInTime;
            this.fadeOutTime = fadeOutTime;
        }

        internal bool Finished => time >= fadeInTime + fadeOutTime;

        // A smooth deterministic wobble (roughness = wobbles per second) scaled by the fade envelope; zero once finished.
        internal Vector3 Advance(float dt)
        {
            time += dt;
            if (Finished) return Vector3.zero;
            float envelope = time < fadeInTime ? time / fadeInTime : 1f - (time - fadeInTime) / fadeOutTime;
            double phase = 2 * Math.PI * roughness * time;
            // The wobble is three sine waves with fixed phase offsets, so every shake with the
            // same settings moves the same way; EZ Camera Shake takes its offsets from Perlin
            // noise.
            return new Vector3((float)Math.Sin(phase), (float)Math.Sin(phase * 1.3 + 1.7), (float)Math.Sin(phase * 0.7 + 4.1)) * (magnitude * envelope);
        }
    }
}
