/*
 * Imports a semicolon CSV of two terms into the game's LocalizationManager, switches between its
 * English and German columns and reads the terms back. It then restarts the engine on the same
 * data folder and imports again, to check that German is still the chosen language.
 */
using System;
using UnityEngine;
using Xunit;

// Job 6: terms imported from the semicolon CSV through the game's LocalizationManager, looked up in the chosen language.
[Collection("Engine")]
public class LocalizationTest
{
    /// <summary>
    /// The second row quotes its values, so the semicolon and the line break inside them stay part
    /// of one value each.
    /// </summary>
    const string Csv =
        "Key;Type;Desc;English [en-US];German [de]\r\n" +
        "SETTINGS/SOUND;Text;;Sound;Ton\r\n" +
        "MISSIONBAY/RESTART;Text;quoted;\"Restart; sure?\";\"Neu\nstarten?\"\r\n";

    static void Start(string dataPath)
    {
        EngineHost.PersistentDataPath = dataPath;
        EngineHost.Reset();
    }

    [Fact]
    public void ImportedTermsFollowTheChosenLanguageAcrossARestart()
    {
        string data = CoreScene.NewDataPath("loc-test");
        Start(data);
        var loc = LocalizationManager.Instance;
        Assert.True(loc.importCSVData(Csv));

        loc.setCurrentLanguage("en-us");
        Assert.Equal("en-us", loc.getCurrentLanguage());
        Assert.Equal("Restart; sure?", loc.Translate("MISSIONBAY/RESTART"));
        // An unknown key does not fail: it comes back as itself with a !!! prefix.
        Assert.Equal("!!!NO/SUCH", loc.Translate("NO/SUCH"));

        loc.setCurrentLanguage("de");
        Assert.Equal("de-de", loc.getCurrentLanguageISOCode());
        Assert.Equal("Neu\nstarten?", loc.Translate("MISSIONBAY/RESTART"));

        // Same data folder: after the reset, the German choice has to come back from what the
        // first run saved there.
        Start(data);
        Assert.True(loc.importCSVData(Csv));
        Assert.Equal("Ton", loc.Translate("SETTINGS/SOUND"));
    }
}
