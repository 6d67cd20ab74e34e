/*
 * Positions and lights the sun and moon from a current time and the day's sunrise and sunset.
 * ChangeSunSettings uses JWT_data and ChangeSunSettingsUpdate uses TimeDatumRequest_data; each
 * decides between day and night and sets a rotation angle. SunParametreSettings then combines that
 * angle and the night flag with weather and sun intensity copied from Env to choose colour
 * temperature and moon intensity. Update calls ApplyIntensities every frame, so the sun's
 * intensity keeps following Env.SunIntensity.
 */
using ServerRequest;
using System;
using TimeDatumRequest;
using UnityEngine;

namespace Sun
{
    public class DayNight : MonoBehaviour
    {
        [SerializeField]
        public Light Sun;

        public JWT JWT_data;
        public TimestampConverter TimeDatumRequest_data;

        public Env.Enviroment Env;

        public float SunIntensity;
        public float MoonIntensity;

        public float ColorTemperature;

        /// <summary>
        /// Unix time in milliseconds, taken from JWT_data.
        /// </summary>
        long TimeStampMillis;
        DateTime ActTimeUpdate;

        DateTime sunriseTime;

        DateTime sunsetTime;

        [SerializeField]
        public Light Moon;

        public float sunAngle;

        public float MaxTempSun;

        public float MinTempSun;

        public float moonAngle;
        public float StartTs;

        public float MaxIntMoon;

        public float MinIntMoon;

        private float CloudsCoverage;

        private float Rain;
        private float Snow;

        public bool night;

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            ApplyIntensities();
        }

        // Změna parametrů slunce a měsíce v závislosti na stupni rotace v první volání
        public void ChangeSunSettings()
        {
            TimeStampMillis = JWT_data.TimeStampMillis;

            sunriseTime = JWT_data.sunriseDateTime;

            sunsetTime = JWT_data.sunsetDateTime;

            // Only the time of day of each DateTime is used; the date part is dropped.
            float sunriseTs = (float)sunriseTime.TimeOfDay.TotalSeconds;
            float sunsetTs = (float)sunsetTime.TimeOfDay.TotalSeconds;

            // FromUnixTimeMilliseconds gives a value at UTC offset zero, so CurrTs is a UTC time
            // of day. It is compared with the sunrise and sunset times of day as they were given.
            DateTime dateTime = DateTimeOffset.FromUnixTimeMilliseconds(TimeStampMillis).DateTime;
            float CurrTs = (float)dateTime.TimeOfDay.TotalSeconds;
            

            // The strict comparisons put an exact sunrise or sunset moment in the night branch.
            if (CurrTs < sunsetTs && CurrTs > sunriseTs)
            {
                night = false;
                Moon.enabled = false;
                Sun.enabled = true;
                // The sun goes from 185 at sunrise to -5 at sunset. Example: sunrise 21600, sunset
                // 72000 and now 46800 give a fraction of 0.5 and an angle of 90.
                sunAngle = Mathf.Lerp(185f, -5f, (CurrTs - sunriseTs) / (sunsetTs - sunriseTs));
                sunAngle = Mathf.Clamp(sunAngle, -5f, 185f);

                Sun.transform.rotation = Quaternion.Euler(sunAngle, 234f, 90f);
            }
            else
            {
                night = true;
                Moon.enabled = true;
                Sun.enabled = false;
                // The night runs from sunset over midnight to sunrise, so both spans are counted
                // forward through the day: the moon moves from 185 at sunset to -5 at sunrise.
                moonAngle = Mathf.Lerp(185f, -5f, ((CurrTs - sunsetTs + 86400f) % 86400f) / (sunriseTs - sunsetTs + 86400f));
                moonAngle = Mathf.Clamp(moonAngle, -5f, 185f);

                Moon.transform.rotation = Quaternion.Euler(moonAngle, 234f, 90f);

            }

            Debug.Log("Východ Slunce" + sunriseTs.ToString());
            Debug.Log("Západ Slunce" + sunsetTs.ToString());
            Debug.Log("Aktuální čas" + CurrTs.ToString());
        }

        public void ChangeSunSettingsUpdate()
        {
            ActTimeUpdate = TimeDatumRequest_data.dateTime;

            sunriseTime = TimeDatumRequest_data.sunriseDateTime;

            sunsetTime = TimeDatumRequest_data.sunsetDateTime;

            float sunriseTs = (float)sunriseTime.TimeOfDay.TotalSeconds;
            float sunsetTs = (float)sunsetTime.TimeOfDay.TotalSeconds;

            float CurrTs = (float)ActTimeUpdate.TimeOfDay.TotalSeconds;

            if (CurrTs < sunsetTs && CurrTs > sunriseTs)
            {
                night = false;
                Moon.enabled = false;
                Sun.enabled = true;
                sunAngle = Mathf.Lerp(185f, -5f, (CurrTs - sunriseTs) / (sunsetTs - sunriseTs));
                sunAngle = Mathf.Clamp(sunAngle, -5f, 185f);

                Sun.transform.rotation = Quaternion.Euler(sunAngle, 234f, 90f);
            }
            else
            {
                night = true;
                Moon.enabled = true;
                Sun.enabled = false;
                if (!Sun.enabled)
                {
                    // Night is split at midnight: before sunrise the moon goes from 90 down to -5,
                    // and after sunset from 185 down to 90. Example: sunset 72000 and now 79200
                    // give 7200/14400 = 0.5, so 137.5; sunrise 21600 and now 10800 give 42.5.
                    if(CurrTs <= sunriseTs)
                    {
                        moonAngle = Mathf.Lerp(90f, -5f, CurrTs / sunriseTs);
                    }
                    else
                    {
                        moonAngle = Mathf.Lerp(185f, 90f, (CurrTs - sunsetTs) / (86400f - sunsetTs));
                    }
                    moonAngle = Mathf.Clamp(moonAngle, -5f, 185f);

                    Moon.transform.rotation = Quaternion.Euler(moonAngle, 234f, 90f);
                }

            }

            Debug.Log("UHEL" + sunAngle.ToString());
            Debug.Log("UHELNOOOOC" + moonAngle.ToString());
            Debug.Log("Východ Slunce" + sunriseTs.ToString());
            Debug.Log("Západ Slunce" + sunsetTs.ToString());
            Debug.Log("Aktuální čas Update" + CurrTs.ToString());
        }


        public void SunParametreSettings()

        {
            CloudsCoverage = Env.CloudsCoverage;
            SunIntensity = Env.SunIntensity;
            Rain = Env.Rain;
            Snow = Env.Snow;

            // Reads night and sunAngle as last set by either angle method, so one of them should
            // run before this.
            if (!night)
            {
                // Seasons are tested in the order summer/spring, autumn, winter, and each counts
                // as true if either data source sets it. If none is set, this method leaves the
                // sun's colour temperature unchanged.
                if (TimeDatumRequest_data.summerspring == true || JWT_data.summerspring == true)
                {
                    Sun.intensity = SunIntensity;
                    // More than 70 coverage, or any rain or snow, gives the same narrow 9000 to
                    // 10000 range in every season.
                    if (CloudsCoverage > 70f || Rain > 0f || Snow > 0f)
                    {
                        MaxTempSun = 10000f;
                        MinTempSun = 9000f;
                    }
                    else
                    {
                        MaxTempSun = 6000f;
                        MinTempSun = 3200f;
                    }

                    // The sun's height sets the colour temperature: the maximum at 90 degrees, the
                    // minimum at -5 and 185, sunset and sunrise alike. Example: 18.75 gives 0.75.
                    ColorTemperature = Mathf.Lerp(MaxTempSun, MinTempSun, Mathf.Abs(sunAngle - 90f) / 95f);

                    Sun.colorTemperature = ColorTemperature;
                }
                else if (TimeDatumRequest_data.autumn == true || JWT_data.autumn == true)
                {
                    Sun.intensity = SunIntensity;
                    if (CloudsCoverage > 70f || Rain > 0f || Snow > 0f)
                    {
                        MaxTempSun = 10000f;
                        MinTempSun = 9000f;
                    }
                    else
                    {
                        MaxTempSun = 7000f;
                        MinTempSun = 4000f;
                    }

                    // Example for a clear autumn sky: angle 90 gives 7000, and angle -5 or 185
                    // gives 4000.
                    ColorTemperature = Mathf.Lerp(MaxTempSun, MinTempSun, Mathf.Abs(sunAngle - 90f) / 95f);
                    Sun.colorTemperature = ColorTemperature;

                }
                else if (TimeDatumRequest_data.winter == true || JWT_data.winter == true)
                {
                    Sun.intensity = SunIntensity;
                    if (CloudsCoverage > 70f || Rain > 0f || Snow > 0f)
                    {
                        MaxTempSun = 10000f;
                        MinTempSun = 9000f;
                    }
                    else
                    {
                        MaxTempSun = 10000f;
                        MinTempSun = 6000f;
                    }

                    ColorTemperature = Mathf.Lerp(MaxTempSun, MinTempSun, Mathf.Abs(sunAngle - 90f) / 95f);
                    Sun.colorTemperature = ColorTemperature;
                }
            }
            else if (night)
            {
                Debug.Log("NOOOOOOOOOOOOOC");
                MaxIntMoon = 2000f;

                MinIntMoon = 300f;

                // Moon intensity falls from 2000 at angle -5 to 300 at 185; example: 90 gives
                // 95/190 = 0.5, so 1150.
                MoonIntensity = Mathf.Lerp(MaxIntMoon, MinIntMoon, (moonAngle - -5f) / 190f);

                Moon.intensity = MoonIntensity;

                Moon.colorTemperature = 12647f;

            }
            
            // The sun's intensity is taken again from Env.SunIntensity, and the new MoonIntensity
            // is pushed to the moon.
            ApplyIntensities();
        }

        /// <summary>
        /// Runs every frame from Update, so any other change to the sun's or moon's intensity is
        /// overwritten on the next frame.
        /// </summary>
        public void ApplyIntensities()
        {
            SunIntensity = Env.SunIntensity;
            Sun.intensity = SunIntensity;
            Moon.intensity = MoonIntensity;
        }
    }
}
