using Assets.Scripts.Game.Core;
using engine.Ad.UnityAds;
using engine.utils;
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class RoundTests
{
    [Fact]
    public void SceneStartDrivesThePlayerAndARoundSpawnsCarsAndCoins()
    {
        Host.LoadScene(1);
        Vector3 before = Player._transform.position;
        // Before the start button is clicked the player already drives, so its position must
        // change within half a second.
        Host.Wait(0.5f);
        Assert.NotEqual(before, Player._transform.position);

        Player.circleSpeed = 0;
        // Score added before the start must be reset by it, so scoreTxt shows 0 and no car runs
        // yet.
        GameRole.inst.AddScore(3);
        Do("click startBtn");
        Assert.Equal("0", UI("scoreTxt").text);
        Assert.Empty(Game._enemyList);
        // One circle car must run after 1.1 s; the line car and the three coins may take longer,
        // so they are polled for up to 8 and 5 seconds.
        Host.Wait(1.1f);
        Assert.Single(Cars(MoveType.Circle));
        Assert.True(Until(() => Cars(MoveType.Line).Length == 1, 8));
        Assert.True(Until(() => Game._coinsList.Count == 3, 5));
    }

    [Fact]
    public void OneCircleCarPerNewMultipleOfScoreToAddCar()
    {
        StartRound(2);
        Host.Wait(1.1f);
        // With scoreToAddCar = N, reaching N adds a second circle car, N + 1 adds none because no
        // new multiple is reached, and 2N adds the third.
        GameRole.inst.AddScore(Game.scoreToAddCar);
        Host.Wait(0.5f);
        Assert.Equal(2, Cars(MoveType.Circle).Length);
        GameRole.inst.AddScore(1);
        Host.Wait(0.5f);
        Assert.Equal(2, Cars(MoveType.Circle).Length);
        GameRole.inst.AddScore(Game.scoreToAddCar - 1);
        Host.Wait(0.5f);
        Assert.Equal(3, Cars(MoveType.Circle).Length);
    }

    [Fact]
    public void LineCarsLeaveAtTheFarEndAndNoMoreThanTwoRun()
    {
        StartRound(3);
        Assert.True(Until(() => Cars(MoveType.Line).Length == 1, 8));
        Enemy first = Cars(MoveType.Line)[0];
        // After 4.5 s the first line car must have left: it is gone from _enemyList and its object
        // is inactive.
        Host.Wait(4.5f);
        Assert.DoesNotContain(first, Game._enemyList);
        Assert.False(first._gameObject.activeSelf);

        // Parked cars never leave, so only the rule keeps them at two.
        for (int i = 0; i < 40 * 30; i++)
        {
            // Zeroing lineSpeed every frame, including for cars that have just spawned, keeps
            // every line car in place, yet the count must end at exactly two.
            Array.ForEach(Cars(MoveType.Line), c => c.lineSpeed = 0);
            Host.Wait(Host.Frame);
        }
        Assert.Equal(2, Cars(MoveType.Line).Length);
    }

    /// <summary>
    /// Gives the angle in degrees that the player moves round the point (-4, 0) in the x–z plane
    /// over the given time; IEEERemainder folds the difference into -180..180, so going from 170°
    /// to -170° reads as 20° and not 340°.
    /// </summary>
    static float Turned(float seconds)
    {
        Vector3 a = Player._transform.position;
        Host.Wait(seconds);
        Vector3 b = Player._transform.position;
        return (float)Math.Abs(Math.IEEERemainder(Math.Atan2(b.z, b.x + 4) - Math.Atan2(a.z, a.x + 4), 2 * Math.PI) * 180 / Math.PI);
    }

    [Fact]
    public void FastBrakeReleasePauseAndContinue()
    {
        Host.LoadScene(4);
        Do("click startBtn");
        // normal is the angle turned in 0.2 s at plain speed; fast must double it and brake halve
        // it, each within 0.1.
        float normal = Turned(0.2f);
        Do("press fastBtn");
        Assert.Equal(2 * normal, Turned(0.2f), 0.1);
        Do("release fastBtn");
        Assert.Equal(normal, Turned(0.2f), 0.1);
        Do("press brakeBtn");
        Assert.Equal(normal / 2, Turned(0.2f), 0.1);
        // Although fastBtn is pressed again before the pause, the turn after continue must be back
        // at normal speed, and while paused it must be 0.
        Do("release brakeBtn", "press fastBtn", "click pauseBtn");
        Assert.NotNull(UI("continueBtn"));
        Assert.Equal(0, Turned(0.2f));
        Do("click continueBtn");
        Assert.Null(UI("continueBtn"));
        Assert.Equal(normal, Turned(0.2f), 0.1);
        // The pause command on its own, without the button, must also set _isPause and stop the
        // turn.
        Do("pause");
        Assert.True(Game._isPause);
        Assert.Equal(0, Turned(0.2f));
    }

    [Fact]
    public void ScorePointScoresAndCoinsArePickedUpAndComeBack()
    {
        StartRound(5);
        // Standing on (2, 0, 0) for one frame must score exactly 1.
        Player._transform.position = new Vector3(2, 0, 0);
        Host.Wait(Host.Frame);
        Assert.Equal("1", UI("scoreTxt").text);

        Assert.True(Until(() => Game._coinsList.Count(c => c._isRun) == 3, 5));
        Coins[] coins = Game._coinsList.ToArray();
        int count = GameRole.inst.GetCoinsCnt();
        // Each coin is touched for one frame and must turn inactive; the player then moves to
        // (-10, 0, 0) so that it does not touch the coins when they come back.
        foreach (Coins coin in coins)
        {
            Player._transform.position = coin._transform.position;
            Host.Wait(Host.Frame);
            Assert.False(coin._gameObject.activeSelf);
        }
        Player._transform.position = new Vector3(-10, 0, 0);
        // With 5 coins saved before, for example, both the isCoinsCnt pref and coinsTxt must read
        // 8.
        Assert.Equal(count + 3, PlayerPrefs.GetInt("isCoinsCnt"));
        Assert.Equal((count + 3).ToString(), UI("coinsTxt").text);
        Assert.True(Until(() => Game._coinsList.Count(c => c._isRun) == 3, 5));
        // The same three Coins objects must run again, so taken coins are reused rather than
        // replaced.
        Assert.All(coins, c => Assert.True(c._isRun));
    }

    [Fact]
    public void CrashEndsTheRoundAndTheMenuShowsTheSavedBestScore()
    {
        StartRound(6);
        Host.Wait(1.1f);
        Enemy car = Cars(MoveType.Circle)[0];
        // One above the saved best makes this round's score a new best, which must reach bestTxt,
        // the MaxScore pref and the cloud row once 2.1 s have passed after the crash.
        int score = GameRole.inst.GetMaxScore() + 1;
        GameRole.inst.AddScore(score);
        CrashInto(car);
        // In the crash frame itself, the state must be GameOver, the car must be marked as
        // collided and the player must be stopped.
        Assert.Equal(GameState.GameOver, Game._gameState);
        Assert.True(car._isCollision);
        Assert.False(Player._isRun);

        Host.Wait(2.1f);
        Assert.Null(UI("pauseBtn"));
        Assert.Equal(score.ToString(), UI("bestTxt").text);
        Assert.Equal(score, EPlayerPrefs.GetInt("MaxScore", 0));
        Assert.Contains("\"score\":" + score, OwnRow());
    }

    [Fact]
    public void ReviveTakesOffOnlyTheCollidedCarAndSkipGoesToTheMenu()
    {
        UAds.SetReady(true);
        try
        {
            StartRound(7);
            Host.Wait(1.1f);
            // Reaching scoreToAddCar adds a second circle car, so the revive can be seen to take
            // off only the one that was hit.
            GameRole.inst.AddScore(Game.scoreToAddCar);
            Host.Wait(0.2f);
            Enemy[] cars = Cars(MoveType.Circle);
            CrashInto(cars[0]);
            Host.Wait(2.1f);
            // With an ad ready, the screen after the crash shows no startBtn, and fhBtn revives.
            Assert.Null(UI("startBtn"));
            Do("click fhBtn");
            Assert.Null(UI("fhBtn"));
            Assert.Equal(GameState.Run, Game._gameState);
            // Only cars[1] may remain, and the score stays at scoreToAddCar, so the revive keeps
            // the round's score.
            Assert.Equal(new[] { cars[1] }, Cars(MoveType.Circle));
            Assert.Equal(Game.scoreToAddCar, GameRole.inst.GetScore());
            Assert.True(Player._isRun);

            CrashInto(cars[1]);
            Host.Wait(2.1f);
            // After the second crash, skipBtn must lead back to the menu with startBtn.
            Do("click skipBtn");
            Assert.NotNull(UI("startBtn"));
        }
        finally
        {
            UAds.SetReady(false);
        }
    }
}

