/*
 * Runs the game server's entry point once, then each test joins TestClient players, sends op
 * messages through them and checks what each player gets back and in what order. All test classes
 * share that one server through the "server" collection, so every test's Dispose disconnects its
 * players and pauses, leaving the server empty for the next test. StartGame and OldUser read
 * multi-field messages field by field, discarding fields with bare reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using dataCon;
using DYCom_Net4;
using DYComServer游戏服务端;
using Xunit;

namespace DYComServerTests
{
    /// <summary>
    /// Starts the server once, as its console start does (the port is fixed), and keeps its start lines.
    /// </summary>
    public class ServerFixture
    {
        /// <summary>
        /// Everything the entry point printed while starting, checked by Start_PrintsItsLines.
        /// </summary>
        public readonly string StartLines;

        public ServerFixture()
        {
            TextWriter stdout = Console.Out;
            TextReader stdin = Console.In;
            StringWriter lines = new StringWriter();
            Console.SetOut(lines);
            // An empty reader gives any console read in the entry point end of input at once,
            // rather than waiting on the test runner's stdin.
            Console.SetIn(new StringReader(""));
            // Invokes the assembly's Main with an empty args array; the fixture continues only
            // once it returns.
            typeof(DYComServer).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            // Console is put back before any test runs, so later output does not end up in
            // StartLines.
            Console.SetOut(stdout);
            Console.SetIn(stdin);
            StartLines = lines.ToString();
        }
    }

    /// <summary>
    /// xUnit builds one ServerFixture for every class in this collection and runs those classes one
    /// at a time, so the fixed port is bound just once.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    [Collection("server")]
    public class ServerTests : IDisposable
    {
        readonly ServerFixture server;
        /// <summary>
        /// Every player a test joined, so Dispose can disconnect them all even when an assertion
        /// fails midway.
        /// </summary>
        readonly List<TestClient> clients = new List<TestClient>();

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        TestClient Join()
        {
            TestClient c = TestClient.Join();
            clients.Add(c);
            return c;
        }

        /// <summary>Every player leaves, so the next test starts with an empty server.</summary>
        public void Dispose()
        {
            clients.ForEach(c => c.Dispose());
            // The pause gives the server time to take in the disconnects before the next test
            // joins.
            Thread.Sleep(300);
        }

        /// <summary>
        /// Int gives four little-endian bytes; Str gives a 4-byte count then the UTF-8 bytes, so
        /// "ab" becomes 2, 0, 0, 0, 'a', 'b'.
        /// </summary>
        static byte[] Int(int v) => DYWriter.GetDYBytes(v);
        static byte[] Str(string s) => DYWriter.GetDYBytes(s, Encoding.UTF8);

        /// <summary>Begin, every canBegin, the countdown and start; returns the first enemy (id, hp).</summary>
        (string id, int hp) StartGame(params TestClient[] players)
        {
            // Only the first player asks to begin; each player, itself included, must see the
            // value 1 echoed before reporting canBegin.
            players[0].Send(op.begin, Int(1));
            foreach (TestClient p in players)
            {
                Assert.Equal(1, p.Next(op.begin).Int());
                // Each player sends canBegin with its own id, as gameWin.loaded does once the map
                // and enemy pictures are in.
                p.Send(op.canBegin, p.IdBytes);
            }
            // Start comes only after a countdown, hence the longer wait.
            Assert.NotNull(players[0].Next(op.start, 6000));
            DYReader r = players[0].Next(op.addEm, 7000);
            string id = r.Str();
            // Skips the skin and the two values after it (699 and one from 100 to 349 in the begin
            // test); the fifth field, read next, is the hp.
            r.Int(); r.Int(); r.Int();
            return (id, r.Int());
        }

        /// <summary>An addOldUser's id, slot and ready; its skin must be one of the four.</summary>
        static (string, int, bool) OldUser(TestClient to)
        {
            DYReader r = to.Next(op.addOldUser);
            string id = r.Str();
            // The skin is checked and dropped, so callers compare only the id, the next Int32 and
            // ready.
            Assert.InRange(r.Int(), 0, 3);
            // Tuple elements are evaluated left to right, so the reads run in field order.
            return (id, r.Int(), r.Bool());
        }

        [Fact]
        public void Start_PrintsItsLines()
        {
            // The expected text must match the server's console output exactly, the full-width
            // colon included.
            Assert.Contains("DYCOM 服务 运行中!", server.StartLines);
            Assert.Contains("当前DYCOM运行的.NET版本是：", server.StartLines);
        }

        [Fact]
        public void Login_TakesFirstFreeSlotAndTellsEveryone()
        {
            TestClient a = Join(), b = Join();
            // b readies before c joins, so c's record of b must carry ready true.
            b.Send(op.ready, b.IdBytes, DYWriter.GetDYBytes(true));
            Assert.NotNull(b.Next(op.ready));
            TestClient c = Join();
            // Slots are handed out from 0 in join order.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { a.Slot, b.Slot, c.Slot });

            Assert.Equal((a.Id, 0, false), OldUser(b));
            // c gets one addOldUser per earlier player, a first, then b.
            Assert.Equal(new[] { (a.Id, 0, false), (b.Id, 1, true) }, new[] { OldUser(c), OldUser(c) });
            // Each player hears newUser only for players who join after it, so c, joining last,
            // hears none.
            Assert.Equal(b.Id, a.Next(op.newUser).Str());
            Assert.Equal(c.Id, b.Next(op.newUser).Str());
            Assert.Null(c.Next(op.newUser, 300));

            b.Dispose();
            Assert.Equal(b.Id, a.Next(op.userExit).Str());
            // b's leaving frees slot 1, and the next joiner takes that lowest free slot rather
            // than 3.
            Assert.Equal(1, Join().Slot);
        }

        [Fact]
        public void Login_WhileAGameRuns_GetsRunningAndJoinsNothing()
        {
            TestClient a = Join();
            a.Send(op.begin, Int(1));
            Assert.Equal(1, a.Next(op.begin).Int());

            // late is made without Join and sends login itself, after a's begin has set a game
            // going.
            TestClient late = new TestClient();
            clients.Add(late);
            late.Send(op.login);
            Assert.NotNull(late.Next(op.running));
            // late gets running, yet no addSelf, and a hears of no newUser.
            Assert.Null(late.Next(op.addSelf, 300));
            Assert.Null(a.Next(op.newUser, 300));
        }

        [Fact]
        public void Ready_IsRelayedToAllWithTheSender()
        {
            TestClient a = Join(), b = Join();
            // The sender is among the receivers, unlike move in
            // ClientMessages_ReachEveryOtherPlayerButNotTheSender.
            b.Send(op.ready, b.IdBytes, DYWriter.GetDYBytes(true));
            foreach (TestClient c in new[] { a, b })
            {
                DYReader r = c.Next(op.ready);
                Assert.Equal((b.Id, true), (r.Str(), r.Bool()));
            }
        }

        [Fact]
        public void MapChange_IsRelayedAndGivenToLaterJoiners()
        {
            TestClient a = Join(), b = Join();
            // Picks a map unlike a's current one, so the relay is a real change: Map 2 gives 3,
            // any other gives 2.
            int map = a.Map == 2 ? 3 : 2;
            a.Send(op.mapChange, Int(map));
            Assert.Equal(map, a.Next(op.mapChange).Int());
            Assert.Equal(map, b.Next(op.mapChange).Int());
            Assert.Equal(map, Join().Map);
        }

        [Fact]
        public void Begin_CountsDownOnceAllCanBegin_ThenSendsEnemiesAndFire()
        {
            TestClient a = Join(), b = Join();
            a.Send(op.begin, Int(2));
            Assert.Equal(2, a.Next(op.begin).Int());
            Assert.Equal(2, b.Next(op.begin).Int());

            a.Send(op.canBegin, a.IdBytes);
            // One canBegin only tells the others that offer 0 can begin; the countdown waits for
            // every player, so none comes within 1300 ms.
            Assert.Equal(0, b.Next(op.userCanBegin).Int());
            Assert.Null(b.Next(op.counting, 1300));
            b.Send(op.canBegin, b.IdBytes);
            // a reads its own userCanBegin, 0, before b's, 1.
            Assert.Equal((0, 1), (a.Next(op.userCanBegin).Int(), a.Next(op.userCanBegin).Int()));

            // The countdown sends 1, 2 and 3, then start and addBoom with 5.
            Assert.Equal(1, a.Next(op.counting).Int());
            Assert.Equal(2, a.Next(op.counting).Int());
            Assert.Equal(3, a.Next(op.counting).Int());
            Assert.NotNull(b.Next(op.start));
            Assert.Equal(5, b.Next(op.addBoom).Int());

            DYReader r = b.Next(op.addEm, 7000);
            r.Str();
            int skin = r.Int();
            Assert.InRange(skin, (int)emSkin.smart, (int)emSkin.biger);
            Assert.Equal(699, r.Int());
            Assert.InRange(r.Int(), 100, 349);
            // A normal enemy's hp is 10 × (skin + 1), so skin 0 gives 10 and skin 2 gives 30.
            Assert.Equal(10 * (skin + 1), r.Int());
        }

        [Fact]
        public void Hit_KillsAtZero_OtherHitsSendNothing()
        {
            TestClient a = Join(), b = Join();
            var (enemy, hp) = StartGame(a, b);

            // hp − 1 damage leaves the enemy at 1 and a hit on an unknown id is ignored; neither
            // yields delEm, subEmHp or addWar, as a normal enemy gets no subEmHp, unlike the boss.
            a.Send(op.subEm, Str(enemy), Int(hp - 1), Int(300), Int(200));
            a.Send(op.subEm, Str("nobody"), Int(100), Int(300), Int(200));
            Assert.Null(b.Next(op.delEm, 800));
            Assert.Null(b.Next(op.subEmHp, 0));
            Assert.Null(b.Next(op.addWar, 0));

            // The last 1 brings hp to 0: delEm, then an award of hp or mp skin carrying the two
            // values sent with the killing hit.
            a.Send(op.subEm, Str(enemy), Int(1), Int(300), Int(200));
            Assert.Equal(enemy, b.Next(op.delEm).Str());
            DYReader r = b.Next(op.addWar);
            r.Str();
            Assert.InRange(r.Int(), (int)awardSkin.hp, (int)awardSkin.mp);
            Assert.Equal((300, 200), (r.Int(), r.Int()));
        }

        [Fact]
        public void AwardPickup_TellsAllOnce()
        {
            TestClient a = Join(), b = Join();
            var (enemy, hp) = StartGame(a, b);
            // Overkill by one also kills and yields an award.
            a.Send(op.subEm, Str(enemy), Int(hp + 1), Int(10), Int(20));
            DYReader r = a.Next(op.addWar);
            string award = r.Str();
            int skin = r.Int();

            b.Send(op.colWar, b.IdBytes, Int(skin), Str(award));
            // The second pickup of the same award, naming a, must be ignored: both players see one
            // delWar, naming b.
            b.Send(op.colWar, a.IdBytes, Int(skin), Str(award));
            foreach (TestClient c in new[] { a, b })
            {
                r = c.Next(op.delWar);
                Assert.Equal((award, b.Id, skin), (r.Str(), r.Str(), r.Int()));
                Assert.Null(c.Next(op.delWar, 500));
            }
        }

        [Fact]
        public void ClientMessages_ReachEveryOtherPlayerButNotTheSender()
        {
            TestClient a = Join(), b = Join(), c = Join();
            a.Send(op.move, a.IdBytes, Int(7));
            Assert.Equal(a.Id, b.Next(op.move).Str());
            Assert.Equal(a.Id, c.Next(op.move).Str());
            // Everyone but the sender gets the move.
            Assert.Null(a.Next(op.move, 300));
        }

        [Fact]
        public void Boss_ComesOnThe20thWave_ItsKillWinsAndEndsTheGame()
        {
            TestClient a = Join();
            StartGame(a);
            // StartGame took the first addEm, so this loop reads waves 2 to 19, none a boss; the
            // 20th addEm is the boss with hp 200.
            for (int wave = 2; wave < 20; wave++)
            {
                DYReader em = a.Next(op.addEm, 7000);
                em.Str();
                Assert.NotEqual((int)emSkin.boss, em.Int());
            }
            DYReader r = a.Next(op.addEm, 7000);
            string boss = r.Str();
            Assert.Equal((int)emSkin.boss, r.Int());
            r.Int(); r.Int();
            Assert.Equal(200, r.Int());

            a.Send(op.subEm, Str(boss), Int(50), Int(550), Int(100));
            // Unlike a normal enemy, the boss reports its hp left on a partial hit: 200 − 50 =
            // 150.
            Assert.Equal(150, a.Next(op.subEmHp).Int());
            // 151 more takes it to −1, which kills it and ends the game.
            a.Send(op.subEm, Str(boss), Int(151), Int(550), Int(100));
            Assert.Equal(boss, a.Next(op.delEm).Str());
            Assert.NotNull(a.Next(op.addWar));
            Assert.NotNull(a.Next(op.endCounting));
            // end must arrive after endCounting, later than 9 s but within 3 s more.
            Assert.Null(a.Next(op.end, 9000));
            Assert.NotNull(a.Next(op.end, 3000));
            // With a still connected, a new joiner gets slot 1, so players can join again after
            // the game ends.
            Assert.Equal(1, Join().Slot);
        }

        [Fact]
        public void Leaving_IsToldToAll_HostPassesOn_LastLeaveResets()
        {
            TestClient a = Join(), b = Join(), c = Join();
            // c's userExit reaches all three, c included; afterwards c is not among the players
            // told of b's ready.
            c.Send(op.userExit, c.IdBytes);
            foreach (TestClient p in new[] { a, b, c })
            {
                Assert.Equal(c.Id, p.Next(op.userExit).Str());
            }
            b.Send(op.ready, b.IdBytes, DYWriter.GetDYBytes(true));
            Assert.NotNull(a.Next(op.ready));
            Assert.Null(c.Next(op.ready, 300));

            a.Dispose();
            Assert.Equal(a.Id, b.Next(op.userExit).Str());
            // When a, the first player, leaves, b gets userExit, then mainUserExit naming itself
            // with true.
            DYReader r = b.Next(op.mainUserExit);
            Assert.Equal((b.Id, true), (r.Str(), r.Bool()));

            // b, now the main user, can begin; once every player has left, a joiner gets slot 0
            // again, even though a game was under way.
            b.Send(op.begin, Int(1));
            Assert.Equal(1, b.Next(op.begin).Int());
            b.Dispose();
            c.Dispose();
            Thread.Sleep(300);
            Assert.Equal(0, Join().Slot);
        }

        [Fact]
        public void FrameTooShortForAnOpcode_DisconnectsItsSender()
        {
            TestClient a = Join(), b = Join();
            // A 2-byte payload is too short for a 4-byte opcode, so a is dropped; b hears userExit
            // for a and, a having been first, mainUserExit naming b.
            a.SendPayload(new byte[] { 1, 0 });
            Assert.Equal(a.Id, b.Next(op.userExit).Str());
            Thread.Sleep(200);
            Assert.True(a.Closed);
            Assert.Equal(b.Id, b.Next(op.mainUserExit).Str());
        }
    }
}
