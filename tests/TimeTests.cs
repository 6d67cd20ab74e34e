using System;
using Env;
using Sun;
using TelemetryServer;
using TimeDatumRequest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

/// <summary>
/// A chosen hour, the preset events and the timelapse, read from the telemetry server's stand-in
/// with its shipped data and drawn through the main and video scenes.
/// </summary>
public class TimeTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test has its own server on its own free
    /// port.
    /// </summary>
    private readonly Server server;

    public TimeTests()
    {
        Host.Reset();
        // Telemetry.Start sets the process-wide TELEMETRY_URL to this server's port, so it has to
        // run before StartMainScene loads a scene.
        server = Telemetry.Start();
    }

    public void Dispose()
    {
        // xUnit calls Dispose after every test, even one whose assert failed, so no server
        // outlives its test.
        server.Dispose();
    }

    private static T Find<T>(string name) => Host.Find(name).GetComponent<T>();

    private static string Local(int year, int month, int day, int hourUtc)
    {
        // Expected dates are built from a UTC hour and shown in the machine's zone, so 10:00 UTC
        // on 1 Apr 2024 reads 01.04.2024 12:00 under UTC+2.
        return new DateTime(year, month, day, hourUtc, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy HH:mm");
    }

    private static TimestampConverter StartMainScene(bool video = false)
    {
        // With video set, the converter found afterwards is the video variant, a VideoJWT, as the
        // video test asserts.
        Scenes.MainScene(video);
        Host.Frame(0.02f);
        Host.Settle();
        Host.Run(0.5f);
        return Find<TimestampConverter>("TimestampConverter");
    }

    private static void Pick(TimestampConverter time, int year, int month, int day, int hour)
    {
        // Dropdown values are offsets: years start at 2023, and months and days at 1, so 1 Apr
        // 2024 is 1, 3 and 0; the hour value is the hour itself.
        time.yearDropdown.value = year - 2023;
        time.monthDropdown.value = month - 1;
        time.dayDropdown.value = day - 1;
        time.hourDropdown.value = hour;
        time.convertButton.onClick.Invoke();
        Host.Settle();
    }

    /// <summary>
    /// The sun is on at the angle of the sample's local time of day, from 185° at sunrise to -5° at
    /// sunset.
    /// </summary>
    private static void AssertSun(DateTime sampleUtc, TimeSpan sunrise, TimeSpan sunset)
    {
        DayNight dayNight = Find<DayNight>("DayNight");
        TimeSpan now = sampleUtc.ToLocalTime().TimeOfDay;
        Assert.True(dayNight.Sun.enabled);
        Assert.False(dayNight.night);
        // TimeSpan division gives the share of daylight passed: under UTC+2, 12:00 is 438 of the
        // 765 minutes from 04:42 to 17:27, so the angle is 185 - 190 × 0.5725 ≈ 76.22.
        Assert.Equal(185f - 190f * (float)((now - sunrise) / (sunset - sunrise)), dayNight.sunAngle, 2);
    }

    private static float WhiteBalance()
    {
        Find<Volume>("Volume").profile.TryGet(out WhiteBalance balance);
        return balance.temperature.value;
    }

    [Fact]
    public void ChosenHour_ShowsItsDataAndRedrawsTheScene()
    {
        TimestampConverter time = StartMainScene();
        Enviroment env = Find<Enviroment>("Enviroment");

        // 1 Apr 2024 12:00 in Central Europe is 10:00 UTC.
        Pick(time, 2024, 4, 1, 12);

        Assert.StartsWith("Výška hladiny tůně: 43.2 cm\nVodní stav řeky: 147 cm", time.Statistics_Text.text);
        Assert.StartsWith("Oblačnost: 60 %\nSměr větru: 150°\nRychlost větru: 14.04 km/h", time.StatisticsWeather_Text.text);
        Assert.EndsWith("Východ slunce: 04:42\nZápad slunce: 17:27", time.StatisticsWeather_Text.text);
        Assert.Equal("Datum: " + Local(2024, 4, 1, 10) + "\n", time.Datum.text);
        Assert.False(time.Error.activeSelf);
        Assert.True(time.Message.activeSelf);

        Assert.True(env.River1.activeSelf);
        Assert.Equal(46.77f, env.River1.transform.position.y, 3);
        Assert.Equal(60f, env.CloudsCoverage);
        AssertSun(new DateTime(2024, 4, 1, 10, 0, 0, DateTimeKind.Utc), new TimeSpan(4, 42, 0), new TimeSpan(17, 27, 0));

        Assert.Equal(40f, WhiteBalance());
        Assert.False(time.WinterTerrain.activeSelf || time.AutumnTerrain.activeSelf);
        Assert.True(time.MainTerrain.drawTreesAndFoliage);
    }

    [Fact]
    public void ChosenHour_ChecksTheDateMissingDataAndRelogin()
    {
        TimestampConverter time = StartMainScene();

        // A year a century ahead brings up the catch error and leaves the statistics text null.
        Pick(time, 2123, 1, 1, 12);
        Assert.True(time.CatchError.activeSelf);
        Assert.Null(time.Statistics_Text.text);

        // This rejected date shows the date error instead and hides the error left by the previous
        // pick.
        Pick(time, 2023, 6, 2, 3);
        Assert.True(time.CatchErrorDatum.activeSelf);
        Assert.False(time.CatchError.activeSelf);
        Assert.Null(time.Statistics_Text.text);

        // 1 Jun 2024 12:00, after a good hour: no view has a sample for it.
        Pick(time, 2024, 4, 1, 12);
        Assert.True(time.Message.activeSelf);
        // The good hour before turned Message on, so this pick shows an empty hour turning it off
        // and Error on.
        Pick(time, 2024, 6, 1, 12);
        Assert.False(time.CatchErrorDatum.activeSelf);
        Assert.True(time.Error.activeSelf);
        Assert.False(time.Message.activeSelf);

        // After a read's 401 the next login reads with its new access token.
        time.checkJWT = false;
        Pick(time, 2024, 4, 1, 12);
        Assert.True(time.Message.activeSelf);
        // Message shown and checkJWT back at true mean the read went through after the relogin.
        Assert.True(time.checkJWT);
    }

    [Fact]
    public void Preset_ReadsItsFixedHourWithItsSeasonLook()
    {
        TimestampConverter time = StartMainScene();
        Enviroment env = Find<Enviroment>("Enviroment");

        time.ButtonSPA3();
        Host.Settle();

        // The preset's start is 26 Dec 2023 11:00 UTC in Unix milliseconds, the same hour the date
        // text shows.
        Assert.Equal(1703588400000, TimestampConverter.startTs);
        Assert.Equal("Datum: " + Local(2023, 12, 26, 11) + "\n", time.Datum.text);
        Assert.Contains("Vodní stav řeky: 236 cm", time.Statistics_Text.text);
        Assert.True(env.River.activeSelf);
        Assert.Equal(47.66f, env.River.transform.position.y, 3);
        AssertSun(new DateTime(2023, 12, 26, 11, 0, 0, DateTimeKind.Utc), new TimeSpan(6, 46, 0), new TimeSpan(14, 59, 0));
        // This winter hour gives a white balance of -40 against 40 in April, the winter terrain
        // and no trees or foliage.
        Assert.True(time.winter);
        Assert.Equal(-40f, WhiteBalance());
        Assert.True(time.WinterTerrain.activeSelf);
        Assert.False(time.MainTerrain.drawTreesAndFoliage);
    }

    [Fact]
    public void Video_DrawsEachHourFromItsOwnWindows()
    {
        TimestampConverter video = StartMainScene(video: true);
        Enviroment env = Find<Enviroment>("Enviroment");

        // Its second hour, 12 Dec 2023 09:00 in Central Europe (08:00 UTC), 2 s after the first.
        Host.Run(2f);

        Assert.IsType<VideoJWT>(video);
        // Both start fields hold 12 Dec 2023 08:00 UTC in Unix milliseconds, the video's second
        // hour.
        Assert.Equal(1702368000000, TimestampConverter.startTs);
        Assert.Equal(1702368000000, TimestampConverter.startTss);
        Assert.Equal(172f, video.stavValue);
        Assert.Equal(47.02f, env.River1.transform.position.y, 3);
        Assert.Equal(95f, env.CloudsCoverage);
        Assert.True(env.Snow_Effect.activeSelf);
        Assert.Equal(new DateTime(2023, 12, 12, 8, 0, 0, DateTimeKind.Utc).ToLocalTime(), video.dateTime);
        AssertSun(new DateTime(2023, 12, 12, 8, 0, 0, DateTimeKind.Utc), new TimeSpan(6, 36, 0), new TimeSpan(14, 55, 0));
        Assert.Equal(-40f, WhiteBalance());
    }
}
