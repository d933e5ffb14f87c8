using Assets.Scripts.Game.Core;
using engine;
using engine.utils.bmob.utils;
using FairyGUI;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game in the host's scene, through the host's commands.
static class Play
{
    [ModuleInitializer]
    internal static void Init()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "ringroad-tests-" + Guid.NewGuid().ToString("N")));
        // The first start registers the player in the table a few frames later.
        Host.LoadScene(0);
        Host.Wait(0.2f);
    }

    public static GameManager Game => GameManager.inst;

    public static Enemy Player => GameManager.inst._player;

    public static GObject UI(string name) => Host.Find(name);

    public static void Do(params string[] commands)
    {
        Array.ForEach(commands, c => Host.Command(c));
    }

    // A round in which the player's car stands still, out of the crossings.
    public static void StartRound(int seed)
    {
        Host.LoadScene(seed);
        Player.circleSpeed = 0;
        Do("click startBtn");
    }

    public static bool Until(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds && !done(); t += Host.Frame)
        {
            Host.Wait(Host.Frame);
        }
        return done();
    }

    public static Enemy[] Cars(MoveType type) => Game._enemyList.Where(c => c._isRun && c._moveType == type).ToArray();

    public static void CrashInto(Enemy car)
    {
        Player._transform.position = car._transform.position;
        Host.Wait(Host.Frame);
    }

    // The player's row in the Bmob table, as the cloud answers it.
    public static string OwnRow()
    {
        string row = null;
        GameEngine.inst.StartCoroutine(BmobUtils.Sql("select username,score from GameScore_D25PK where objectId='" + GameRole.inst.GetObjectId() + "'", "", (txt, err) => row = txt));
        Host.Wait(Host.Frame);
        return row;
    }
}
