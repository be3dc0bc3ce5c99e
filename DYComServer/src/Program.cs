/*
 * Runs the game server for a multiplayer shooter with up to five numbered player slots. Socket
 * callbacks turn each connection into a client record, then dispatch opcodes: login, ready flags,
 * enemy damage, award pickup, map change and exit. When every client has sent canBegin, mainLoop
 * counts down and then starts emLoop and emFLoop. emLoop spawns enemies, ending with a boss; a
 * boss kill ends the round as a win, and a boss still alive after ten minutes ends it as a loss.
 * The clients, enemies, awards, counters and running flag are shared across threads and guarded by
 * this object's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DYCom_Net4;
using System.Timers;
using System.Threading;
using System.Runtime.CompilerServices;
using dataCon;

namespace DYComServer游戏服务端
{
    /// <summary>
    /// Creates the server, whose constructor registers the callbacks and starts listening, then
    /// keeps the process alive until a key is read from the console.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            DYComServer dyServer = new DYComServer();
            Console.WriteLine("DYCOM 服务 运行中!");
            Console.Read();
        }
    }
    /// <summary>
    /// Server-side record of one live enemy, used to track damage against the id that was sent to
    /// clients.
    /// </summary>
    public class emData
    {
        public string emId { get; set; }
        public emSkin emSkin { get; set; }
        public int hp { get; set; }
    }
    /// <summary>
    /// Holds all match state; every handler and timer below reads or replaces the same lists and
    /// counters.
    /// </summary>
    public class DYComServer
    {
        DYComer server;
        List<myClient> clients = new List<myClient>();
        /// <summary>
        /// Last background id received through mapChange; a newly joined player receives it in
        /// addSelf.
        /// </summary>
        int currentMapId = 1;
        /// <summary>
        /// True from a begin message until the round ends or the last client leaves; while it is
        /// set, new logins are refused with a running reply.
        /// </summary>
        bool running = false;
        System.Timers.Timer emLoop,emFLoop,mainLoop;
        Random rd = new Random();
        string key = "PD Key";
        /// <summary>
        /// Countdown ticks elapsed in mainLoop; it is reset to zero when the countdown finishes.
        /// </summary>
        int beginCount = 0;
        public DYComServer() {
            server = new DYComer();
            // Callbacks must be assigned before Start so that no connection or message arrives
            // without a handler.
            server.onConnet = new OnConnet(server_OnConnetEvent);
            server.onData = new OnData(server_OnDataEvent);
            server.onDisconnet = new OnDisConnet(server_OnDisConnetEvent);
            server.Start(4510, 1000, 1024,key);
            Console.WriteLine("当前DYCOM运行的.NET版本是：" + server.TargetFramework());
            Console.WriteLine("当前DYCOM的产品版本是：" + server.Version());
            #region emLoop
            // The three timers are created stopped; mainLoop is started by the canBegin handler,
            // and the other two by mainLoop when the countdown ends.
            emLoop = new System.Timers.Timer();
            emLoop.Elapsed += new ElapsedEventHandler(emLoop_Elapsed);
            emLoop.Interval = 5000;
            #endregion
            emFLoop = new System.Timers.Timer();
            emFLoop.Interval = 2000;
            emFLoop.Elapsed += new ElapsedEventHandler(emFLoop_Elapsed);
            mainLoop = new System.Timers.Timer();
            mainLoop.Elapsed += new ElapsedEventHandler(mainLoop_Elapsed);
            mainLoop.Interval = 1000;
        }

        // Timers, pool work and socket callbacks run on different threads; each takes this
        // object's lock (Synchronized locks this, as lock (this) does) before it touches the game.
        [MethodImpl(MethodImplOptions.Synchronized)]
        void mainLoop_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks once per second: on ticks 1 to 3 it broadcasts counting with the tick number,
            // and on tick 4 it stops itself, resets, broadcasts start and starts spawning, so play
            // begins about four seconds after the last canBegin.
            beginCount++;
            if (beginCount == 4)//倒计时完成
            {
                mainLoop.Stop();
                beginCount = 0;
                server.SendToAll<myClient>(clients,DYWriter.GetDYBytes((int)op.start));
                emLoop.Start();
                emFLoop.Start();
            }
            else if (beginCount < 4) {
                server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.counting),DYWriter.GetDYBytes(beginCount)));
            }
        }

        /// <summary>
        /// Broadcasts addBoom with the value 5 every two seconds while spawning runs; emLoop stops
        /// and restarts this timer on each normal spawn, which restarts its two-second wait.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void emFLoop_Elapsed(object sender, ElapsedEventArgs e)
        {
            server.SendToAll<myClient>(clients,DYWriter.Merge(DYWriter.GetDYBytes((int)op.addBoom),DYWriter.GetDYBytes(5)));
        
        }
        /// <summary>
        /// emCout counts spawn ticks up to emCount; enemys and awards are the live objects that
        /// damage and pickup messages are checked against.
        /// </summary>
        int emCount = 20, emCout = 0;
        List<emData> enemys = new List<emData>();
        List<award> awards = new List<award>();
        [MethodImpl(MethodImplOptions.Synchronized)]
        void emLoop_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Does nothing when no client is connected, so the spawn count does not advance in an
            // empty room.
            if (clients.Count > 0) {
                // emCout is incremented before the comparison, so ticks 1 to 19 spawn normal
                // enemies and tick 20 spawns the boss; later ticks fall through both branches and
                // spawn nothing.
                emCout++;
                if (emCout < emCount)
                {
                    emFLoop.Stop();
                    enemy em = new enemy();
                    em.bx = 699;
                    // Normal enemies appear at x 699 and a random y from 100 to 349, since
                    // Random.Next excludes its upper bound.
                    em.by = rd.Next(100, 350);
                    // The id is six characters of a fresh GUID's text starting at index 1; the
                    // same string is sent to clients and later matched in subEm.
                    em.enemyId = Guid.NewGuid().ToString().Substring(1, 6);
                    // Next(0, 3) picks one of the first three skin values; the hp chain below
                    // gives smart 10, big 20 and any other picked skin 30.
                    em.enemySkin = (emSkin)rd.Next(0, 3);
                    emData m = new emData();
                    m.emId = em.enemyId;
                    m.emSkin = em.enemySkin;
                    if (em.enemySkin == emSkin.smart) {
                        m.hp = 10;
                    }
                    else if (em.enemySkin == emSkin.big) {
                        m.hp = 20;
                    }
                    else {
                        m.hp = 30;
                    }
                    enemys.Add(m);
                    // The addEm payload order is opcode, id, skin, x, y, hp; clients must read it
                    // in that order.
                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.addEm), DYWriter.GetDYBytes(em.enemyId, Encoding.UTF8), DYWriter.GetDYBytes((int)em.enemySkin), DYWriter.GetDYBytes(em.bx), DYWriter.GetDYBytes(em.by),DYWriter.GetDYBytes(m.hp)));
                    emFLoop.Start();
                }
                else if (emCout == emCount)
                {
                    enemy em = new enemy();
                    em.bx = 550;
                    em.by = 100;
                    em.enemyId = Guid.NewGuid().ToString().Substring(1, 6);
                    em.enemySkin = emSkin.boss;
                    emData m = new emData() { emId = em.enemyId, emSkin = em.enemySkin, hp = 200 };
                    enemys.Add(m);
                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.addEm), DYWriter.GetDYBytes(em.enemyId, Encoding.UTF8), DYWriter.GetDYBytes((int)em.enemySkin), DYWriter.GetDYBytes(em.bx), DYWriter.GetDYBytes(em.by), DYWriter.GetDYBytes(m.hp)));
                    // Starts the loss timer on a pool thread so the timer thread is not blocked
                    // for ten minutes.
                    ThreadPool.QueueUserWorkItem((obj) =>
                        {
                            Thread.Sleep(1000 * 60 * 10);
                            // Takes the same lock as the Synchronized handlers, so the check
                            // cannot interleave with a damage message.
                            lock (this)
                            {
                                // Contains compares by reference against whatever list enemys
                                // holds now; a boss kill or reSetGameData replaces that list, so
                                // the check then fails and no loss is sent.
                                if (enemys.Contains(m))//这局的boss还在，游戏失败
                                {
                                    enemys.Clear();
                                    awards.Clear();
                                    foreach (myClient c in clients)
                                    {
                                        c.canBegin = false;
                                        c.ready = false;
                                    }
                                    this.running = false;
                                    reSetGameData();
                                    server.SendToAll<myClient>(clients, DYWriter.GetDYBytes((int)op.end));
                                }
                            }
                        });
                }
 
            }
        }
        /// <summary>
        /// Stops spawning and rewinds the spawn counter; it replaces the enemy and award lists with
        /// new ones instead of clearing them, so code still holding the old boss record no longer
        /// finds it.
        /// </summary>
        void reSetGameData()
        {
            emCount = 20;
            emCout = 0;
            emLoop.Stop();
            emFLoop.Stop();
            enemys = new List<emData>();
            awards = new List<award>();
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        void server_OnConnetEvent(DYSocket e, bool IsConneted)
        {
            Console.WriteLine(e.SocketArgs.AcceptSocket.RemoteEndPoint.ToString() + " 已接入");
            // Only a socket with no token yet gets a record, so repeated connect events do not
            // replace an existing player.
            if (e.SocketArgs.UserToken == null)
            {
                myClient m = new myClient();
                m.Sock = e;
                // 9 lies outside the login slots 0 to 4, so a fresh client never matches a slot
                // check before userLogin assigns one.
                m.offer = 9;
                // Player ids are the first five characters of a GUID's text, and ready, canBegin
                // and userExit messages find players by this id.
                m.userId = Guid.NewGuid().ToString().Substring(0, 5);
                m.Skin = rd.Next(0, 4);
                e.SocketArgs.UserToken = m;
            }
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        void server_OnDataEvent(byte[] data, UserInfo user)
        {
            // Every message starts with an Int32 opcode; if even that cannot be read, the sender
            // is disconnected.
            DYReader rd = new DYReader(data);
            int type;
            if (rd.ReadInt32(out type))
            {
                op op = (op)type;
                if (op == op.login)
                {
                    this.userLogin(user);     
                }
                else if (op == op.subEm)
                {
                    string emid; int bx, by, hp;
                    // Payload order is enemy id, damage, then the x and y where the hit happened;
                    // that position is used for any dropped award.
                    if (rd.ReadString(out emid, Encoding.UTF8) && rd.ReadInt32(out hp) && rd.ReadInt32(out bx) && rd.ReadInt32(out by))
                    {
                       
                        // Unknown or already removed ids are ignored, so a late hit on a destroyed
                        // enemy does nothing.
                        if (enemys.Where(em => em.emId.Equals(emid)).Count() > 0)//确认敌机存在
                        {
                            emData em = enemys.Where(m => m.emId.Equals(emid)).First();
                            em.hp -= hp;//判断敌机
                            if (em.hp <= 0)
                            {
                                // A normal kill is announced, the enemy is removed, and an award
                                // of random kind 0 or 1 is dropped at the reported position and
                                // broadcast.
                                if (!em.emSkin.Equals(emSkin.boss))//普通敌机
                                {
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.delEm), DYWriter.GetDYBytes(emid, Encoding.UTF8)));
                                    enemys.Remove(em);//移除敌机数据
                                    award aw = new award();
                                    aw.awardId = Guid.NewGuid().ToString().Substring(0, 5);
                                    aw.skin = (awardSkin)this.rd.Next(0, 2);
                                    aw.x = bx;
                                    aw.y = by;
                                    awards.Add(aw);
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.addWar), DYWriter.GetDYBytes(aw.awardId, Encoding.UTF8), DYWriter.GetDYBytes((int)aw.skin), DYWriter.GetDYBytes((int)aw.x), DYWriter.GetDYBytes((int)aw.y)));

                                }
                                else//boss死亡，胜利
                                {
                                    // Resetting first stops both spawn timers and swaps in new
                                    // lists, so the pending loss check no longer finds the boss.
                                    reSetGameData();
                                  
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.delEm), DYWriter.GetDYBytes(emid, Encoding.UTF8)));
                                    enemys.Remove(em);//移除敌机数据
                                    award aw = new award();
                                    aw.awardId = Guid.NewGuid().ToString().Substring(0, 5);
                                    aw.skin = (awardSkin)this.rd.Next(0, 2);
                                    aw.x = bx;
                                    aw.y = by;
                                    awards.Add(aw);
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.addWar), DYWriter.GetDYBytes(aw.awardId, Encoding.UTF8), DYWriter.GetDYBytes((int)aw.skin), DYWriter.GetDYBytes((int)aw.x), DYWriter.GetDYBytes((int)aw.y)));
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.endCounting)));//游戏胜利
                                    // After a ten-second delay, every player's ready flags are
                                    // cleared, running is dropped and end is sent, so clients can
                                    // show the result screen.
                                    ThreadPool.QueueUserWorkItem((obj) =>
                                    {
                                        Thread.Sleep(10*1000);         
                                        lock (this)
                                        {
                                            enemys.Clear();
                                            awards.Clear();
                                            foreach (myClient c in clients)
                                            {
                                                c.canBegin = false;
                                                c.ready = false;
                                            }
                                            this.running = false;
                                            server.SendToAll<myClient>(clients,DYWriter.GetDYBytes((int)op.end));
                                        }
                                    });
                                }
                            }
                            else
                            {
                                // Surviving normal enemies produce no broadcast; only the boss's
                                // remaining hp is sent, for example 200 minus damage 30 sends 170.
                                if (em.emSkin.Equals(emSkin.boss))
                                {
                                    server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.subEmHp), DYWriter.GetDYBytes(em.hp)));
                                }
                            }
                        }
                    }
                }
                else if (op == op.colWar)
                {
                    string offer; int hp; string awardId;
                    if (rd.ReadString(out offer, Encoding.UTF8) && rd.ReadInt32(out hp) && rd.ReadString(out awardId, Encoding.UTF8))
                    {
                        // The first pickup of an award removes it, so a second player's claim for
                        // the same id finds nothing and is ignored.
                        if (awards.Where(w => w.awardId.Equals(awardId)).Count() > 0) {
                            awards.Remove(awards.Where(d => d.awardId.Equals(awardId)).First());
                            server.SendToAll<myClient>(clients,DYWriter.Merge(DYWriter.GetDYBytes((int)op.delWar),DYWriter.GetDYBytes(awardId,Encoding.UTF8),DYWriter.GetDYBytes(offer,Encoding.UTF8),DYWriter.GetDYBytes(hp)));
                        }
                    }
                }
                else if (op == op.ready)//尝试开始游戏
                {
                    string userid; bool ready;
                    if (rd.ReadString(out userid, Encoding.UTF8) && rd.ReadBool(out ready))
                    {
                        if (clients.Where(c => c.userId.Equals(userid)).Count() > 0)
                        {
                            myClient c = clients.Where(t => t.userId.Equals(userid)).First();
                            c.ready = ready;
                            // The original message bytes are relayed unchanged, so other clients
                            // see the same id and flag.
                            server.SendToAll<myClient>(clients, data);
                        }
                    }
                }
                else if (op == op.canBegin)//单人准备好了
                {
                    string userId;
                    if (rd.ReadString(out userId, Encoding.UTF8))
                    {
                        if (clients.Where(c => c.userId.Equals(userId)).Count() > 0)
                        {
                            myClient c = clients.Where(t => t.userId.Equals(userId)).First();
                            c.canBegin = true;
                            server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.userCanBegin),DYWriter.GetDYBytes(c.offer)));//告诉对方自己已准备
                            // Once no client has canBegin false, the countdown starts; the match
                            // is only reached after the sender was found, so the list is never
                            // empty here.
                            if (clients.Where(t => t.canBegin.Equals(false)).Count() == 0)//都已经准备好了
                            {
                                mainLoop.Start();
                            }
                        }
                    }
                }else if(op == op.begin){
                    // Sets the running flag that blocks later logins, then relays the message.
                    this.running = true;
                    server.SendToAll<myClient>(clients,data);
                }
                else if (op == op.mapChange)
                {
                    int bgType;
                    if (rd.ReadInt32(out bgType))
                    {
                        currentMapId = bgType;
                        server.SendToAll<myClient>(clients, data);
                    }
                }
                else if (op == op.userExit){
                    string userId;
                    if (rd.ReadString(out userId, Encoding.UTF8))
                    {
                        // The exit is relayed before the record is removed, so the leaving client
                        // receives it too; the socket itself is left open here.
                        server.SendToAll<myClient>(clients,data);
                        if (clients.Where(t => t.userId.Equals(userId)).Count() > 0)
                        {
                            clients.Remove(clients.Where(c => c.userId.Equals(userId)).First());
                        }
                    }
                }
                else
                {            
                    // Any other opcode is relayed to every client except the sender.
                    server.SendWithOut<myClient>(clients,user,data);            
                }

            }
            else {
                server.DisConnet(user.Sock);
            }
        }
        void userLogin(object obj) {
            // The first player into an empty room clears any state left from an earlier round.
            if (clients.Count() < 1)
            {
                enemys.Clear();
                awards.Clear();
                reSetGameData();
                this.running = false;
            }
            myClient user = obj as myClient;
            if(!running){
            clients.Add(user);
            // Takes the lowest free slot from 0 to 4; with slots 0 and 2 held, the newcomer gets
            // 1. If all five are taken, the client keeps its current value, 9 for a fresh
            // connection.
            if (clients.Where(c => c.offer.Equals(0)).Count() == 0)
            {
                user.offer = 0;
            }
            else if (clients.Where(c => c.offer.Equals(1)).Count() == 0)
            {
                user.offer = 1;
            }
            else if (clients.Where(c => c.offer.Equals(2)).Count() == 0)
            {
                user.offer = 2;
            }
            else if (clients.Where(c => c.offer.Equals(3)).Count() == 0)
            {
                user.offer = 3;
            }
            else if (clients.Where(c => c.offer.Equals(4)).Count() == 0)
            {
                user.offer = 4;
            }
            user.ready = false;
            user.canBegin = false;
            // Others learn of the newcomer with newUser; the newcomer then gets addOldUser for
            // each other player, with its ready flag, and addSelf for itself, with the current map
            // id.
            server.SendWithOut<myClient>(clients,user,DYWriter.Merge(DYWriter.GetDYBytes((int)op.newUser),DYWriter.GetDYBytes(user.userId,Encoding.UTF8),DYWriter.GetDYBytes(user.Skin),DYWriter.GetDYBytes(user.offer)));
            foreach(myClient c in clients){
                if(c.userId!=user.userId)
                {
                    server.SendToSingle<myClient>(user,DYWriter.Merge(DYWriter.GetDYBytes((int)op.addOldUser),DYWriter.GetDYBytes(c.userId,Encoding.UTF8),DYWriter.GetDYBytes(c.Skin),DYWriter.GetDYBytes(c.offer),DYWriter.GetDYBytes(c.ready)));
                }else{
                    server.SendToSingle<myClient>(user,DYWriter.Merge(DYWriter.GetDYBytes((int)op.addSelf),DYWriter.GetDYBytes(c.userId,Encoding.UTF8),DYWriter.GetDYBytes(c.Skin),DYWriter.GetDYBytes(c.offer),DYWriter.GetDYBytes(currentMapId)));
                }
            }
            }
            else {
                server.SendToSingle<myClient>(user, DYWriter.GetDYBytes((int)op.running));
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        void server_OnDisConnetEvent(DYSocket e)
        {
            // The token is cleared after cleanup, so a second disconnect event for the same socket
            // is skipped.
            if (e.SocketArgs.UserToken != null)
            {
                myClient userToken = e.SocketArgs.UserToken as myClient;
                 delUser(userToken);
                 userToken.SocketClose();
                 e.SocketArgs.UserToken = null;//移除用户登录信息 
            }
        }
        void delUser(myClient info) {
            if (info != null)
            {
                // Broadcast before removal, so the leaving client is still in the send list.
                server.SendToAll<myClient>(clients, DYWriter.Merge(DYWriter.GetDYBytes((int)op.userExit),DYWriter.GetDYBytes(info.userId,Encoding.UTF8)));
                clients.Remove(info);
                //重新分配显示的身份
                if (info.offer == 0)
                {
                    // When slot 0 leaves, the first remaining client takes slot 0 and mainUserExit
                    // announces it with that client's ready flag; the slot it held before is left
                    // free for later logins.
                    if (clients.Count > 0)
                    {
                        myClient m = clients.First();
                        m.offer = 0;
                        server.SendToAll<myClient>(clients,DYWriter.Merge(DYWriter.GetDYBytes((int)op.mainUserExit),DYWriter.GetDYBytes(m.userId,Encoding.UTF8),DYWriter.GetDYBytes(m.ready)));
                    }
                }
                // When the room empties, spawning stops and the round state is reset so the next
                // login starts fresh.
                if (clients.Count < 1)
                {
                    enemys.Clear();
                    awards.Clear();
                    reSetGameData();
                    this.running = false;
                }
            }
        }
    }
}
