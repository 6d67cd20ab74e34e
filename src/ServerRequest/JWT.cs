/*
 * Logs in to a telemetry server, reads the latest values from three entity views, and shows them
 * in text fields and the console. After a successful read it reads them all again 900 seconds
 * later. Start posts the login, and PostRequest stores the access token in JWT_Token and starts
 * the three reader coroutines, which send it as a bearer header. Each reader parses the first
 * entry of its keys into public fields, redraws the text through StatisticsUpdate and asks
 * ScheduleRefresh for the next round. A 400 or 401 from a reader starts a new login, which starts
 * all three readers again, while refreshPending makes sure that several successes in one round
 * schedule only one refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Text;
using TMPro;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Globalization;

namespace ServerRequest
{
    /// <summary>
    /// Needs to be a component on a GameObject, because Start and the coroutines come from
    /// MonoBehaviour. The text fields and console are used without null checks, so they must be
    /// assigned before Start runs.
    /// </summary>
    public class JWT : MonoBehaviour
    {
        /// <summary>
        /// StatisticsUpdate rewrites this with a multi-line summary on every successful read; the
        /// fields below each get a single value.
        /// </summary>
        public TMP_Text Statistics_Text;
        public TMP_Text RiverHigh_Text;
        public TMP_Text PondsHigh_Text;
        public TMP_Text TempAir_Text;
        /// <summary>
        /// StatisticsUpdate writes the air humidity text into this field, not a soil value.
        /// </summary>
        public TMP_Text TempSoil_Text;
        public TMP_Text Datum; 
        public Console console;

  
        private string loginUrl = "https://telemetry.example:443/api/auth/login";
        private string jsonRequestBody = "{\"username\": \"user@telemetry.example\", \"password\": \"<PASSWORD>\"}";

        /// <summary>
        /// The latest parsed readings. They are 0 before the first successful read and otherwise
        /// keep their last value until a later success overwrites them, so a failed round leaves
        /// the old numbers on screen.
        /// </summary>
        public float dist_relValue;
        public float soil_humValue;
        public float soil_tempValue;
        public float rain_tempValue;
        public float hum_airValue;
        public float temp_airValue;
        public float temp_1Value;
        public float temp_2Value;
        public float temp_3Value;
        /// <summary>
        /// Filled only by the second reader, from its stav key.
        /// </summary>
        public float stavValue; 

        /// <summary>
        /// Milliseconds since the Unix epoch of the first dist_rel sample from the first view;
        /// ShowDatum and the season flags are both derived from it.
        /// </summary>
        public  long TimeStampMillis; 
        /// <summary>
        /// Filled only by the third reader. Wind_Speed is shown multiplied by 3.6 and labelled
        /// km/h, which is the factor from metres per second.
        /// </summary>
        public float CloudsCoverage;
        public float Wind_Direction;
        public float Wind_Speed;
        public float Rain;
        public float Snow;
        /// <summary>
        /// Hold only the HH:mm part of the parsed times; the DateTime fields below keep the full
        /// date.
        /// </summary>
        public string Sunrise;
        public string Sunset;
        public DateTime sunriseDateTime;
        public DateTime sunsetDateTime; 

        /// <summary>
        /// After each successful read of the first view exactly one of these is true; before that
        /// all three are false.
        /// </summary>
        public bool summerspring;
        public bool autumn;
        public bool winter;

        /// <summary>
        /// Copied from accessToken on every successful login; each reader reads JWT_Token when it
        /// builds its request, so readers started after a relogin send the new token.
        /// </summary>
        private string accessToken;
        private string refreshToken;
        private string JWT_Token;
        public bool checkJWT = true;
        /// <summary>
        /// True from the moment a refresh is scheduled until its 900-second wait ends, so only one
        /// RefreshData runs at a time.
        /// </summary>
        private bool refreshPending;
    
        /// <summary>
        /// Writes the welcome text to the console and then starts the login, which is the only way
        /// the readers are first started.
        /// </summary>
        public void Start()
        {
            console.LogMessage("Vítejte v aplikaci DIGITAL TWINS - Litovelské Pomoraví!");
            console.LogMessage("Autorem práce je Jan Novák, kontakt na něj najdete v sekci 'O aplikaci'.");
            console.LogMessage("Nacházíte se nedaleko malebné obce Střeň, která leží 12 km severozápadně od města Olomouce.");
            console.LogMessage("Nyní jste se objevili v hlavním menu.");
            console.LogMessage("Zde můžete zjistit základní informace o aktuálním stavu vybrané lokality Litovelského pomoraví, nebo rovnou přejít do hlavní části aplikace.");
            console.LogMessage("Po kliknutí na tlačítko 'vizualizace' se dostanete do hlavní scény!");
            console.LogMessage("Nebo využijte interaktivního uživatelského rozhraní a teleportujte se přímo k senzorům!");
            console.LogMessage("Prosím, nezapomeňte, že je nutné mít po celou dobu zapnutý internet!");
            console.LogMessage("Jakmile se teleportujete do hlavního příběhu, kde uvidíte statistiky podrobných telemetrických dat, věnujte pozornost ovládání a grafickému nastavení.");
            console.LogMessage("Nedá-li se Vám pohybovat, nastavte si citlivost myši podle svých preferencí a vyresetujte základní rychlost!");
            console.LogMessage("V následující scéně si můžete zvolit předvybrané události (a překreslit si tím scénu) podle ročního období nebo podle stupně povodňové aktivity.");
            console.LogMessage("Dále máte možnost si zvolit vlastní datum a na základě Vašeho požadavku se Vám ihned překreslí scéna podle dat ze senzorů.");
            console.LogMessage("Tak ať se Vám tu líbí!");
            // Runs as a coroutine so that the frame is not blocked while the login request is in
            // flight.
            StartCoroutine(PostRequest());
        }

        /// <summary>
        /// Deserialized with Newtonsoft from the login reply; missing keys leave the fields null.
        /// </summary>
        [Serializable]
        public class TokenResponse
        {
            public string token;
            public string refreshToken;
        }

        /// <summary>
        /// One sample of a key: a timestamp in milliseconds and the value as text, which is why
        /// every reader parses numbers from strings.
        /// </summary>
        [Serializable]
        public class TelemetryData
        {
            public long ts; 
            public string value;
        }

        /// <summary>
        /// The keys of one timeseries reply; each view returns only some of them. A reader indexes
        /// [0] without checking, so a key that is absent or empty throws and ends that reader
        /// before it redraws or schedules a refresh.
        /// </summary>
        [Serializable]
        public class TelemetryResponse
        {
            public List<TelemetryData> dist_rel;
            public List<TelemetryData> hum_air;
            public List<TelemetryData> rain;
            public List<TelemetryData> soil_hum;
            public List<TelemetryData> soil_temp;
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
        /// Posts the login body and, on success, starts all three readers with the new token; the
        /// same method serves the first login and every relogin.
        /// </summary>
        private IEnumerator PostRequest()
        {
            using UnityWebRequest request = new UnityWebRequest(loginUrl, "POST");
            // The body is sent as raw UTF-8 bytes with a JSON content type, not as a form.
            byte[] bodyRaw = new UTF8Encoding().GetBytes(jsonRequestBody);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("accept", "application/json");


            // The coroutine resumes here once the request has completed or failed. The request
            // is disposed when the coroutine ends, as the sensor requests are.
            yield return request.SendWebRequest();

            Debug.Log(request);

            if (request.result == UnityWebRequest.Result.Success)
            {
                string jsonResponse = request.downloadHandler.text;
                // The reply is read with Newtonsoft here, while the readers use Unity's
                // JsonUtility for their replies.
                TokenResponse tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(jsonResponse);

                accessToken = tokenResponse.token;
                refreshToken = tokenResponse.refreshToken;

                // On the first login checkJWT is true. A 400 or 401 from any sensor request sets
                // it to false before logging in again; the relogin sets it back and sends the new
                // access token, since the refresh token is no bearer for the reads.
                if (checkJWT == true)
                {
                    JWT_Token = accessToken;
                    StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromSenzor3());
                }
                else if (checkJWT == false)
                {
                    checkJWT = true;
                    JWT_Token = accessToken;
                    StartCoroutine(GetDataFromSenzor1());
                    StartCoroutine(GetDataFromSenzor2());
                    StartCoroutine(GetDataFromSenzor3());
                }

            }
            else
            {
                // Nothing retries the login from this branch and no readers are started, so if a
                // relogin fails here, updates stop.
                Debug.LogError("Chyba při odesílání požadavku: " + request.error);
            }
        }

        /// <summary>
        /// Called by every successful reader; only the first call in a round starts RefreshData,
        /// and later calls return at once while refreshPending is set.
        /// </summary>
        private void ScheduleRefresh()
        {
            if (refreshPending)
            {
                return;
            }
            refreshPending = true;
            StartCoroutine(RefreshData());
        }

        IEnumerator RefreshData()
        {
            // 900 seconds is 15 minutes between the last scheduling success and the next round.
            yield return new WaitForSeconds(900);
            // Cleared before the readers start, so the first of them to succeed can schedule the
            // following round.
            refreshPending = false;
            console.LogMessage("Kontrola aktuálnosti dat.");
            StartCoroutine(GetDataFromSenzor1());
            StartCoroutine(GetDataFromSenzor2());
            StartCoroutine(GetDataFromSenzor3());
        }
        /// <summary>
        /// Reads the first view: pond level, soil and air values and the record timestamp. It also
        /// sets the date text and season flags.
        /// </summary>
        private IEnumerator GetDataFromSenzor1()
        {
            string url = "https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/9e5664a0-73de-11ee-9dd7-ff55945273b1/values/timeseries";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                webRequest.SetRequestHeader("accept", "application/json");
                webRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return webRequest.SendWebRequest();

                Debug.Log(webRequest);
                if (webRequest.result == UnityWebRequest.Result.Success)
                {

                    console.LogMessage("Požadavek byl v pořádku odeslán na server - senzor1.");
                    string jsonResponse = webRequest.downloadHandler.text;
                    TelemetryResponse response = JsonUtility.FromJson<TelemetryResponse>(jsonResponse);
                    Debug.Log(jsonResponse);

                    // The invariant culture makes "12.5" parse as twelve and a half on every
                    // device; a culture with a decimal comma would reject it or read it
                    // differently.
                    dist_relValue = float.Parse(response.dist_rel[0].value, CultureInfo.InvariantCulture);
                    soil_humValue = float.Parse(response.soil_hum[0].value, CultureInfo.InvariantCulture);
                    soil_tempValue = float.Parse(response.soil_temp[0].value, CultureInfo.InvariantCulture);
                    rain_tempValue = float.Parse(response.rain[0].value, CultureInfo.InvariantCulture);
                    hum_airValue = float.Parse(response.hum_air[0].value, CultureInfo.InvariantCulture);
                    temp_airValue = float.Parse(response.temp_air[0].value, CultureInfo.InvariantCulture);
                    temp_1Value = float.Parse(response.temp_1[0].value, CultureInfo.InvariantCulture);
                    temp_2Value = float.Parse(response.temp_2[0].value, CultureInfo.InvariantCulture);
                    temp_3Value = float.Parse(response.temp_3[0].value, CultureInfo.InvariantCulture);

                    TimeStampMillis = response.dist_rel[0].ts; 
                    // The season flags that DayNight reads follow the record's local month and
                    // day, with the ranges that TimestampConverter uses.
                    DateTime recordDate = DateTimeOffset.FromUnixTimeMilliseconds(TimeStampMillis).LocalDateTime;
                    // Packs month and day into one number, e.g. 22 March gives 3*100+22 = 322 and
                    // 2 December gives 1202, so season ranges compare as plain integers.
                    int monthDayValue = recordDate.Month * 100 + recordDate.Day;
                    summerspring = monthDayValue >= 322 && monthDayValue <= 921;
                    autumn = monthDayValue >= 922 && monthDayValue <= 1202;
                    // Everything outside the two ranges, e.g. 15 January as 115 or 3 December as
                    // 1203, counts as winter.
                    winter = !summerspring && !autumn;

                    // These ToString calls use the device culture, so the console may show a
                    // decimal comma even though parsing used a point.
                    console.LogMessage("Výška hladiny tůně: " + dist_relValue.ToString() + " cm");
                    console.LogMessage("Půdní vlhkost: " + soil_humValue.ToString() + " %");
                    console.LogMessage("Teplota půdy: " + soil_tempValue.ToString() + " °C");
                    console.LogMessage("Množství srážek: " + rain_tempValue.ToString() + " mm");
                    console.LogMessage("Vlhkost vzduchu: " + hum_airValue.ToString() + " %");
                    console.LogMessage("Teplota vzduchut: " + temp_airValue.ToString() + " °C");
                    console.LogMessage("Teplota vzduchu v 25 cm: " + temp_1Value.ToString() + " °C");
                    console.LogMessage("Teplota vzduchu v 40 cm " + temp_2Value.ToString() + " °C");
                    console.LogMessage("Teplota vzduchu v 80 cm: " + temp_3Value.ToString() + " °C");
                    // The date is shown before the statistics are redrawn, and only after every
                    // field of this reply parsed without throwing.
                    ShowDatum();
                    StatisticsUpdate();
                    ScheduleRefresh();

                }
                else if (webRequest.responseCode == 400)
                {
                    checkJWT = false;
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Obnovujeme komuinikaci se serverem...");
                    StartCoroutine(PostRequest());
                }
                else if (webRequest.responseCode == 401)
                {
                    checkJWT = false;
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Obnovujeme komuinikaci se serverem...");
                    StartCoroutine(PostRequest());
                }
                else if(webRequest.responseCode == 500)
                {
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Prosím, vypněte a znovu zapněte aplikaci!");
                }
            }
        }

        /// <summary>
        /// Reads the second view, whose only value used is the river level in stav.
        /// </summary>
        private IEnumerator GetDataFromSenzor2()
        {
            string url = "https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/d8fffca0-8b9f-11ee-b069-b374078965de/values/timeseries";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                webRequest.SetRequestHeader("accept", "application/json");
                webRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return webRequest.SendWebRequest();

                Debug.Log(webRequest);

                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    console.LogMessage("Požadavek byl v pořádku odeslán na server - senzor2.");
                    string jsonResponse = webRequest.downloadHandler.text;
                    TelemetryResponse response = JsonUtility.FromJson<TelemetryResponse>(jsonResponse);
                    Debug.Log(jsonResponse);

                    // This is the only field this reader changes; the statistics text below mixes
                    // it with whatever the other readers last stored.
                    stavValue = float.Parse(response.stav[0].value, CultureInfo.InvariantCulture);

                    console.LogMessage("Výška hladiny řeky: " + stavValue.ToString() + " cm");
                    // Redraws everything, so a field from a reader that has not finished yet still
                    // shows its previous value or 0.
                    StatisticsUpdate();
                    ScheduleRefresh();
                }
                else if (webRequest.responseCode == 400)
                {
                    checkJWT = false;
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Obnovujeme komuinikaci se serverem...");
                    StartCoroutine(PostRequest());
                }
                else if (webRequest.responseCode == 401)
                {
                    checkJWT = false;
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Obnovujeme komuinikaci se serverem...");
                    StartCoroutine(PostRequest());
                }
                else if (webRequest.responseCode == 500)
                {
                    console.LogMessage("Chyba při provádění GET požadavku: " + webRequest.error);
                    console.LogMessage("Prosím, vypněte a znovu zapněte aplikaci!");
                }
            }
        }
        /// <summary>
        /// Reads the weather values (cloud cover, wind speed and direction, precipitation, snow,
        /// sunrise and sunset) from the third entity view. Unlike the other two readers, it writes
        /// nothing to the console and has no branch for a 500.
        /// </summary>
        private IEnumerator GetDataFromSenzor3()
        {
            string url = "https://telemetry.example:443/api/plugins/telemetry/ENTITY_VIEW/86f69a60-d030-11ee-abeb-8f1f346b1bbd/values/timeseries";

            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                webRequest.SetRequestHeader("accept", "application/json");
                webRequest.SetRequestHeader("X-Authorization", "Bearer " + JWT_Token);

                yield return webRequest.SendWebRequest();

                Debug.Log(webRequest);
                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    string jsonResponse = webRequest.downloadHandler.text;
                    TelemetryResponse response = JsonUtility.FromJson<TelemetryResponse>(jsonResponse);
                    Debug.Log(jsonResponse);


                    // Numeric weather values are parsed with the invariant culture, as in the
                    // first reader.
                    CloudsCoverage = float.Parse(response.clouds[0].value, CultureInfo.InvariantCulture);
                    Wind_Speed = float.Parse(response.wind_spd[0].value, CultureInfo.InvariantCulture);
                    Rain = float.Parse(response.precip[0].value, CultureInfo.InvariantCulture);
                    Wind_Direction = float.Parse(response.wind_dir[0].value, CultureInfo.InvariantCulture);
                    Snow = float.Parse(response.snow[0].value, CultureInfo.InvariantCulture);
                    // ParseExact needs exactly "yyyy-MM-dd HH:mm"; any other layout throws
                    // FormatException and this reader stops before redrawing or scheduling a
                    // refresh.
                    sunriseDateTime = DateTime.ParseExact(response.sunrise[0].value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    sunsetDateTime = DateTime.ParseExact(response.sunset[0].value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    // Only the clock time is kept for display; the date part is dropped.
                    Sunrise = sunriseDateTime.ToString("HH:mm");
                    Sunset = sunsetDateTime.ToString("HH:mm");
                    StatisticsUpdate();
                    ScheduleRefresh();
                }
                else if (webRequest.responseCode == 400)
                {
                    checkJWT = false;
                    StartCoroutine(PostRequest());
                }
                else if (webRequest.responseCode == 401)
                {
                    checkJWT = false;
                    StartCoroutine(PostRequest());
                }
            }
        }

        /// <summary>
        /// Builds every display string from the current fields. Each reader calls it, so it can run
        /// up to three times per round with partly updated values.
        /// </summary>
        private void StatisticsUpdate()
        {
            // The speed is rounded before and after conversion, e.g. 4.256 becomes 4.26, then
            // 15.336, then 15.34 km/h.
            double roundedValue_1 = Math.Round(Wind_Speed, 2);
            double Wind_kmh = roundedValue_1 * 3.6;
            double Wind = Math.Round(Wind_kmh, 2);
            // Rounded to two decimals, e.g. 0.456 is shown as 0.46.
            double Rain_round = Math.Round(Rain, 2);

            string statistics =
            "Data ze senzorů:\n" +
            "Výška hladiny tůně: " + dist_relValue.ToString() + " cm\n" +
            "Výška hladiny řeky: " + stavValue.ToString() + " cm\n" +
            "Vlhkost vzduchu: " + hum_airValue.ToString() + " %\n" +
            "Teplota vzduchu (2m): " + temp_airValue.ToString() + " °C\n" +
            "\n" +
            "Data z weatherbit.io:" +
            "\nOblačnost: " + CloudsCoverage.ToString() + " %\n" +
            "Rychlost větru: " + Wind.ToString() + " km/h\n" +
            "Množství srážek: " + Rain_round.ToString() + " mm/h";

            // The summary goes to one field; the four single values below each go to their own
            // field.
            Statistics_Text.text = statistics;


            string tempAir = "Teplota \nvzduchu (2m)\n"  + temp_airValue.ToString() + "°C\n";
            TempAir_Text.text = tempAir;

            string pondsHigh = "Výška\nhladiny\ntůně\n" + dist_relValue.ToString() + "cm\n";
            PondsHigh_Text.text = pondsHigh;

            string humAir = "Vlhkost\nvzduchu\n" + hum_airValue.ToString() + "%\n";
            // The air humidity text goes into TempSoil_Text.
            TempSoil_Text.text = humAir;

            string riverHigh = "Výška\nhladiny\nřeky\n" + stavValue.ToString() + "cm\n";
            RiverHigh_Text.text= riverHigh;
        }

        /// <summary>
        /// Shows the record time of the first view's dist_rel sample in local time.
        /// </summary>
        private void ShowDatum()
        {

            // The DateTime here has an unspecified kind but holds UTC. ToLocalTime treats an
            // unspecified kind as UTC, so the next line converts it to the device's time zone.
            DateTime timestampDateTime = DateTimeOffset.FromUnixTimeMilliseconds(TimeStampMillis).DateTime;
            timestampDateTime = timestampDateTime.ToLocalTime();

            // Day first with a 24-hour clock, e.g. 05.07.2024 14:30, no matter what the device
            // culture is.
            string formattedDateTime = timestampDateTime.ToString("dd.MM.yyyy HH:mm");

            string local = "Datum zaznamenání: " + formattedDateTime + "\n";
            Datum.text = local;
        }
    }
}
