// Stand-in for UnityEngine.Rendering's volumes and the HDRP overrides and water surface that the
// scripts set: they hold the values; nothing is rendered.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            // Duplicates are appended in this stub, while Unity's VolumeProfile.Add throws when a
            // component of that type is already present.
            T component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : Object
    {
    }

    public class VolumeParameter<T>
    {
        public T value;

        /// <summary>
        /// overrideState is dropped in this stub; Unity's VolumeParameter stores it in its
        /// overrideState field.
        /// </summary>
        public VolumeParameter(T value, bool overrideState)
        {
            this.value = value;
        }

        public static explicit operator T(VolumeParameter<T> parameter) => parameter.value;

        public override string ToString() => value.ToString();
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// min and max are ignored, so value is never clamped in this stub; Unity's
        /// ClampedFloatParameter clamps every value set into min..max.
        /// </summary>
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public abstract class WindParameter : VolumeParameter<WindParameter.WindParamaterValue>
    {
        public enum WindOverrideMode
        {
            Custom,
            Global
        }

        public struct WindParamaterValue
        {
            public WindOverrideMode mode;
            public float customValue;

            public override string ToString() => mode + " " + customValue;
        }

        protected WindParameter(float value, WindOverrideMode mode, bool overrideState) : base(new WindParamaterValue { mode = mode, customValue = value }, overrideState)
        {
        }
    }

    public sealed class WindOrientationParameter : WindParameter
    {
        public WindOrientationParameter(float value = 0f, WindOverrideMode mode = WindOverrideMode.Global, bool overrideState = false) : base(value, mode, overrideState)
        {
        }
    }

    public sealed class WindSpeedParameter : WindParameter
    {
        public WindSpeedParameter(float value = 0f, WindOverrideMode mode = WindOverrideMode.Global, bool overrideState = false) : base(value, mode, overrideState)
        {
        }
    }

    public class VolumetricClouds : VolumeComponent
    {
        public ClampedFloatParameter densityMultiplier = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter shapeFactor = new ClampedFloatParameter(1f, 0f, 1f);
        public WindOrientationParameter orientation = new WindOrientationParameter();
        public WindSpeedParameter globalWindSpeed = new WindSpeedParameter();
    }

    public class WhiteBalance : VolumeComponent
    {
        public ClampedFloatParameter temperature = new ClampedFloatParameter(0f, -100f, 100f);
    }

    public class WaterSurface : MonoBehaviour
    {
        public float ripplesWindSpeed;
    }
}
