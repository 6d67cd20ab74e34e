/*
 * Drives the scene's water level and weather from two data sources: JWT_data at startup and
 * TimeDatumRequest_data on later refreshes. Start hides the water and gauge objects, then starts
 * two coroutines that wait half a second before reading JWT_data. The public Upgrade methods
 * repeat the same logic using the other source. The height logic picks one of two river objects
 * and places it. The weather logic sets cloud density and shape, rain and snow effects and the
 * terrain palette, then cloud and tree wind and a sun intensity. DayNight reads those values back,
 * and StartVolumeSky calls it last.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using ServerRequest;
using TimeDatumRequest;
using Newtonsoft.Json;
using Sun;

namespace Env
{
    public class Enviroment : MonoBehaviour
    {
        [Header("Terrain")]
        public TerrainLayer[] PalleteWithout; // Paleta terénu bez sněhu
        public TerrainLayer[] PalleteWithSnow; // Paleta terénu se sněhem
        public Terrain MainTerrain;

        [Header("Morava")]
        public GameObject River; // Voda
        public GameObject River1; // Voda

        public JWT JWT_data;
        public TimestampConverter TimeDatumRequest_data;

        /// <summary>
        /// startY, step and interval turn the level into a height: each full interval of level
        /// raises the water by step, and the leftover is scaled the same way, so the height works
        /// out to 45.3 plus 0.01 per unit of level.
        /// </summary>
        private float startY = 45.3f;
        private float step = 0.05f;
        private float interval = 5f;

        /// <summary>
        /// The gauge objects are placed from dist_rel with these two values, independently of
        /// stavValue.
        /// </summary>
        private float T_startY = 44.9f;
        private float T_step = 0.05f;
        public float stavValue;

        [Header("Tune")]
        public GameObject Tune;
        public GameObject TuneUnderWater;
        public float dist_rel;

        [Header("Sky")]
        public float CloudsCoverage;
        public float Wind_Direction;
        public float Wind_Direction_TREE;
        public float Wind_Speed;

        public float Wind_Speed_TREE;

        public double WS_TREE;

        public GameObject WindTreeObject;
        public float Rain;
        public float Snow;
        public DayNight DayNight;
        public float SunIntensity;

        public GameObject Rain_Effect;
        public GameObject Snow_Effect;

        public float MaxLux;

        public float MinLux;

        /// <summary>
        /// Its profile must contain a VolumetricClouds override; without one, both weather methods
        /// change nothing at all, wind and sun included.
        /// </summary>
        [SerializeField] private Volume volume;

        private VolumetricClouds volumetricClouds;

        public WindOrientationParameter orientation;

        public ClampedFloatParameter shapeFactor;

        public ClampedFloatParameter densityMultiplier;
        public WindSpeedParameter globalWindSpeed;

        public WaterSurface river;

        public WaterSurface FloodRiver;


        /// <summary>
        /// All four water and gauge objects start hidden; StartHeight turns the right ones on after
        /// its delay, and if River is unassigned they stay hidden.
        /// </summary>
        private void Start()
        {
            Tune.SetActive(false);
            TuneUnderWater.SetActive(false);
            River1.SetActive(false);
            River.SetActive(false);
            StartCoroutine(StartHeight());

            StartCoroutine(StartVolumeSky());
        }

        IEnumerator StartHeight()
        {
            // Both coroutines read JWT_data only after this half-second wait, so its values must
            // be ready by then.
            yield return new WaitForSeconds(0.5f);
            stavValue = JWT_data.stavValue;
            // A negative level is treated as zero, which gives the base height 45.3.
            stavValue = Mathf.Max(stavValue, 0f);
            // count is the number of whole intervals in the level, and remaining is the leftover
            // times step/interval. Example: level 187 gives count 37 and remaining 2 × 0.01 =
            // 0.02, so the height is 45.3 + 1.85 + 0.02 = 47.17.
            int count = Mathf.FloorToInt(stavValue / interval);
            float remaining = (stavValue - count * interval) * (step / interval);

            // With River unassigned nothing below runs, so the objects hidden in Start stay
            // hidden.
            if (River != null)
            {
                Debug.Log(count);
                // A count of 37 or more, that is a level of at least 185, shows River and hides
                // River1 and both gauge objects; below that, River1 and the gauges are shown
                // instead.
                if (count >= 37)
                {
                    Tune.SetActive(false);
                    TuneUnderWater.SetActive(false);
                    River1.SetActive(false);
                    River.SetActive(true);
                    float newYValue = startY + count * step + remaining;

                    River.transform.position = new Vector3(River.transform.position.x, newYValue, River.transform.position.z);
                }
                else
                {
                    River1.SetActive(true);
                    River.SetActive(false);
                    float newYValue = startY + count * step + remaining;

                    River1.transform.position = new Vector3(River1.transform.position.x, newYValue, River1.transform.position.z);

                    Tune.SetActive(true);
                    TuneUnderWater.SetActive(true);

                    dist_rel = JWT_data.dist_relValue;
                    // Example: dist_rel 10 gives 44.9 + 0.5 = 45.4 for TuneUnderWater, and Tune
                    // sits 0.02 higher at 45.42.
                    float T_YValue = T_startY + dist_rel * T_step;

                    Tune.transform.position = new Vector3(Tune.transform.position.x, T_YValue + 0.02f, Tune.transform.position.z);
                    TuneUnderWater.transform.position = new Vector3(TuneUnderWater.transform.position.x, T_YValue, TuneUnderWater.transform.position.z);
                }
            }
        }

        /// <summary>
        /// Replaces the terrain's whole layer set; Flush makes the terrain take the change.
        /// </summary>
        void SetTerrainPalette(TerrainLayer[] newPalette)
        {
            MainTerrain.terrainData.terrainLayers = newPalette;
            MainTerrain.Flush();
        }

        /// <summary>
        /// Linear remap with no clamping, so inputs outside inMin..inMax land outside
        /// outMin..outMax. Equal inMin and inMax divide by zero, giving infinity or NaN. Example:
        /// 50 mapped from 1..100 to 1..0.7 gives 49 × -0.3 / 99 + 1 ≈ 0.85.
        /// </summary>
        public float Map(float value, float inMin, float inMax, float outMin, float outMax)
        {
            return (value - inMin) * (outMax - outMin) / (inMax - inMin) + outMin;
        }

        IEnumerator StartVolumeSky()
        {
            yield return new WaitForSeconds(0.5f);
            // Everything after this, including wind and sun, runs only when the profile has a
            // VolumetricClouds override.
            if (volume.profile.TryGet(out volumetricClouds))
            {
                CloudsCoverage = JWT_data.CloudsCoverage;
                Rain = JWT_data.Rain;
                Snow = JWT_data.Snow;
                // A clear sky without rain sets density to zero and the snowless palette even when
                // Snow is above zero. Zero coverage with rain matches no branch, so density,
                // shape, effects and palette keep their previous state.
                if (CloudsCoverage == 0f && Rain == 0f)
                {
                    MaxLux = 45000f;
                    MinLux = 8000f;
                    volumetricClouds.densityMultiplier.value = 0f;

                    SetTerrainPalette(PalleteWithout);
                    Rain_Effect.SetActive(false);
                    Snow_Effect.SetActive(false);
                }
                else if (CloudsCoverage > 0f && Rain == 0f && Snow == 0f)
                {
                    SetTerrainPalette(PalleteWithout);
                    Rain_Effect.SetActive(false);
                    Snow_Effect.SetActive(false);
                    volumetricClouds.densityMultiplier.value = 0.1f;
                    // Below 90 coverage the shape falls toward 0.7, otherwise toward 0.5, so the
                    // value jumps down at 90: about 0.73 at 89 and about 0.55 at 90.
                    if (CloudsCoverage < 90)
                    {
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.7f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);

                        volumetricClouds.shapeFactor.value = mappedValue;
                    }
                    else
                    {
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.5f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);

                        volumetricClouds.shapeFactor.value = mappedValue;
                    }

                }
                else if (CloudsCoverage > 0f)
                {
                    // Rain alone keeps the snowless palette, while snow alone switches to the
                    // snowy one. Rain and snow together turn on both effects and use the snowy
                    // palette.
                    if (Rain > 0f || Snow > 0f)
                    {

                        if (Rain > 0f && Snow == 0f)
                        {
                            Rain_Effect.SetActive(true);
                            Snow_Effect.SetActive(false);
                            SetTerrainPalette(PalleteWithout);
                        }
                        else if (Snow > 0f && Rain == 0f)
                        {
                            Rain_Effect.SetActive(false);
                            Snow_Effect.SetActive(true);
                            SetTerrainPalette(PalleteWithSnow);
                        }
                        else if (Snow == 0f && Rain == 0f)
                        {
                            Rain_Effect.SetActive(false);
                            Snow_Effect.SetActive(false);
                            SetTerrainPalette(PalleteWithout);
                        }
                        else
                        {
                            Rain_Effect.SetActive(true);
                            Snow_Effect.SetActive(true);
                            SetTerrainPalette(PalleteWithSnow);
                        }
                        // With precipitation the density is 0.2 and the shape falls further,
                        // toward 0.4 at full coverage. Example: coverage 50 gives about 0.70.
                        volumetricClouds.densityMultiplier.value = 0.2f;
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.4f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);
                        volumetricClouds.shapeFactor.value = mappedValue;
                    }
                }

                //Wind Direction settings

                Wind_Direction = JWT_data.Wind_Direction;
                // Offsets the direction by -60 degrees and wraps it into 0..360 for inputs from 0
                // to 360; example: 30 gives 330.
                Wind_Direction = (Wind_Direction - 60f + 360f) % 360f;

                volumetricClouds.orientation.value = (WindParameter.WindParamaterValue)new WindOrientationParameter(Wind_Direction, WindParameter.WindOverrideMode.Custom, true);

                float minWind = 0f;
                float maxWind = 30f;
                float minWindMetr = 100f;
                float maxWindMetr = 1000f;

                // Wind Speed settings
                Wind_Speed = JWT_data.Wind_Speed;

                // The water ripples get the raw speed, while clouds and trees get scaled values.
                river.ripplesWindSpeed = JWT_data.Wind_Speed;

                FloodRiver.ripplesWindSpeed = JWT_data.Wind_Speed;

                // Cloud wind speed maps 0..30 onto 100..1000 without clamping; example: 15 gives
                // 550, and 40 gives 1300.
                float mappedValue1 = Map(Wind_Speed, minWind, maxWind, minWindMetr, maxWindMetr);

                volumetricClouds.globalWindSpeed.value = (WindParameter.WindParamaterValue)new WindSpeedParameter(mappedValue1, WindParameter.WindOverrideMode.Custom, true);

                WS_TREE = JWT_data.Wind_Speed;

                // Tree speed is the input times 3.6; example: 5 gives 18.
                Wind_Speed_TREE = (float)WS_TREE * 3.6f;

                // WindTreeObject must carry an NM_Wind component; otherwise GetComponent returns
                // null and this line throws.
                WindTreeObject.GetComponent<GlobalWind.NM_Wind>().WindSpeed = Wind_Speed_TREE;

                Wind_Direction_TREE = JWT_data.Wind_Direction;

                // The same wrap as the cloud direction but with a -120 offset; example: 90 gives
                // 330.
                Wind_Direction_TREE = (Wind_Direction_TREE - 120f + 360f) % 360f;

                WindTreeObject.transform.rotation = Quaternion.Euler(0, Wind_Direction_TREE, 0);

                // SkyLux

                MaxLux = 45000f;
                MinLux = 6000f;

                // Coverage 0..100 becomes a 0..1 fraction, and the intensity falls linearly from
                // 45000 to 6000, so 50 gives 25500. Lerp clamps its fraction, which keeps coverage
                // above 100 at 6000.
                float intensity_SUN = CloudsCoverage / 100f;

                SunIntensity = Mathf.Lerp(MaxLux, MinLux, intensity_SUN);
                SunIntensity = Mathf.Clamp(SunIntensity, MinLux, MaxLux);

                // ChangeSunSettings must run first because it sets DayNight's night flag and sun
                // angle. SunParametreSettings reads those, along with SunIntensity, Rain, Snow and
                // CloudsCoverage from this object.
                DayNight.ChangeSunSettings();
                DayNight.SunParametreSettings();
            }
        }

        /// <summary>
        /// Refresh version of StartHeight using TimeDatumRequest_data.
        /// </summary>
        public void UpgradeHeightAfterCall()
        {
            // Same height rules as StartHeight, including the threshold count of 37, but with no
            // delay and with TimeDatumRequest_data as the source.
            stavValue = TimeDatumRequest_data.stavValue;
            stavValue = Mathf.Max(stavValue, 0f);
            int count = Mathf.FloorToInt(stavValue / interval);
            float remaining = (stavValue - count * interval) * (step / interval);
            float newYValue = startY + count * step + remaining;

            if (River != null)
            {
                // If River is unassigned, the height is computed but nothing is moved or shown.
                Debug.Log(count);
                if (count >= 37)
                {
                    Tune.SetActive(false);
                    TuneUnderWater.SetActive(false);
                    River1.SetActive(false);
                    River.SetActive(true);
                    River.transform.position = new Vector3(River.transform.position.x, newYValue, River.transform.position.z);
                }
                else
                {
                    River1.SetActive(true);
                    River.SetActive(false);
                    
                    River1.transform.position = new Vector3(River1.transform.position.x, newYValue, River1.transform.position.z);

                    Tune.SetActive(true);
                    TuneUnderWater.SetActive(true);

                    // The gauges are placed from the refreshed dist_rel with the same formula and
                    // the same 0.02 gap between the two objects.
                    dist_rel = TimeDatumRequest_data.dist_relValue;
                    float T_YValue = T_startY + dist_rel * T_step;

                    Tune.transform.position = new Vector3(Tune.transform.position.x, T_YValue + 0.02f, Tune.transform.position.z);
                    TuneUnderWater.transform.position = new Vector3(TuneUnderWater.transform.position.x, T_YValue, TuneUnderWater.transform.position.z);
                    Debug.Log(T_YValue);
                }
            }
        }

        public void UpgradeVolumetricClouds()
        {
            // Mirrors StartVolumeSky with TimeDatumRequest_data as the source, using the same
            // branches, mappings and wind offsets.
            if (volume.profile.TryGet(out volumetricClouds))
            {
                CloudsCoverage = TimeDatumRequest_data.CloudsCoverage;
                Rain = TimeDatumRequest_data.Rain;
                Snow = TimeDatumRequest_data.Snow;
                // As at startup, zero coverage with rain matches no branch and leaves clouds,
                // effects and palette unchanged.
                if (CloudsCoverage == 0f && Rain == 0f)
                {
                    MaxLux = 45000f;
                    MinLux = 8000f;
                    volumetricClouds.densityMultiplier.value = 0f;

                    SetTerrainPalette(PalleteWithout);
                    Rain_Effect.SetActive(false);
                    Snow_Effect.SetActive(false);
                }
                else if (CloudsCoverage > 0f && Rain == 0f && Snow == 0f)
                {
                    SetTerrainPalette(PalleteWithout);
                    Rain_Effect.SetActive(false);
                    Snow_Effect.SetActive(false);
                    volumetricClouds.densityMultiplier.value = 0.1f;
                    if (CloudsCoverage < 90)
                    {
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.7f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);

                        volumetricClouds.shapeFactor.value = mappedValue;
                    }
                    else
                    {
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.5f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);

                        volumetricClouds.shapeFactor.value = mappedValue;
                    }

                }
                else if (CloudsCoverage > 0f)
                {
                    if (Rain > 0f || Snow > 0f)
                    {
                        if (Rain > 0f && Snow == 0f)
                        {
                            Rain_Effect.SetActive(true);
                            Snow_Effect.SetActive(false);
                            SetTerrainPalette(PalleteWithout);
                        }
                        else if (Snow > 0f && Rain == 0f)
                        {
                            Rain_Effect.SetActive(false);
                            Snow_Effect.SetActive(true);
                            SetTerrainPalette(PalleteWithSnow);
                        }
                        else if (Snow == 0f && Rain == 0f)
                        {
                            Rain_Effect.SetActive(false);
                            Snow_Effect.SetActive(false);
                            SetTerrainPalette(PalleteWithout);
                        }
                        else
                        {
                            Rain_Effect.SetActive(true);
                            Snow_Effect.SetActive(true);
                            SetTerrainPalette(PalleteWithSnow);
                        }

                        volumetricClouds.densityMultiplier.value = 0.2f;
                        float minSourceValue = 1f;
                        float maxSourceValue = 100f;
                        float minRangeValue = 1f;
                        float maxRangeValue = 0.4f;

                        float mappedValue = Map(CloudsCoverage, minSourceValue, maxSourceValue, minRangeValue, maxRangeValue);
                        volumetricClouds.shapeFactor.value = mappedValue;
                    }
                }                

                //Wind Direction settings

                Wind_Direction = TimeDatumRequest_data.Wind_Direction;
                // Same -60 degree wrap as at startup; example: 0 gives 300.
                Wind_Direction = (Wind_Direction - 60f + 360f) % 360f;

                volumetricClouds.orientation.value = (WindParameter.WindParamaterValue)new WindOrientationParameter(Wind_Direction, WindParameter.WindOverrideMode.Custom, true);

                float minWind = 0f;
                float maxWind = 30f;
                float minWindMetr  = 100f;
                float maxWindMetr = 1000f;

                // Wind Speed settings
                Wind_Speed = TimeDatumRequest_data.Wind_Speed;

                river.ripplesWindSpeed = TimeDatumRequest_data.Wind_Speed;

                FloodRiver.ripplesWindSpeed = TimeDatumRequest_data.Wind_Speed;

                float mappedValue1 = Map(Wind_Speed, minWind, maxWind, minWindMetr, maxWindMetr);

                volumetricClouds.globalWindSpeed.value = (WindParameter.WindParamaterValue)new WindSpeedParameter(mappedValue1, WindParameter.WindOverrideMode.Custom, true);

                WS_TREE = TimeDatumRequest_data.Wind_Speed;

                // Same 3.6 factor as at startup; example: 10 gives 36.
                Wind_Speed_TREE = (float)WS_TREE * 3.6f;

                WindTreeObject.GetComponent<GlobalWind.NM_Wind>().WindSpeed = Wind_Speed_TREE;

                Wind_Direction_TREE = TimeDatumRequest_data.Wind_Direction;

                Wind_Direction_TREE = (Wind_Direction_TREE - 120f + 360f) % 360f;

                WindTreeObject.transform.rotation = Quaternion.Euler(0, Wind_Direction_TREE, 0);

                // SkyLux

                MaxLux = 45000f;
                MinLux = 6000f;

                // Same coverage-to-intensity curve as at startup; example: 20 gives 37200.
                float intensity_SUN = CloudsCoverage / 100f;

                SunIntensity = Mathf.Lerp(MaxLux, MinLux, intensity_SUN);
                SunIntensity = Mathf.Clamp(SunIntensity, MinLux, MaxLux);

                // Only SunParametreSettings is called here, so the sun colour uses the night flag
                // and sun angle from whichever DayNight angle method ran last.
                DayNight.SunParametreSettings();
            }
        }

        /// <summary>
        /// Moves only River to the height computed from JWT_data; which objects are active and
        /// where the gauges sit are left unchanged.
        /// </summary>
        public void JWT_Height()
        {
            stavValue = JWT_data.stavValue;
            stavValue = Mathf.Max(stavValue, 0f);
            int count = Mathf.FloorToInt(stavValue / interval);
            float remaining = (stavValue - count * interval) * (step / interval);
            float newYValue = startY + count * step + remaining;

            if (River != null)
            {
                River.transform.position = new Vector3(River.transform.position.x, newYValue, River.transform.position.z);
            }
        }
    }
}
