using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class UiComponentsTest
{
	public UiComponentsTest()
	{
		EngineHost.Reset();
	}

	[Fact]
	public void ConfirmationRunsOnlyTheChosenCallbackOnce()
	{
		string ran = null;
		var screen = ConfirmationScreen.showConfirmation("EXIT?", () => ran += "confirm", () => ran += "cancel");
		var cancel = screen.transform.Find("CancelButton").GetComponent<Button>();
		cancel.onClick.Invoke();
		cancel.onClick.Invoke();
		screen.transform.Find("ConfirmButton").GetComponent<Button>().onClick.Invoke();
		Assert.Equal("cancel", ran);
		EngineHost.Step();
		Assert.True(screen == null);
	}
}
