/*
 * Builds the menu scene for each test and finds its JWT. Each test then starts the telemetry
 * server with its own settings before the first frame, and checks the console text, the value
 * texts or the captured log. The cases are a normal start, a refresh after 900 s with an expired
 * token, a missing data file and a refused login.
 */
using System;
using System.IO;
using ServerRequest;
using TelemetryServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu's live data: the menu scene's JWT with its Console and texts, against the telemetry
/// server's stand-in.
/// </summary>
public class MenuTests
{
    private readonly JWT jwt;

    public MenuTests()
    {
        Host.Reset();
        Scenes.Menu();
        jwt = Host.Find("JWT").GetComponent<JWT>();
    }

    /// <summary>
    /// Reads the console's TMP_Text through the JWT, so the tests see the messages as the menu
    /// shows them.
    /// </summary>
    private string ConsoleText => jwt.console.Console_Text.text;

    [Fact]
    public void Menu_ShowsTheWelcomeAndTheLatestValues()
    {
        using Server server = Telemetry.Start();
        Host.Frame(0.02f);
        Host.Settle();

        Assert.StartsWith("Vítejte v aplikaci DIGITAL TWINS", ConsoleText);
        Assert.Contains("Výška hladiny tůně: 47.9 cm", ConsoleText);
        Assert.Contains("Výška hladiny řeky: 149 cm", ConsoleText);
        Assert.Contains("Oblačnost: 70 %\nRychlost větru: 15.84 km/h", jwt.Statistics_Text.text);
        Assert.Equal("Výška\nhladiny\nřeky\n149cm\n", jwt.RiverHigh_Text.text);
        Assert.Equal("Výška\nhladiny\ntůně\n47.9cm\n", jwt.PondsHigh_Text.text);
        Assert.Equal("Teplota \nvzduchu (2m)\n4.7°C\n", jwt.TempAir_Text.text);
        Assert.Equal("Vlhkost\nvzduchu\n82%\n", jwt.TempSoil_Text.text);
        // The instant is built in UTC and converted with ToLocalTime to match the local time the
        // menu writes, so the expected text holds in any machine's time zone.
        string recorded = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy HH:mm");
        Assert.Equal("Datum zaznamenání: " + recorded + "\n", jwt.Datum.text);
    }

    [Fact]
    public void Refresh_After900sReadsAgainAndRelogsInOnAnExpiredToken()
    {
        string data = Path.GetTempFileName();
        // The test works on a copy, so the row appended below leaves the shared telemetry.csv
        // unchanged.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "telemetry.csv"), data, true);
        using Server server = Telemetry.Start(settings =>
        {
            settings.DataFile = data;
            // With a one-second token and the 1200 ms sleep below, the token has expired by the
            // 900 s frame, which brings the 401 and the new login.
            settings.TokenLifetimeSeconds = 1;
        });
        Host.Frame(0.02f);
        Host.Settle();
        File.AppendAllText(data, "d8fffca0-8b9f-11ee-b069-b374078965de,stav,1796122800000,151\n");
        System.Threading.Thread.Sleep(1200);

        Host.Frame(900f);
        Host.Settle();

        Assert.Contains("Kontrola aktuálnosti dat.", ConsoleText);
        Assert.Contains("HTTP/1.1 401 Unauthorized\nObnovujeme komuinikaci se serverem...", ConsoleText);
        Assert.True(jwt.checkJWT);
        // The value 151 is in the appended row, so this shows the refresh read the file again.
        Assert.Equal(151f, jwt.stavValue);
        File.Delete(data);
    }

    [Fact]
    public void UnreadableData_WritesTheRestartMessage()
    {
        using Server server = Telemetry.Start(settings => settings.DataFile = "missing.csv");
        Host.Frame(0.02f);
        Host.Settle();

        Assert.Contains("HTTP/1.1 500 Internal Server Error\nProsím, vypněte a znovu zapněte aplikaci!", ConsoleText);
    }

    [Fact]
    public void RefusedLogin_IsLoggedAndFetchesNothing()
    {
        using Server server = Telemetry.Start(settings => settings.Users.Clear());
        StringWriter log = new StringWriter();
        // Standard output is redirected into log so the assertions can search what was written.
        System.Console.SetOut(log);
        Host.Frame(0.02f);
        Host.Settle();

        Assert.Contains("Error: Chyba při odesílání požadavku: HTTP/1.1 401 Unauthorized", log.ToString());
        Assert.DoesNotContain("GET /api", log.ToString());
        Assert.Null(jwt.Statistics_Text.text);
        Assert.EndsWith("Tak ať se Vám tu líbí!\n", ConsoleText);
    }
}
