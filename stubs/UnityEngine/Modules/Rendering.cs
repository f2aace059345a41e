// Stand-in for UnityEngine.Rendering's Volume and VolumeProfile and URP's ColorLookup: post-processing settings kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour
    {
        private VolumeProfile volumeProfile;

        public VolumeProfile profile
        {
            get => volumeProfile ??= ScriptableObject.CreateInstance<VolumeProfile>();
            set => volumeProfile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                // The is test also matches subclasses of T; Unity's TryGet matches only the exact
                // type.
                if (c is T t)
                {
                    component = t;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    public class VolumeParameter<T>
    {
        protected T m_Value;

        public VolumeParameter(T value) => m_Value = value;

        public virtual T value
        {
            get => m_Value;
            set => m_Value = value;
        }
    }

    public class TextureParameter : VolumeParameter<Texture>
    {
        public TextureParameter(Texture value) : base(value)
        {
        }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public readonly float min;
        public readonly float max;

        public ClampedFloatParameter(float value, float min, float max) : base(value)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => m_Value;
            set => m_Value = Mathf.Clamp(value, min, max);
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorLookup : VolumeComponent
    {
        public TextureParameter texture = new TextureParameter(null);
        public ClampedFloatParameter contribution = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
