/*
 * Turns a date and hour picked in four dropdowns, or one of several fixed presets, into a one-hour
 * Unix-millisecond window, sets white balance and terrain for the season, and fetches telemetry
 * for that window to show as text. ConvertToTimestamp and the preset buttons write the shared
 * static window fields and start PostRequest, which logs in and then runs the three fetch
 * coroutines. Each fetch parses the first sample of every key it asked for into fields, sets its
 * own success flag and calls StatisticsUpdate. That method rewrites both panels and chooses
 * between the error and message objects from the three flags. A 400 or 401 reply clears checkJWT
 * and starts another login.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Text;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using System.Linq.Expressions;
using System.Globalization;
using Sun;
using Env;

namespace TimeDatumRequest
{
    /// <summary>
    /// Every inspector reference below must be assigned before a button runs, since the methods use
    /// them directly.
    /// </summary>
    public class TimestampConverter : MonoBehaviour
    {
        public Enviroment Env;
        public Dropdown yearDropdown;
        public Dropdown monthDropdown;
        public Dropdown dayDropdown;
        public Dropdown hourDropdown;
        public Button convertButton;

        /// <summary>
        /// Window start and end in Unix milliseconds, used by both sensor fetches. They are static,
        /// so all instances share one window. Every setter makes end equal to start plus 3600000
        /// ms, which is one hour.
        /// </summary>
        public static long startTs;
        public static long endTs;
        /// <summary>
        /// The same window kept separately for the weather fetch; every setter writes identical
        /// values into both pairs.
        /// </summary>
        public static long startTss;
        public static long endTss;

        public TMP_Text Statistics_Text;
        public TMP_Text StatisticsWeather_Text;
        public TMP_Text Datum;
        public TMP_Text DatumWeather;

        /// <summary>
        /// Written only by ButtonWinter and the three ButtonSPA methods, which set winter and clear
        /// the other two.
        /// </summary>
        public bool winter;
        public bool autumn;
        public bool summerspring;
        /// <summary>
        /// Starts true. A 400 or 401 reply sets it false before logging in again, and PostRequest
        /// sets it back to true.
        /// </summary>
        public bool checkJWT = true;

        //STATISTICS
        public float dist_relValue;
        private float soil_humValue;
        /// <summary>
        /// Filled from the first sample of each sensor 1 key. A failed or partly parsed fetch
        /// leaves older values in place, and StatisticsUpdate shows whatever is held.
        /// </summary>
        private float hum_airValue;
        private float temp_airValue;
        private float temp_1Value;
        private float temp_2Value;
        private float temp_3Value;
        public float stavValue;

        /// <summary>
        /// Unix ms of the first dist_rel sample, which ShowDatum turns into the shown date.
        /// </summary>
        public long TimeStampMillis;
        /// <summary>
        /// Weather values from the first sample of each key. Wind_Speed is scaled by 3.6 for the
        /// km/h label in StatisticsUpdate.
        /// </summary>
        public float CloudsCoverage;
        public float Wind_Direction;
        public float Wind_Speed;
        public float Rain;
        public float Snow;
        /// <summary>
        /// Sunrise and Sunset hold only hours and minutes; the full parsed values stay in
        /// sunriseDateTime and sunsetDateTime.
        /// </summary>
        public string Sunrise;
        public string Sunset;
        public string ActTime;
        public DateTime sunriseDateTime;
        public DateTime sunsetDateTime;

        public GameObject WinterTerrain;
        public GameObject AutumnTerrain;
        public Terrain MainTerrain;
        public DayNight DayNight;
        /// <summary>
        /// Error shows when any fetch flag is false. CatchError marks a picked hour later than now,
        /// and CatchErrorDatum marks one before the lower bound in ConvertToTimestamp.
        /// </summary>
        public GameObject Error;
        public GameObject CatchError;
        public GameObject CatchErrorDatum;
        public float Visibility;

        /// <summary>
        /// Its WhiteBalance override gets the season temperature: 40, 0 or -40 from the date
        /// branches, and 20 in ButtonSpring. If the profile lacks the override, TryGet fails and
        /// the temperature is left as it is.
        /// </summary>
        [SerializeField] 
        protected Volume volume;
        public WhiteBalance whiteBalance;

        private string accessToken;
        private string refreshToken;

        /// <summary>
        /// Bearer token sent by all three fetches; PostRequest copies the access token into it
        /// before they start.
        /// </summary>
        private string JWT_Token;
        /// <summary>
        /// Each flag is set true when its fetch parses data and false when a key list is empty.
        /// They start false, so Error shows until all three have succeeded.
        /// </summary>
        public bool Senzor1Data;
        public bool Senzor2Data;
        public bool Services3Data;

        /// <summary>
        /// Login endpoint, and the JSON body that PostRequest posts to it as UTF-8.
        /// </summary>
        private string loginUrl = "https://telemetry-server.example:443/api/auth/login";
        private string jsonRequestBody = "{\"username\": \"<USERNAME>\", \"password\": \"<PASSWORD>\"}";
        public GameObject Message;

        /// <summary>
        /// Written only by ShowDatum; the local variable of the same name in ConvertToTimestamp
        /// hides it.
        /// </summary>
        public DateTime dateTime;

        private void Start()
        {
            // Initial indexes: year index 1 gives 2024, month index 3 gives month 4, day index 0
            // gives day 1, and hour index 12 gives 12:00.
            yearDropdown.value = 1;
            monthDropdown.value = 3;
            dayDropdown.value = 0;
            hourDropdown.value = 12;
            // Added once per Start, so the convert button reaches ConvertToTimestamp through this
            // listener.
            convertButton.onClick.AddListener(ConvertToTimestamp);
        }

        public void ButtoCheck()
        {
            ConvertToTimestamp();
        }


        public void ConvertToTimestamp()
        {
            // Year index 0 is 2023. The month and day indexes are one less than the value, and the
            // hour index is the hour itself.
            int year = yearDropdown.value + 2023;
            int month = monthDropdown.value + 1;
            int day = dayDropdown.value + 1;
            int hour = hourDropdown.value;

            try
            {
                // The zone is looked up by its Windows id. Where that id is unknown,
                // TimeZoneNotFoundException is caught below and no request is sent.
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time");
                // A day past the month's end, such as day index 30 in a 30-day month, makes this
                // throw ArgumentOutOfRangeException. The catch logs it, nothing is sent, and the
                // error objects keep their previous state.
                DateTime dateTime = new DateTime(year, month, day, hour, 0, 0, DateTimeKind.Unspecified);
                // With Unspecified kind, the value is read as wall time in the Central Europe
                // zone: 12:00 becomes 10:00 UTC in summer time and 11:00 UTC otherwise.
                DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone);
                DateTime currentDate = DateTime.Now;

                // Both range messages are hidden first, so only the check that fails below shows
                // one.
                CatchError.SetActive(false);
                CatchErrorDatum.SetActive(false);

                // DateTime comparison ignores Kind, so the picked wall time is compared with the
                // machine's local clock, not with utcTime.
                if (dateTime > currentDate)
                {
                    
                    Error.SetActive(false);
                    Message.SetActive(false);
                    CatchError.SetActive(true);
                    return;
                }
                if(dateTime < new DateTime(2023, 6, 2, 4, 0, 0))
                {
                    Error.SetActive(false);
                    Message.SetActive(false);
                    CatchErrorDatum.SetActive(true);
                    return;
                }

                // utcTime has Utc kind, so the offset is zero; for 10:00 UTC the window runs from
                // 10:00 to 11:00 UTC.
                startTs = new DateTimeOffset(utcTime).ToUnixTimeMilliseconds();
                endTs = startTs + 3600000; 

                startTss = new DateTimeOffset(utcTime).ToUnixTimeMilliseconds();
                endTss = startTss + 3600000;

                Debug.Log("startTs: " + startTs.ToString());
                Debug.Log("endTs: " + endTs.ToString());

                // Packs month and day into one comparable number: month 3, day 21 gives 321, and
                // month 12, day 3 gives 1203.
                int monthDayValue = month * 100 + day;

                // The three ranges don't overlap and together cover every month and day, so
                // exactly one branch runs.
                if (monthDayValue >= 322 && monthDayValue <= 921)
                {
                    if (volume.profile.TryGet(out WhiteBalance balance))
                    {
                        balance.temperature.value = 40f; 
                    }
                    WinterTerrain.SetActive(false);
                    AutumnTerrain.SetActive(false);
                    MainTerrain.drawTreesAndFoliage = true;

                }

                if (monthDayValue >= 922 && monthDayValue <= 1202)
                {
                    if (volume.profile.TryGet(out WhiteBalance balance))
                    {
                        balance.temperature.value = 0f;
                    }
                    WinterTerrain.SetActive(false);
                    AutumnTerrain.SetActive(true);
                    MainTerrain.drawTreesAndFoliage = false;
                }

                // OR is needed because winter wraps the year end: 1203 to 1231 and 101 to 321.
                if (monthDayValue >= 1203|| monthDayValue <= 321)
                {
                    if (volume.profile.TryGet(out WhiteBalance balance))
                    {
                        balance.temperature.value = -40f;
                    }
                    WinterTerrain.SetActive(true);
                    AutumnTerrain.SetActive(false);
                    MainTerrain.drawTreesAndFoliage = false;
                }
            }
            catch (TimeZoneNotFoundException e)
            {
                Debug.Log("Zadaná časová zóna neexistuje: " + e.Message);
                return;
            }
            catch (ArgumentOutOfRangeException e)
            {
                Debug.Log("Zadané datum neexistuje: " + e.Message);
                return;
            }

            // Reached only when both range checks passed and no exception was thrown.
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Each preset sets white balance and terrain, writes a hard-coded one-hour window, then
        /// takes the same request path. This one uses temperature 20, a value no date branch uses.
        /// </summary>
        public void ButtonSpring()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = 20f;
            }

            startTs = 1712556000000;
            endTs = 1712559600000;

            startTss = 1712556000000;
            endTss = 1712559600000;

            WinterTerrain.SetActive(false);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = true;

            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Foliage drawn and temperature 40, as in the 322 to 921 date branch.
        /// </summary>
        public void ButtonSummer()
        {

            startTs = 1688731200000;
            endTs = 1688734800000;

            startTss = 1688731200000;
            endTss = 1688734800000;

            WinterTerrain.SetActive(false);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = true;
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = 40f;
            }

            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Autumn terrain, foliage off and temperature 0, as in the 922 to 1202 date branch.
        /// </summary>
        public void ButtonAutumn()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = 0f;
            }

            startTs = 1700132400000;
            endTs = 1700136000000;

            startTss = 1700132400000;
            endTss = 1700136000000;

            WinterTerrain.SetActive(false);
            AutumnTerrain.SetActive(true);
            MainTerrain.drawTreesAndFoliage = false;

            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Temperature -40 and winter terrain as in the wrapping date branch, plus the season
        /// flags.
        /// </summary>
        public void ButtonWinter()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = -40f;
            }

            summerspring = false;
            winter = true;
            autumn = false;

            startTs = 1704704400000;
            endTs = 1704708000000;

            startTss = 1704704400000;
            endTss = 1704708000000;

            WinterTerrain.SetActive(true);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = false;
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Same settings as ButtonWinter with a different fixed window.
        /// </summary>
        public void ButtonSPA3()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = -40f;
            }

            summerspring = false;
            winter = true;
            autumn = false;

            startTs = 1703588400000;
            endTs = 1703592000000;

            startTss = 1703588400000;
            endTss = 1703592000000;

            WinterTerrain.SetActive(true);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = false;
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Same winter settings with its own fixed window.
        /// </summary>
        public void ButtonSPA2()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = -40f;
            }

            summerspring = false;
            winter = true;
            autumn = false;

            startTs = 1703674800000;
            endTs = 1703678400000;

            startTss = 1703674800000;
            endTss = 1703678400000;

            WinterTerrain.SetActive(true);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = false;
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Same winter settings with its own fixed window.
        /// </summary>
        public void ButtonSPA1()
        {
            if (volume.profile.TryGet(out WhiteBalance balance))
            {
                balance.temperature.value = -40f;
            }

            summerspring = false;
            winter = true;
            autumn = false;

            startTs = 1704351600000;
            endTs = 1704355200000;

            startTss = 1704351600000;
            endTss = 1704355200000;

            WinterTerrain.SetActive(true);
            AutumnTerrain.SetActive(false);
            MainTerrain.drawTreesAndFoliage = false;
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// This logs in again on every call, reads sensor 1 first, whose reply sets the date and
        /// pond level that the river and weather replies draw with, then starts those two side by
        /// side. Each one refreshes the statistics on its own.
        /// </summary>
        public IEnumerator PostRequest()
        {
            using UnityWebRequest request = new UnityWebRequest(loginUrl, "POST");
            // The body goes as raw UTF-8 bytes with a JSON content type, and the buffer handler
            // keeps the reply text for deserializing.
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonRequestBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("accept", "application/json");

            // The using declaration keeps the request until the whole coroutine ends, including
            // the wait on the sensor 1 fetch below.
            yield return request.SendWebRequest();

            Debug.Log(request);

            if (request.result == UnityWebRequest.Result.Success)
            {
                // Newtonsoft maps the reply's token and refreshToken fields onto TokenResponse.
                TokenResponse responseObject = JsonConvert.DeserializeObject<TokenResponse>(request.downloadHandler.text);
                accessToken = responseObject.token;
                refreshToken = responseObject.refreshToken;
                
                // When a fetch got 400 or 401, checkJWT is false; it is set back to true here and
                // the new access token is sent, since the refresh token is no bearer for the reads.
                if(checkJWT == true)
                {
                    JWT_Token = accessToken;
                    // GetDataFromSenzor2 and GetDataFromWeather format their URLs only when they
                    // start after this wait, so they request whatever window the statics hold at
                    // that moment.
                    yield return StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromWeather());
                }
                else if (checkJWT == false) 
                {
                    checkJWT = true;
                    JWT_Token = accessToken;
                    yield return StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromWeather());
                }
            }
            else
            {
                // A failed login only logs; no fetch starts, so the flags and panels keep their
                // state.
                Debug.LogError("Chyba při odesílání požadavku: " + request.error);
            }
        }

        public IEnumerator GetDataFromSenzor1()
        {
            // With orderBy=ASC, index 0 of each key list is the earliest returned sample in the
            // hour.
            string url = string.Format("https://telemetry-server.example:443/api/plugins/telemetry/ENTITY_VIEW/9e5664a0-73de-11ee-9dd7-ff55945273b1/values/timeseries?keys=dist_rel,hum_air,temp_air,temp_1,temp_2,temp_3,ts&startTs={0}&endTs={1}&orderBy=ASC", startTs, endTs);

            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                www.SetRequestHeader("accept", "application/json");
                // The token goes in the X-Authorization header with a Bearer prefix.
                www.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return www.SendWebRequest();
                Debug.Log(www);

                try
                {
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        // Set true before parsing; if a key list is empty, the parse throws and
                        // the catch sets it back to false.
                        Senzor1Data = true;
                        string responseText = www.downloadHandler.text;

                        Debug.Log(responseText);

                        // JsonUtility maps each reply key to the TelemetryResponse list field with
                        // the same name.
                        TelemetryResponse telemetry = JsonUtility.FromJson<TelemetryResponse>(responseText);

                        // Strings are parsed with the invariant culture, so 12.5 reads as 12.5 on
                        // any machine. Assignment is in order: if temp_2 is empty, dist_rel
                        // through temp_1 already hold new values when the catch runs.
                        dist_relValue = float.Parse(telemetry.dist_rel[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        hum_airValue = float.Parse(telemetry.hum_air[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        temp_airValue = float.Parse(telemetry.temp_air[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        temp_1Value = float.Parse(telemetry.temp_1[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        temp_2Value = float.Parse(telemetry.temp_2[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        temp_3Value = float.Parse(telemetry.temp_3[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        // Set only after all six parses succeed, so the shown date changes only
                        // with a complete sensor 1 reading.
                        TimeStampMillis = telemetry.dist_rel[0].ts;
             
                        ShowDatum();
                        StatisticsUpdate();
                    }
                    else if (www.responseCode == 400)
                    {
                        // Both 400 and 401 trigger a new login. Any other failed status leaves
                        // Senzor1Data at its previous value and updates nothing.
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                    else if (www.responseCode == 401)
                    {
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Any empty list lands here. The statistics still refresh, showing the held
                    // values, and the cleared flag makes Error show.
                    Senzor1Data = false;
                    Debug.Log("SENZOR1");
                    StatisticsUpdate();
                }
            }
        }

        IEnumerator GetDataFromSenzor2()
        {
            // Same startTs/endTs window as sensor 1, with only the stav key.
            string url = string.Format("https://telemetry-server.example:443/api/plugins/telemetry/ENTITY_VIEW/d8fffca0-8b9f-11ee-b069-b374078965de/values/timeseries?keys=stav&startTs={0}&endTs={1}&orderBy=ASC", startTs, endTs);

            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                www.SetRequestHeader("accept", "application/json");
                www.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return www.SendWebRequest();
                Debug.Log(www);

                try
                {
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        Senzor2Data = true;
                        string responseText = www.downloadHandler.text;
                        TelemetryResponse telemetry = JsonUtility.FromJson<TelemetryResponse>(responseText);

                        Debug.Log(responseText);
                        // stavValue is set before Env.UpgradeHeightAfterCall runs, and the panel
                        // refreshes after that call.
                        stavValue = float.Parse(telemetry.stav[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Env.UpgradeHeightAfterCall();

                        StatisticsUpdate();

                    }
                    else if (www.responseCode == 400)
                    {
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                    else if (www.responseCode == 401)
                    {
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // An empty stav list clears the flag, so the refresh shows Error.
                    Senzor2Data = false;
                    Debug.Log("SENZOR2");
                    StatisticsUpdate();
                }
            }
        }

        private IEnumerator GetDataFromWeather()
        {
            // Uses the separate startTss/endTss pair, which holds the same window as
            // startTs/endTs.
            string url = string.Format("https://telemetry-server.example:443/api/plugins/telemetry/ENTITY_VIEW/86f69a60-d030-11ee-abeb-8f1f346b1bbd/values/timeseries?keys=clouds,wind_dir,wind_spd,precip,snow,vis,sunrise,sunset&startTs={0}&endTs={1}&orderBy=ASC", startTss, endTss);

            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                www.SetRequestHeader("accept", "application/json");
                www.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return www.SendWebRequest();
                Debug.Log(www);
                try
                {

                    // Hidden for every outcome, failed statuses included; only a later
                    // StatisticsUpdate call can show it again.
                    Error.SetActive(false);
                    if (www.result == UnityWebRequest.Result.Success)   
                    {
                        Services3Data = true;
                        string responseText = www.downloadHandler.text;
                        TelemetryResponse telemetry = JsonUtility.FromJson<TelemetryResponse>(responseText);
                        Debug.Log(responseText);
                        CloudsCoverage = float.Parse(telemetry.clouds[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Wind_Direction = float.Parse(telemetry.wind_dir[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Wind_Speed = float.Parse(telemetry.wind_spd[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Rain = float.Parse(telemetry.precip[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Snow = float.Parse(telemetry.snow[0].value, CultureInfo.InvariantCulture.NumberFormat);
                        Visibility = float.Parse(telemetry.vis[0].value, CultureInfo.InvariantCulture.NumberFormat);

                        // The reply must match yyyy-MM-dd HH:mm exactly. The date part is dropped
                        // below, so a value ending in 07:43 shows as 07:43.
                        sunriseDateTime = DateTime.ParseExact(telemetry.sunrise[0].value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                        sunsetDateTime = DateTime.ParseExact(telemetry.sunset[0].value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

                        Sunrise = sunriseDateTime.ToString("HH:mm");
                        Sunset = sunsetDateTime.ToString("HH:mm");

                        // Both calls run after every weather field and both sun times are set, and
                        // before the panel refresh.
                        DayNight.ChangeSunSettingsUpdate();
                        Env.UpgradeVolumetricClouds();
                        StatisticsUpdate();
                    }
                    else if (www.responseCode == 400)
                    {
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                    else if (www.responseCode == 401)
                    {
                        checkJWT = false;
                        StartCoroutine(PostRequest());
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // An empty list for any weather key ends here. Fields parsed before it keep
                    // their new values, and the rest keep their old ones.
                    Services3Data = false;
                    StatisticsUpdate();
                }
            }
        }

        /// <summary>
        /// Both panels are rewritten from the held values whatever the flags say. Since each fetch
        /// calls this, the last call decides: when sensor 1 finishes first, sensor 2 is still false
        /// and Error shows until sensor 2 and weather both succeed.
        /// </summary>
        void StatisticsUpdate()
        {

            // ToString uses the machine's current culture, so decimals may print with a comma even
            // though parsing used the invariant culture.
            string sensorStatistics = "Výška hladiny tůně: " + dist_relValue.ToString() + " cm" +
                                "\nVodní stav řeky: " + stavValue.ToString() + " cm" +
                                "\nVlhkost vzduchu: " + hum_airValue.ToString() + " %" +
                                "\nTeplota vzduchu: " + temp_airValue.ToString() + " °C" +
                                "\nTeplota ve výšce 25 cm: " + temp_1Value.ToString() + " °C" +
                                "\nTeplota ve výšce 40 cm: " + temp_2Value.ToString() + " °C" +
                                "\nTeplota ve výšce 80 cm: " + temp_3Value.ToString() + " °C";
            Statistics_Text.text = sensorStatistics;

            // Wind_Speed is rounded to two places, scaled by 3.6 and rounded again: 4.237 becomes
            // 4.24, then 15.264, and shows as 15.26 km/h.
            double roundWindSpeed = Math.Round(Wind_Speed, 2) * 3.6;
            roundWindSpeed = Math.Round(roundWindSpeed, 2);
            // Only wind and rain are rounded; the other values print as parsed.
            double roundRain = Math.Round(Rain, 2);
            
            string weatherStatistics = "Oblačnost: " + CloudsCoverage.ToString() + " %" +
                                       "\nSměr větru: " + Wind_Direction.ToString() + "°" +
                                       "\nRychlost větru: " + roundWindSpeed.ToString() + " km/h" +
                                       "\nMnožství srážek: " + roundRain.ToString() + " mm/h" +
                                       "\nMnožství sněhu: " + Snow.ToString() + " mm/h" +
                                       "\nViditelnost: " + Visibility.ToString() + " km" +
                                       "\nVýchod slunce: " + Sunrise +
                                       "\nZápad slunce: " + Sunset;
            StatisticsWeather_Text.text = weatherStatistics;

            // One false flag is enough to show Error and hide Message.
            if (Services3Data == false || Senzor2Data == false || Senzor1Data == false)
            {
                Error.SetActive(true);
                Message.SetActive(false);
                return;
            }

            Error.SetActive(false);
            Message.SetActive(true);
        }

        protected void ShowDatum()
        {
            // The .DateTime part has Unspecified kind, which ToLocalTime treats as UTC, so 10:00
            // UTC shows as 12:00 on a machine in Central European summer time.
            dateTime = DateTimeOffset.FromUnixTimeMilliseconds(TimeStampMillis).DateTime;
            dateTime = dateTime.ToLocalTime();

            // The sensor and weather panels get the same date line, built from the sensor 1
            // timestamp.
            string formattedDateTime = dateTime.ToString("dd.MM.yyyy HH:mm");

            string datumText = "Datum: " + formattedDateTime + "\n";
            Datum.text = datumText;
            DatumWeather.text = datumText;
        }

        /// <summary>
        /// One sample: ts is Unix milliseconds, and value stays a string until the fetches parse it
        /// with the invariant culture.
        /// </summary>
        [Serializable]
        public class TelemetryData
        {
            public long ts;
            public string value;
        }

        /// <summary>
        /// Field names must match the reply keys exactly for JsonUtility to fill them. An empty
        /// list makes the [0] reads throw ArgumentOutOfRangeException, which each fetch catches.
        /// </summary>
        [Serializable]
        public class TelemetryResponse
        {
            public List<TelemetryData> dist_rel;
            public List<TelemetryData> hum_air;
            public List<TelemetryData> soil_hum;
            public List<TelemetryData> temp_air;
            public List<TelemetryData> temp_1;
            public List<TelemetryData> temp_2;
            public List<TelemetryData> temp_3;
            public List<TelemetryData> ts;
            public List<TelemetryData> stav;

            public List<TelemetryData> clouds;
            public List<TelemetryData> wind_dir;
            public List<TelemetryData> wind_spd;
            public List<TelemetryData> precip;
            public List<TelemetryData> snow;
            public List<TelemetryData> sunrise;
            public List<TelemetryData> sunset;
            public List<TelemetryData> vis;
        }

        /// <summary>
        /// Login reply; only token becomes the bearer for the fetches.
        /// </summary>
        [Serializable]
        public class TokenResponse
        {
            public string token;
            public string refreshToken;
        }
    }
}
