/*
 * Checks that a fresh Game first shows the team logo, then the title menu after three seconds, and
 * that the back key there opens a quit prompt whose button sets EngineHost.QuitRequested.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void Start_shows_the_logo_then_the_title_menu_then_the_back_key_opens_the_quit_prompt()
    {
        // INTRO is not set here.
        using var game = new Game();
        Assert.Contains("image img_team_logo", game.Look);
        Assert.DoesNotContain("button btn_start", game.Look);

        game.Do("wait 3");
        Assert.DoesNotContain("img_team_logo", game.Look);
        Assert.Contains("button btn_start", game.Look);
        Assert.Equal(CurrentState.TITLE, game.main.state);

        game.Do("key escape");
        Assert.Contains("text txt_quit: QUIT GAME?", game.Look);
        game.Do("click btn_quit");
        Assert.True(EngineHost.QuitRequested);
        Assert.Empty(EngineHost.Errors);
    }
}
