/*
 * Builds a small test level, drives it with scripted gamepad input one 1/60 s frame at a time, and
 * prints each change in the game's state as it happens. Main reaches each stage by waiting on a
 * condition with RunUntil and then pressing or releasing buttons. Every Frame call logs what
 * changed since the last frame, using the level, enemy, checkpoint and coinArt statics. Main sets
 * those statics before the first frame, and Frame reads them without null checks. At the end the
 * save file is read back, and the exit code is 0 only when every printed check passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FMODUnity;
using UnityEngine;

// The start: builds one level as its scene would, plays it with a scripted controller through the stand-in's frame
// loop, and prints what the game does.
public static class Program
{
    static Level level;
    static Enemy01 enemy;
    static CheckpointObject checkpoint;
    static GameObject coinArt;
    static string savePath;

    public static int Main()
    {
        // the example's own save folder, a new game each run
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "raccoo-example");
        if (Directory.Exists(Application.persistentDataPath))
            Directory.Delete(Application.persistentDataPath, true);
        // The file Frame watches; a change in its last write time is reported as a save.
        savePath = Path.Combine(Application.persistentDataPath, "Saves", Utils.ActiveSaveSlot());

        // the level: ground from x -3 to 20, then a fall onto a dead zone
        level = Level.Build(levelId: 0, playerPosition: Vector3.zero);
        level.Ground(new Vector3(8.5f, -.5f, 0), new Vector3(23, 1, 6));
        checkpoint = level.Checkpoint(new Vector3(3, 0, 0));
        // Only the art child is kept, because Frame reports the coin as taken or restored by that
        // child's activeSelf.
        coinArt = level.Coin(new Vector3(6, .5f, 0)).transform.Find("CoinArt").gameObject;
        enemy = level.Enemy(new Vector3(10, 0, 0), yaw: -90f);
        DiaryPage page = level.Page(new Vector3(14, .5f, 0), DiaryPageID.page_01);
        level.DeadZone(new Vector3(30, -5, 0), new Vector3(40, 2, 40));
        Controls.MainActions input = InputControl.current.Main;

        Say("level built: save file " + savePath);
        Run(1f);

        Say("input: stick right");
        input.Move.Set(new Vector2(1, 0));
        // Each wait gives up after its timeout (5 s is 300 frames) and returns false. The
        // checkpoint at x 3 comes before the coin at x 6, so the waits run in that order.
        bool checkpointTaken = RunUntil(() => level.checkpoints.lastCheckpoint == checkpoint, 5f);
        bool coinCounted = RunUntil(() => level.game.Coins == 1, 5f);

        // Jump when the player is within 1.3 m of the enemy along x, then ground pound once it is
        // within 0.2 m, so the pound starts close to the enemy's x.
        RunUntil(() => level.player.transform.position.x > enemy.transform.position.x - 1.3f, 5f);
        Say("input: A (jump)");
        input.AButton.Press();
        RunUntil(() => level.player.transform.position.x > enemy.transform.position.x - .2f, 2f);
        Say("input: X (ground pound)");
        input.XButton.Press();
        // The button is held for 6 frames before it is released.
        Run(.1f);
        input.XButton.Release();
        input.AButton.Release();
        // Both the isDead flag and the enemy being in deadState are needed. killedByPound reads
        // the player's state on the frame the wait ended.
        bool enemyDead = RunUntil(() => enemy.isDead, 2f) && enemy.currentState == enemy.deadState;
        bool killedByPound = enemyDead && level.player.currentState == level.player.grounPoundState;

        // Picking up the page should put the player in prizeState. The code then waits for the
        // dialogue panel, presses A, and waits for the player to leave that state.
        bool prized = RunUntil(() => level.player.currentState == level.player.prizeState, 6f);
        RunUntil(() => Level.Get<GameObject>(level.dialogue, "panel").activeSelf, 2f);
        Run(1f);
        Say("input: A (next sentence)");
        input.AButton.Press();
        Run(.1f);
        input.AButton.Release();
        RunUntil(() => level.player.currentState != level.player.prizeState, 2f);

        // With the stick still held right, the player runs off the ground's end onto the dead
        // zone. The stick is released only after death, so the respawned player stays where it
        // appears.
        bool died = RunUntil(() => level.player.currentState == level.player.deadState, 6f);
        Say("input: stick released");
        input.Move.Set(Vector2.zero);
        RunUntil(() => level.retryPanel.activeSelf, 10f);
        Run(.5f);
        Say("input: Start (retry)");
        input.Start.Press();
        Run(.1f);
        input.Start.Release();
        RunUntil(() => level.game.state == _GameState.play && level.player.currentState == level.player.idleState, 5f);
        Run(2f);

        // the end: what the game kept
        GameData saved = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        bool pageSaved = (saved.drPag & (uint)DiaryPageID.page_01) != 0;
        float fromSpawn = Vector3.Distance(level.player.transform.position, checkpoint.spawnPosition.position);
        // The player must have died and be idle within 0.5 m of the checkpoint's spawn. Without
        // the death condition, a player who never fell could pass just by being near it.
        bool atCheckpoint = died && fromSpawn < .5f && level.player.currentState == level.player.idleState;

        Console.WriteLine();
        Console.WriteLine("save file: pages (drPag) " + saved.drPag + ", coins (spks) " + saved.spks + ", deaths " + saved.totalDeaths + ", last level played " + saved.lastPlayed);
        Check("checkpoint taken", checkpointTaken);
        Check("coin counted (coins went to 1)", coinCounted);
        Check("enemy dead from the ground pound (before the fall; the reload brings it back)", enemyDead && killedByPound);
        Check("page picked up, its bit in the save file (drPag = " + saved.drPag + ")", prized && pageSaved);
        Check("player back at the checkpoint after the fall (" + fromSpawn.ToString("0.00") + " m from its spawn)", atCheckpoint);
        Check("no script threw", Host.errors.Count == 0);

        bool ok = checkpointTaken && coinCounted && enemyDead && killedByPound && prized && pageSaved && atCheckpoint && Host.errors.Count == 0;
        Console.WriteLine(ok ? "All done." : "Something went wrong.");
        return ok ? 0 : 1;
    }

    // ---------- the frame loop, watching the game ----------

    static void Run(float seconds)
    {
        // Converts game time at 60 frames per second: 1 s is 60 frames and 0.1 s is 6.
        int frames = (int)Math.Round(seconds * 60);
        for (int i = 0; i < frames; i++)
            Frame();
    }

    /// <summary>
    /// The condition is tested before each frame and once after the last one. If it already holds,
    /// the call returns true without stepping any frames. A 2 s timeout allows at most 120 frames.
    /// </summary>
    static bool RunUntil(Func<bool> done, float timeout)
    {
        int frames = (int)Math.Round(timeout * 60);
        for (int i = 0; i < frames; i++)
        {
            if (done()) return true;
            Frame();
        }
        return done();
    }

    /// <summary>
    /// The last value reported for each Watch key.
    /// </summary>
    static readonly Dictionary<string, string> seen = new Dictionary<string, string>();
    /// <summary>
    /// soundsSeen is how many RuntimeManager.played entries have been handled. saveTime is the last
    /// write time seen for the save file and starts at DateTime.MinValue, so the first write is
    /// always reported.
    /// </summary>
    static int soundsSeen;
    static DateTime saveTime;

    static void Frame()
    {
        // Steps one 1/60 s frame, the same rate Run and RunUntil use to count frames.
        Host.Step(1f / 60f);

        PlayerMaster p = level.player;
        Watch("player", Name(p.currentState), "player " + Name(p.lastState) + " -> " + Name(p.currentState) + " at " + P(p.transform.position));
        Watch("enemy", Name(enemy.currentState), "enemy  " + Name(enemy.lastState) + " -> " + Name(enemy.currentState) + " at " + P(enemy.transform.position) + (enemy.isDead ? " (dead)" : ""));
        Watch("game", level.game.state.ToString(), "game state: " + level.game.state);
        Watch("coins", level.game.Coins.ToString(), "coins: " + level.game.Coins);
        Watch("health", level.game.Health.ToString(), "health: " + level.game.Health);
        Watch("pages", level.game.Pages.ToString(), "pages found: " + level.game.Pages + " (drPag = " + level.game.LocalGameData.drPag + ")");
        string sparks = Level.Get<UnityEngine.UI.Text>(level.coinsCounter, "textLabel").text;
        Watch("hudCoins", sparks, "HUD coins counter shows " + sparks);
        string pagesLabel = Level.Get<UnityEngine.UI.Text>(level.pagesCounter, "textLabel").text;
        Watch("hudPages", pagesLabel, "HUD pages counter shows " + pagesLabel);
        CheckpointObject last = level.checkpoints.lastCheckpoint;
        Watch("checkpoint", last == null ? "" : last.name + P(last.spawnPosition.position), "checkpoint saved: " + (last == null ? "none" : last.name + " at " + P(last.spawnPosition.position)));
        Watch("enemyEnabled", enemy.enabled.ToString(), "enemy " + (enemy.enabled ? "back in the level (the checkpoint restores it)" : "gone from the level"));
        Watch("coin", coinArt.activeSelf.ToString(), "coin " + (coinArt.activeSelf ? "back in the level (the checkpoint restores it)" : "taken"));

        // Handles only the entries added since the last frame and prints only the one-shot ones.
        for (; soundsSeen < RuntimeManager.played.Count; soundsSeen++)
            if (RuntimeManager.played[soundsSeen].oneShot)
                Say("sound: " + RuntimeManager.played[soundsSeen].path);

        if (File.Exists(savePath) && File.GetLastWriteTimeUtc(savePath) != saveTime)
        {
            saveTime = File.GetLastWriteTimeUtc(savePath);
            Say("save file written: " + new FileInfo(savePath).Length + " bytes");
        }
    }

    static void Watch(string key, string value, string line)
    {
        // Prints only when a key's value changes. Most keys store their first value silently, but
        // player, enemy, coins, health and game also print their starting value.
        if (seen.TryGetValue(key, out string old) && old == value) return;
        bool first = !seen.ContainsKey(key);
        seen[key] = value;
        if (!first || key == "player" || key == "enemy" || key == "coins" || key == "health" || key == "game") Say(line);
    }

    static string P(Vector3 v)
    {
        return "(" + v.x.ToString("0.00") + ", " + v.y.ToString("0.00") + ", " + v.z.ToString("0.00") + ")";
    }

    static string Name(object state)
    {
        return state == null ? "none" : state.GetType().Name;
    }

    static void Say(string line)
    {
        Console.WriteLine("[" + Time.time.ToString("00.00") + "s] " + line);
    }

    static void Check(string what, bool ok)
    {
        Console.WriteLine((ok ? "  ok    " : "  FAIL  ") + what);
    }
}
