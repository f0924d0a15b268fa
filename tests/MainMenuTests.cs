/*
 * Drives the main menu through its buttons and Escape. The credits fade in and scroll, each button
 * swaps in its panel, and Quit sets Application.isQuitting.
 */
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
    [Fact]
    public void CreditsFadeInAndEscapeLeavesThem()
    {
        Do("click CreditsButton", "wait 1");
        Assert.True(Shown("CreditsText"));
        Assert.False(Shown("MainMenuPanel"));
        // A second after Credits is clicked, the fade image is fully opaque; after Escape and a
        // second more it is clear.
        Assert.Equal(1f, Find<UnityEngine.UI.Image>("FadeImage").color.a);

        Do("key Escape", "wait 1");
        Assert.True(Shown("MainMenuPanel"));
        Assert.False(Shown("CreditsPanel"));
        Assert.Equal(0f, Find<UnityEngine.UI.Image>("FadeImage").color.a);
    }

    [Fact]
    public void EachButtonOpensItsPanelAndTheMultiplayerPanelShowsTheAddresses()
    {
        Do("click MultiplayerButton");
        Assert.True(Shown("MultiplayerPanel"));
        Assert.False(Shown("MainMenuPanel"));
        // The multiplayer panel's status text starts with the local address.
        Assert.StartsWith("Local IP", Text("IPStatus"));
        Do("click JoinButton");
        Assert.True(Shown("JoinPanel"));
        Assert.False(Shown("MultiplayerPanel"));
        Do("click JoinBackButton", "click MultiplayerBackButton", "click SettingsButton");
        Assert.True(Shown("SettingsPanel"));
        Do("click SettingsBackButton", "click QuitButton");
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void CreditsStartBelowTheViewportAndLoopOncePastTheTop()
    {
        // Text 1200 high in a 600 viewport: from -900 up to 900, at 50 a second.
        Do("click CreditsButton");
        // -900 is half the viewport plus half the text, 300 + 600.
        var text = Find("CreditsText").transform;
        Assert.InRange(text.localPosition.y, -900f, -899f);
        Do("wait 35.9");
        // The 1800 units at 50 a second take 36 s, so at 35.9 s the text is just below the top,
        // and at 36.1 s it has wrapped back to the start.
        Assert.InRange(text.localPosition.y, 890f, 900f);
        Do("wait 0.2");
        Assert.InRange(text.localPosition.y, -900f, -890f);
    }
}
