/*
 * Builds a label that holds a Text, the example component and an I2 Localize bound to one imported
 * term, then switches the language through the example's click handlers and reads the shown text
 * each time. The label stays inactive until every field is set, so the components start with their
 * references in place.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 35 (debug tools): the localisation example switches the language and fills the score into the shown text.
[Collection("Engine")]
public class LocalisationExampleTest
{
    [Fact]
    public void ExampleSwitchesLanguageAndFillsTheScore()
    {
        EngineHost.PersistentDataPath = CoreScene.NewDataPath("loc-example");
        EngineHost.Reset();
        LocalizationManager.Instance.importCSVData("Key;English [en-US];Swedish [sv]\nHUD/SCORE;Score {PLAYER_SCORE};Poäng {PLAYER_SCORE}\n");

        var label = new GameObject("label");
        label.SetActive(false);
        var text = label.AddComponent<Text>();
        var example = label.AddComponent<LocalisationExample>();
        var localize = label.AddComponent<I2.Loc.Localize>();
        localize.Term = "HUD/SCORE";
        localize.LocalizeCallBack = example.translateCallback;
        label.SetActive(true);
        EngineHost.Step();

        example.clickSetEN();
        // The test sets no score, so the 34 that fills {PLAYER_SCORE} comes from the example
        // component itself.
        Assert.Equal("Score 34", text.text);

        example.clickSetSV();
        Assert.Equal("sv", LocalizationManager.Instance.getCurrentLanguage());
        Assert.Equal("Poäng 34", text.text);
    }
}
