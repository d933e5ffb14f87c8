/*
 * Tests that drive loaded scenes through the Play helpers: the car screen's use button against the
 * coin balance and unlocked models, and the one-time operation tip. Each test sets stored state
 * first, then clicks named UI elements and checks texts and saved values.
 */
using Assets.Scripts.Game.Core;
using UnityEngine;
using Xunit;
using static Play;

public class ScreenTests
{
    static void ShowCar(string button, string state)
    {
        // Stops once the label ends with the wanted suffix, or silently after 35 clicks.
        for (int i = 0; i < 35 && !UI("carTxt").text.EndsWith(state); i++)
        {
            Do("click " + button);
        }
    }

    [Fact]
    public void UseBtnBuysWithEnoughCoinsOnlyAndSelectsUnlockedModels()
    {
        Host.LoadScene(8);
        // The balance is zeroed then set to 99, one coin short of the 100 price the label must
        // show.
        GameRole.inst.SubGold(GameRole.inst.GetCoinsCnt());
        GameRole.inst.AddCoins(99);
        ShowCar("nextBtn", " 100");
        string locked = UI("carTxt").text;
        // The id sits between the first three characters and the first space, so "Car7 100" gives
        // 7.
        int id = int.Parse(locked.Substring(3, locked.IndexOf(' ') - 3));
        int selected = GameRole.inst.GetSelectModelID();
        Do("click useBtn");
        Assert.Equal(locked, UI("carTxt").text);
        Assert.Equal(selected, GameRole.inst.GetSelectModelID());
        Assert.Equal("99", UI("coinsTxt").text);

        GameRole.inst.AddCoins(1);
        Do("click useBtn");
        Assert.Equal("Car" + id + " selected", UI("carTxt").text);
        Assert.Equal("0", UI("coinsTxt").text);
        Assert.Contains("," + id + ",", GameRole.inst.GetUnLockModel());
        Assert.Equal("Model/Car" + id, Player.GetComponent<MeshFilter>().mesh.name);
        GameRole.inst.AddCoins(1);
        Assert.Equal(1, GameRole.inst.GetCoinsCnt());

        // Cars that are already unlocked are selected without spending coins.
        ShowCar("prevBtn", " unlocked");
        Do("click useBtn");
        Assert.NotEqual(id, GameRole.inst.GetSelectModelID());
        Assert.EndsWith(" selected", UI("carTxt").text);
        Assert.Equal(1, GameRole.inst.GetCoinsCnt());
    }

    [Fact]
    public void OperationTipShowsOnTheFirstRoundOnly()
    {
        // Resetting this preference makes the next round count as the first.
        PlayerPrefs.SetInt("isFirstShowOperTip", 0);
        StartRound(9);
        Assert.NotNull(UI("operTips"));
        Do("click operTips");
        Assert.Null(UI("operTips"));
        StartRound(9);
        Assert.Null(UI("operTips"));
    }
}
