/*
 * Checks that BattleController plays a chosen phrase one note at a time across frames and commits
 * the turn only after the last note has had time to sound. It also checks that Restart cuts such a
 * phrase short. BootWithPhrase boots the board example, picks pitches 0, 4 and 7, and only then
 * subscribes the list to NotePlayed, so notes raised by the picks themselves cannot enter it.
 */
using System.Collections.Generic;
using UnityEngine;
using WrongKey.Example;
using Xunit;

namespace WrongKey.Tests
{
    public class BattleControllerTests
    {
        static BattleController BootWithPhrase(List<int> notes)
        {
            Program.Boot(false);
            var controller = Object.FindFirstObjectByType<BattleController>();
            foreach (int pitch in new[] { 0, 4, 7 }) controller.PressPitch(pitch);
            controller.NotePlayed += notes.Add;
            return controller;
        }

        [Fact]
        public void PerformIsBusyWhileThePhrasePlaysThenCommitsTheTurn()
        {
            var notes = new List<int>();
            BattleController controller = BootWithPhrase(notes);
            TurnReport report = null;
            controller.TurnCommitted += committed => report = committed;

            controller.PlayTurn();
            // PlayTurn sounds the first note at once. After 32 frames all three have sounded, yet
            // the controller stays busy and neither the turn nor the report has changed.
            Assert.Equal(new[] { 0 }, notes);
            EngineHost.RunFrames(32);
            Assert.True(controller.Busy);
            Assert.Null(report);
            Assert.Equal(new[] { 0, 4, 7 }, notes);
            Assert.Equal(1, controller.Game.Turn);

            // Within 60 more frames the turn commits, and the enemy drops from 38 to 22 HP, the 16
            // named in the summary.
            EngineHost.RunFrames(60);
            Assert.False(controller.Busy);
            Assert.Equal(2, controller.Game.Turn);
            Assert.Equal(22, controller.Game.EnemyHp);
            Assert.Equal("Яркое созвучие: −16 врагу; −6 тебе.", report.Summary);
        }

        [Fact]
        public void RestartCutsAPlayingTurnShort()
        {
            var notes = new List<int>();
            BattleController controller = BootWithPhrase(notes);
            controller.PlayTurn();
            EngineHost.RunFrames(20);
            // At 20 frames only two notes have sounded. Restart must clear Busy at once and begin
            // seed 7 with turn 1 and an empty phrase.
            controller.Restart(7);
            Assert.False(controller.Busy);
            // The struck-sound count taken here lets the later assertion prove that no queued note
            // sounds after the restart.
            int struck = EngineHost.Struck.Count;

            EngineHost.RunFrames(120);
            Assert.Equal(new[] { 0, 4 }, notes);
            Assert.Equal(struck, EngineHost.Struck.Count);
            Assert.Equal((7, 1, 0, 0), (controller.Game.Seed, controller.Game.Turn, controller.Game.TotalTurns, controller.Game.Phrase.Count));
        }
    }
}
