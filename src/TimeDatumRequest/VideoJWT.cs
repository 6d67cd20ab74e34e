using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using UnityEngine.UI;
using System.Text;
using Newtonsoft.Json;
using System.Diagnostics;
using TMPro;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Debug = UnityEngine.Debug;

namespace TimeDatumRequest
{
    /// <summary>
    /// Replays the hours from 12 Dec 2023 to 20 Jan 2024 into the fields of TimestampConverter that
    /// Enviroment and DayNight read.
    /// </summary>
    public class VideoJWT : TimestampConverter
    {
        private string loginUrl = "https://telemetry.example:443/api/auth/login";
        private string jsonRequestBody = "{\"username\": \"video.user@example.com\", \"password\": \"YOUR_PASSWORD\"}";

        #region Float values
        private float soil_humValue;
        private float hum_airValue;
        private float temp_airValue;
        private float temp_1Value;
        private float temp_2Value;
        private float temp_3Value;
        #endregion

        #region Main_Function
        string accessToken; // Uložení získaného tokenu
        string refreshToken;

        string JWT_Token;

        void Start()
        {
             //Spuštění cyklu
            StartCoroutine(DataRequestLoop());
        }

        public IEnumerator DataRequestLoop()
        {
            // Počátek od 12.12
            DateTime startDate = new DateTime(2023, 12, 12, 8, 0, 0);
            DateTime endDate = new DateTime(2024, 1, 20, 13, 0, 0);

            while (startDate <= endDate)
            {
                ConvertToTimestamp(startDate);
                // Requests for one hour are not awaited here. If the login or a GET takes longer
                // than two seconds, the next hour's work overlaps it and can overwrite the shared
                // results.
                yield return new WaitForSeconds(2);

                // Přidání 1 hodiny k reprezentaci další hodiny
                startDate = startDate.AddHours(1);

                // Pokud je čas 13:00, přidat 1 den pouze k datu a nastavit čas na 08:00
                if (startDate.Hour == 13)
                {
                    // Each day covers only the hours 08:00 to 12:00, five requests in all.
                    // Example: 12 Dec 12:00 plus one hour is 13:00, which jumps to 13 Dec 08:00.
                    // On 20 Jan the 13:00 step becomes 21 Jan 08:00, which passes endDate, so
                    // 13:00 itself is never requested.
                    startDate = startDate.AddDays(1).Date + new TimeSpan(8, 0, 0);
                }
            }
        }
       
        public void ConvertToTimestamp(DateTime dateTime)
        {
            try
            {
                // Zadání časové zóny pro převod
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time");

                // Převede DateTime na UTC
                DateTime dateTimeUTC = TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone);

                // Převede DateTime na timeStamp v milisekundách
                startTs = new DateTimeOffset(dateTimeUTC).ToUnixTimeMilliseconds();
                // The window is exactly one hour. Example: startTs 1702364400000 gives endTs
                // 1702368000000.
                endTs = startTs + 3600 * 1000;

                // The weather request reads startTss and endTss: the same window.
                startTss = startTs;
                endTss = endTs;

                Debug.Log("startTs: " + startTs.ToString());
                Debug.Log("endTs: " + endTs.ToString());

                // Kontrola, zda je datum v zadaném období
                int month = dateTime.Month;
                int day = dateTime.Day;

               

                // The date is packed as MMDD so the season checks are plain integer ranges.
                // Example: 12 Dec gives 1212 and 20 Jan gives 120, so both fall into the last,
                // winter branch.
                int dateInt = month * 100 + day;

                // The ranges are 322–921 for spring and summer, 922–1202 for autumn, and
                // everything else (1203–1231 and 101–321) for winter. Together they cover every
                // day of the year.
                if (dateInt >= 322 && dateInt <= 921)
                {
                    // TryGet stores the override in the public whiteBalance field. If the profile
                    // has no White Balance override, only the colour temperature is skipped; the
                    // terrain and foliage are still switched.
                    if (volume.profile.TryGet(out whiteBalance))
                    {
                        whiteBalance.temperature.value = 40.0f;
                    }
                    WinterTerrain.SetActive(false);
                    AutumnTerrain.SetActive(false);
                    MainTerrain.drawTreesAndFoliage = true;

                }
                else if (dateInt >= 922 && dateInt <= 1202)
                {
                    if (volume.profile.TryGet(out whiteBalance))
                    {
                        whiteBalance.temperature.value = 0.0f;
                    }
                    WinterTerrain.SetActive(false);
                    AutumnTerrain.SetActive(true);
                    MainTerrain.drawTreesAndFoliage = false;


                }
                else
                {
                    if (volume.profile.TryGet(out whiteBalance))
                    {
                        whiteBalance.temperature.value = -40.0f;
                    }
                    WinterTerrain.SetActive(true);
                    AutumnTerrain.SetActive(false);
                    MainTerrain.drawTreesAndFoliage = false;
                }
            }
            catch (TimeZoneNotFoundException ex)
            {
                Debug.Log("Zadaná časová zóna neexistuje: " + ex.Message);
                return;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                Debug.Log("Zadané datum neexistuje: " + ex.Message);
                return;
            }

            StartCoroutine(PostRequest());
        }

        public IEnumerator PostRequest()
        {
            // Vytvoření objektu UnityWebRequest pro POST požadavek
            using UnityWebRequest request = new UnityWebRequest(loginUrl, "POST");

            // Převod JSON řetězce na pole bytů
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonRequestBody);

            // Nastavení obsahu JSON do PostRequest
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            // The buffer handler is needed so the token JSON can be read from downloadHandler.text
            // after the request completes.
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("accept", "application/json");
            // Odeslání požadavku
            yield return request.SendWebRequest();
            Debug.Log(request);
            // Kontrola, zda je požadavek úspěšný
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Newtonsoft parses the login body here, while the telemetry bodies use
                // JsonUtility. TokenResponse field names must match the keys "token" and
                // "refreshToken".
                var response = JsonConvert.DeserializeObject<TokenResponse>(request.downloadHandler.text);
                accessToken = response.token;
                refreshToken = response.refreshToken;

                // Nastavení JWT proměnné na accessToken tehdy až bude chceckJWT = true (pokud bude checkJWT = false tak se aktivuje stejný JWT). Videa původně měli refresh token a záměr byl udělat tak ať v daném režimu časového sledování videí si na pozadí obnovují svůj JWT a webová aplikace by nastavila refresh token této aplikace ve všech videích. To by se dalo nastavit manuelně na jedno z videí pro zajištění správného chodu.
                if (checkJWT)
                {
                    JWT_Token = accessToken;
                    // Spuštění korutiny a vyvolání GET požadavků
                    yield return StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromWeather());
                }
                else if (!checkJWT)
                {
                    checkJWT = true;

                    JWT_Token = accessToken;
                    // Spuštění korutiny a vyvolání GET požadavků
                    yield return StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromWeather());
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Chyba při odesílání požadavku: " + request.error);
            }
        }

        public IEnumerator GetDataFromSenzor1()
        {
            // Vytvoření URL pro GET požadavek s parametry startTs a endTs v rozsahu +-3600000 milisekund
            string getRequestUrl = $"https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/9e5664a0-73de-11ee-9dd7-ff55945273b1/values/timeseries?keys=dist_rel,hum_air,temp_air,temp_1,temp_2,temp_3,ts&startTs={startTs}&endTs={endTs}&orderBy=ASC";

            using (UnityWebRequest getRequest = UnityWebRequest.Get(getRequestUrl))
            {
                // Nastavení headeru pro GET požadavek
                getRequest.SetRequestHeader("accept", "application/json");
                // The telemetry service expects the JWT in X-Authorization with a "Bearer "
                // prefix, not in the standard Authorization header.
                getRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                // Odeslání GET požadavku
                yield return getRequest.SendWebRequest();
                Debug.Log(getRequest);
                // Only ArgumentOutOfRangeException is caught. A value that is not a number raises
                // FormatException, which ends the coroutine without resetting the flag.
                try
                {
                    // Kontrola, zda je GET požadavek úspěšný
                    if (getRequest.result == UnityWebRequest.Result.Success)
                    {
                        // The flag is set before parsing. If a key returns an empty array,
                        // indexing [0] throws ArgumentOutOfRangeException and the catch resets it
                        // to false. Fields parsed before the failing key keep their new values,
                        // and later ones keep the previous hour's.
                        Senzor1Data = true;
                        string responseBody = getRequest.downloadHandler.text;
                        Debug.Log(responseBody);

                        // Each key maps to a list of samples. Only the first one is used, and
                        // orderBy=ASC makes it the earliest sample in the hour.
                        var telemetryResponse = JsonUtility.FromJson<TelemetryResponse>(responseBody);

                        dist_relValue = float.Parse(telemetryResponse.dist_rel[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        hum_airValue = float.Parse(telemetryResponse.hum_air[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        temp_airValue = float.Parse(telemetryResponse.temp_air[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        temp_1Value = float.Parse(telemetryResponse.temp_1[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        temp_2Value = float.Parse(telemetryResponse.temp_2[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        temp_3Value = float.Parse(telemetryResponse.temp_3[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        // The timestamp shown is taken from dist_rel alone, so the other keys may
                        // belong to slightly different moments within the same hour.
                        TimeStampMillis = telemetryResponse.dist_rel[0].ts;
                        // Sets dateTime, which DayNight.ChangeSunSettingsUpdate reads.
                        ShowDatum();
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    Senzor1Data = false;
                    Debug.Log("SENZOR1");
                }
            }
        }


        private IEnumerator GetDataFromSenzor2()
        {
            // Vytvoření URL pro GET požadavek s parametry startTs a endTs v rozsahu +-3600000 milisekund
            string getRequestUrl = $"https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/d8fffca0-8b9f-11ee-b069-b374078965de/values/timeseries?keys=stav&startTs={startTs}&endTs={endTs}&orderBy=ASC";

            using (UnityWebRequest getRequest = UnityWebRequest.Get(getRequestUrl))
            {
                // Nastavení headeru pro GET požadavek
                getRequest.SetRequestHeader("accept", "application/json");
                getRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                // Odeslání GET požadavku
                yield return getRequest.SendWebRequest();
                Debug.Log(getRequest);
                try
                {
                    // Kontrola, zda je GET požadavek úspěšný
                    if (getRequest.result == UnityWebRequest.Result.Success)
                    {
                        Senzor2Data = true;
                        string responseBody = getRequest.downloadHandler.text;
                        var telemetryResponse = JsonUtility.FromJson<TelemetryResponse>(responseBody);
                        Debug.Log(responseBody);
                        stavValue = float.Parse(telemetryResponse.stav[0].value, System.Globalization.CultureInfo.InvariantCulture);

                        // Aktualizace okamžité (výšky a složistosti depth objektu -> zlepšuje chod pokud je zvolen pozdější termín hodiny z velkými výškami a objemem mraků.
                        Env.UpgradeHeightAfterCall(); 
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    Senzor2Data = false;
                    Debug.Log("SENZOR2");
                }
            }
        }

        private IEnumerator GetDataFromWeather()
        {
            // Vytvoření URL pro GET požadavek
            string getRequestUrl = $"https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/86f69a60-d030-11ee-abeb-8f1f346b1bbd/values/timeseries?keys=clouds,wind_dir,wind_spd,precip,snow,vis,sunrise,sunset&startTs={startTss}&endTs={endTss}&orderBy=ASC";
            
            using (UnityWebRequest getRequest = UnityWebRequest.Get(getRequestUrl))
            {
                // Nastavení headeru pro GET požadavek
                getRequest.SetRequestHeader("accept", "application/json");
                getRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                // Odeslání GET požadavvvku
                yield return getRequest.SendWebRequest();
                Debug.Log(getRequest);

                try
                {
                    // The error object is hidden before the result is checked, so it stays hidden
                    // even when this request fails.
                    Error.SetActive(false);
                    // Kontrola, zda je GET požadavek úspěšný
                    if (getRequest.result == UnityWebRequest.Result.Success)
                    {

                        Services3Data = true; //Do In-game se zapíše data z API - vyhne se to nullům a jiným problémům pro begginery textů

                        string responseBody = getRequest.downloadHandler.text;
                        var telemetryResponse = JsonUtility.FromJson<TelemetryResponse>(responseBody);
                        Debug.Log(responseBody);

                        // Cloud coverage must be assigned before UpgradeVolumetricClouds below
                        // runs, because that call comes last in this block.
                        CloudsCoverage = float.Parse(telemetryResponse.clouds[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        Wind_Direction = float.Parse(telemetryResponse.wind_dir[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        Wind_Speed = float.Parse(telemetryResponse.wind_spd[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        Rain = float.Parse(telemetryResponse.precip[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        Snow = float.Parse(telemetryResponse.snow[0].value, System.Globalization.CultureInfo.InvariantCulture);
                        Visibility = float.Parse(telemetryResponse.vis[0].value, System.Globalization.CultureInfo.InvariantCulture);

                        #region Sunrise/Sunset
                        // Převzetí sunrise
                        sunriseDateTime = DateTime.ParseExact(telemetryResponse.sunrise[0].value, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        // Převzetí sunset
                        sunsetDateTime = DateTime.ParseExact(telemetryResponse.sunset[0].value, "yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                        // Only the clock part is kept for display. The full DateTime values stay
                        // in sunriseDateTime and sunsetDateTime.
                        Sunrise = sunriseDateTime.ToString("HH:mm");
                        Sunset = sunsetDateTime.ToString("HH:mm");

                        // The sun is updated only after both times parsed. A missing sunrise or
                        // sunset sample skips this step and the cloud update.
                        DayNight.ChangeSunSettingsUpdate();
                        #endregion

                        Env.UpgradeVolumetricClouds();
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Unlike the sensor fetches, this one logs nothing on an empty array. Only the
                    // flag shows the failure.
                    Services3Data = false;
                }
            }
        }

        #endregion
    }
}
