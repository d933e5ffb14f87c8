using Assets.Scripts.Game.Core;
using Assets.Scripts.Game.Rank;
using engine;
using engine.utils;
using engine.utils.bmob.utils;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class RankTests
{
    // The player's row in the list, with a best score above 0.
    static void OpenRank(int seed)
    {
        Host.LoadScene(seed);
        Host.Wait(0.2f);
        GameRole.inst.SetMaxScore(GameRole.inst.GetMaxScore() + 1);
        Host.Wait(0.2f);
        Do("click rankBtn");
        Host.Wait(0.2f);
    }

    /// <summary>
    /// Reads the nameTxt of each list item in display order.
    /// </summary>
    static string[] Names() => UI("rankList").asCom.children.Select(i => i.asCom.GetChild("nameTxt").text).ToArray();

    [Fact]
    public void ListHoldsScoresAboveZeroHighestFirstTiesByNameThenCloses()
    {
        Assert.NotEmpty(GameRole.inst.GetObjectId());
        // Dan scores 0 and must be left out; Amy and Cid tie at 20, so name order puts Amy first,
        // giving Bob 30, Amy 20, Cid 20.
        foreach (string row in new[] { "Cid:20", "Dan:0", "Amy:20", "Bob:30" })
        {
            string[] v = row.Split(':');
            GameEngine.inst.StartCoroutine(BmobUtils.Insert("GameScore_D25PK", "{\"username\":\"" + v[0] + "\",\"score\":" + v[1] + "}", r => { }));
        }
        Host.Wait(Host.Frame);
        OpenRank(10);
        // LoadingStatus must be on its second page once the rows have arrived.
        Assert.Equal(1, UI("rankList").parent.GetController("LoadingStatus").selectedIndex);
        Assert.Equal(GameRole.inst.GetOwnerUserName(), UI("ownerUserName").text);
        Assert.Equal(GameRole.inst.GetMaxScore().ToString(), UI("ownerBestScoreTxt").text);
        string[] names = Names();
        Assert.Contains(GameRole.inst.GetOwnerUserName(), names);
        Assert.DoesNotContain("Dan", names);
        // Other rows may share the table, so only these three names are kept before the order is
        // compared.
        Assert.Equal(new[] { "Bob", "Amy", "Cid" }, names.Where(n => n.Length == 3 && "BobAmyCid".Contains(n)));
        Assert.Equal("1", UI("rankList").asCom.children[0].asCom.GetChild("orderTxt").text);

        // closed counts E_CloseRankDialog events, one from closeBtn and one from the modal
        // background, so both ways of closing must raise it.
        int closed = 0;
        G.AddEvent(RankDialog.E_CloseRankDialog, data => closed++);
        Do("click closeBtn");
        Assert.Null(UI("rankList"));
        Do("click rankBtn", "click modalBg");
        Assert.Null(UI("rankList"));
        Assert.Equal(2, closed);
    }

    [Fact]
    public void RenameSavesANameAndRefusesAnEmptyOne()
    {
        OpenRank(11);
        string name = GameRole.inst.GetOwnerUserName();
        // A name of blanks counts as empty: the dialog stays open with okBtn and the old name is
        // kept.
        Do("click updateNameBtn", "type nameInput  ", "click okBtn");
        Assert.NotNull(UI("okBtn"));
        Assert.Equal(name, GameRole.inst.GetOwnerUserName());

        // The name is typed with blanks around it and must come back trimmed as Zed in the dialog,
        // the owner_username pref, the list and the player's cloud row.
        Do("type nameInput  Zed ", "click okBtn");
        Host.Wait(0.1f);
        Assert.Null(UI("okBtn"));
        Assert.Equal("Zed", UI("ownerUserName").text);
        Assert.Equal("Zed", PlayerPrefs.GetString("owner_username"));
        Assert.Contains("Zed", Names());
        Assert.Contains("\"username\":\"Zed\"", OwnRow());
    }

    [Fact]
    public void IPhoneStartsGameCenterLoginShowsTheDialogOnlyWithIsIosRankAndReportsTheBest()
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The platform is switched before the scene loads, so the rank button takes the Game
        // Center path.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            Host.LoadScene(12);
            Do("click rankBtn");
            Assert.Contains("GameCenter: login", log.ToString());
            Assert.Null(UI("rankList"));
            Param.inst._params["isIosRank"] = "true";
            Do("click rankBtn");
            Assert.NotNull(UI("rankList"));
            int best = GameRole.inst.GetMaxScore() + 1;
            GameRole.inst.SetMaxScore(best);
            // A new best set on iPhone must be reported under circle_car_score.
            Assert.Contains("report " + best + " to circle_car_score", log.ToString());
        }
        finally
        {
            Console.SetOut(console);
            Application.platform = RuntimePlatform.Android;
            Param.inst._params["isIosRank"] = "false";
        }
    }
}
