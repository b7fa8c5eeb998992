// Stand-in for the Unity engine: volumes, their profiles, overrides and parameters
// (UnityEngine.Rendering). They keep their values; nothing blends them into a rendered image.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        private VolumeProfile m_InternalProfile;

        public VolumeProfile sharedProfile;

        /// <summary>This volume's own copy of sharedProfile, made on first read as in Unity; edits to it leave the shared asset alone.</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_InternalProfile is null)
                {
                    m_InternalProfile = sharedProfile ? (VolumeProfile)sharedProfile.MemberwiseCopy() : ScriptableObject.CreateInstance<VolumeProfile>();
                    m_InternalProfile.name = sharedProfile ? sharedProfile.name + " (Instance)" : "Profile (Instance)";
                }
                return m_InternalProfile;
            }
            set => m_InternalProfile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();

        /// <summary>Adds an override of type T, as a scene set-up does where the asset would hold it.</summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Exists(c => c.GetType() == typeof(T))) throw new InvalidOperationException("Component already exists in the volume");
            var component = CreateInstance<T>();
            component.name = typeof(T).Name;
            if (overrides) component.SetAllOverridesTo(true);
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent candidate in components)
                if (candidate.GetType() == typeof(T)) { component = (T)candidate; return true; }
            component = null;
            return false;
        }

        internal override Object MemberwiseCopy()
        {
            var copy = (VolumeProfile)base.MemberwiseCopy();
            copy.components = components.ConvertAll(c => (VolumeComponent)c.MemberwiseCopy());
            return copy;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        private IEnumerable<FieldInfo> ParameterFields()
        {
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(VolumeParameter).IsAssignableFrom(field.FieldType)) yield return field;
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (FieldInfo field in ParameterFields())
                if (field.GetValue(this) is VolumeParameter parameter) parameter.overrideState = state;
        }

        // A copy gets its own parameters, so editing it leaves the original alone.
        internal override Object MemberwiseCopy()
        {
            var copy = (VolumeComponent)base.MemberwiseCopy();
            foreach (FieldInfo field in ParameterFields())
                if (field.GetValue(this) is VolumeParameter parameter) field.SetValue(copy, parameter.Clone());
            return copy;
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState { get; set; }
        internal VolumeParameter Clone() => (VolumeParameter)MemberwiseClone();
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter(T value, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }

        public virtual T value { get => m_Value; set => m_Value = value; }

        /// <summary>Sets the value and marks it overridden.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public override string ToString() => $"{value} ({(overrideState ? "overridden" : "not overridden")})";
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(Mathf.Max(value, min), overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(Mathf.Clamp(value, min, max), overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class Vector3Parameter : VolumeParameter<Vector3>
    {
        public Vector3Parameter(Vector3 value, bool overrideState = false) : base(value, overrideState) { }
    }
}
