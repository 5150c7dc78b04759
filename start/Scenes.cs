// Start program: plays Unity's part. Scene builders for "Menu" (lobby) and "NetworkProto" (the match):
// every object, component and inspector value a Unity scene file would hold.
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Start
{
    public static class Scenes
    {
        static Text Label(Button b) => b.transform.GetChild(0).GetComponent<Text>();

        public static void BuildMenu()
        {
            var root = B.Ui("LobbyMenu");
            B.AddSounds(root, 1);
            var menu = root.AddComponent<LobbyMenu>();

            // Submenus start inactive; LobbyMenu.Awake activates HostOrJoin through ChangeMenu.
            var hj = B.Ui("HostOrJoin", root, false);
            B.AddSounds(hj, 1);
            var hostOrJoin = hj.AddComponent<LobbyHostOrJoin>();
            B.Txt("TitleText", hj, "SEAFLOOR SHOWDOWN");
            B.Set(hostOrJoin, "hostButton", B.Btn("HostButton", hj, "HOST GAME"));
            B.Set(hostOrJoin, "joinButton", B.Btn("JoinButton", hj, "JOIN GAME"));

            var hc = B.Ui("HostConfig", root, false);
            B.AddSounds(hc, 1);
            var config = hc.AddComponent<LobbyHostConfig>();
            config.playerName = B.Field("PlayerNameInput", hc);
            config.serverName = B.Field("ServerNameInput", hc);
            config.maxPlayers = B.Slide("MaxPlayersSlider", hc, 2, 8, 4, true);
            config.maxPlayersText = B.Txt("MaxPlayersText", hc, "4");
            config.backButton = B.Btn("HostConfigBackButton", hc, "BACK");
            config.startButton = B.Btn("StartHostButton", hc, "HOST");

            var sl = B.Ui("ServerList", root, false);
            B.AddSounds(sl, 1);
            var list = sl.AddComponent<LobbyServerList>();
            list.playerName = B.Field("ServerListPlayerNameInput", sl);
            B.Set(list, "backButton", B.Btn("ServerListBackButton", sl, "BACK"));
            var join = B.Btn("JoinSessionButton", sl, "JOIN");
            B.Set(list, "joinButton", join);
            B.Set(list, "joinButtonText", Label(join));
            B.Set(list, "listContainer", (RectTransform)B.Ui("ServerListContainer", sl).transform);
            var loading = B.Ui("LoadingOverlay", sl);
            B.Txt("LoadingText", loading, "Searching for sessions...");
            B.Set(list, "loadingOverlay", (RectTransform)loading.transform);
            var none = B.Ui("NoServersOverlay", sl);
            B.Txt("NoServersText", none, "No sessions found");
            B.Set(list, "noServersOverlay", (RectTransform)none.transform);
            B.Set(list, "listEntryPrefab", Prefabs.ServerListEntry);

            var dt = B.Ui("Details", root, false);
            B.AddSounds(dt, 1);
            var details = dt.AddComponent<LobbyDetails>();
            B.Set(details, "backButton", B.Btn("DetailsBackButton", dt, "LEAVE"));
            var start = B.Btn("DetailsStartButton", dt, "START");
            B.Set(details, "startButton", start);
            B.Set(details, "startButtonText", Label(start));
            B.Set(details, "playersContainer", (RectTransform)B.Ui("PlayersContainer", dt).transform);
            B.Set(details, "detailsPrefab", Prefabs.PlayerDetails);

            var overlay = B.Ui("DialogOverlay", root, false);
            B.Set(menu, "dialogOverlay", overlay);
            B.Set(menu, "overlayDialog", B.Txt("DialogText", overlay, ""));
            B.Set(menu, "submenuHostOrJoin", hostOrJoin);
            B.Set(menu, "submenuHostConfig", config);
            B.Set(menu, "submenuServerList", list);
            B.Set(menu, "submenuDetails", details);

            var volume = B.Slide("VolumeSlider", null, 0.0001f, 1f, 1f, false);
            var setVolume = volume.gameObject.AddComponent<SetVolume>();
            setVolume.mixer = new AudioMixer();
            volume.onValueChanged.AddListener(setVolume.SetLevel);
        }

        public static void BuildNetworkProto()
        {
            BuildUI();

            B.Set(B.Go("UpgradeManager").AddComponent<UpgradeManager>(), "upgrades", new[] {
                // Levels[0] is the first purchase. NetLength mods stay <= 1: NetEntity caps the 32-point ring at 32 * mod.
                Up(UpgradeType.NetLength, (0.875f, 3), (0.75f, 6), (0.625f, 10)),
                Up(UpgradeType.TurnSpeed, (1.25f, 3), (1.5f, 6), (1.75f, 10)),
                Up(UpgradeType.SpeedUp, (1.2f, 3), (1.4f, 6), (1.6f, 10)),
            });

            // Play area: x and z in [-40, 40]; subs, nets, treasure and powerups at y = 3, fish and shark at y = 0.
            var spawns = B.Go("SpawnPlatform");
            spawns.AddComponent<SpawnPlatform>().spawnLocations =
                Points(spawns, "SpawnSlot", new Vector3(-15, 3, -20), new Vector3(-5, 3, -20), new Vector3(5, 3, -20), new Vector3(15, 3, -20));

            var fishSpawner = B.Go("FishSpawner");
            var fs = fishSpawner.AddComponent<FishSpawner>();
            fs.schoolPrefab = Prefabs.School;
            fs.spawnLocations = Points(fishSpawner, "SchoolSpawn", new Vector3(-20, 0, 15), new Vector3(20, 0, 15),
                new Vector3(-20, 0, -5), new Vector3(20, 0, -5), new Vector3(0, 0, 25));

            B.Go("SharkSpawner").AddComponent<SharkSpawner>();
            var wander = B.Go("WanderPointManager");
            var wpm = wander.AddComponent<WanderPointManager>();
            wpm.WanderPoints = new[] { (-25, 28, Region.North), (0, 28, Region.North), (25, 28, Region.North), (-25, -10, Region.South), (0, -10, Region.South), (25, -10, Region.South) }
                .Select((p, i) => {
                    var w = B.Go("WanderPoint" + i, wander, p.Item1, 0, p.Item2).AddComponent<WanderPoint>();
                    w.RegionOfLocation = p.Item3;
                    return w;
                }).ToList();

            var treasure = B.Go("TreasureManager");
            treasure.AddComponent<TreasureManager>().treasurePrefabs.AddRange(Prefabs.Treasures);
            foreach (var (name, x) in new[] { ("TreasureVolumeWest", -20f), ("TreasureVolumeEast", 20f) }) {
                var v = B.Go(name, null, x, 3, 0);
                v.AddComponent<BoxCollider>().size = new Vector3(20, 2, 50);
                v.AddComponent<TreasureSpawnVolume>();
            }

            var powerups = B.Go("PowerupManager");
            var pm = powerups.AddComponent<PowerupManager>();
            pm.powerupPrefabs.AddRange(Prefabs.Powerups); // 0 = speed, 1 = torpedo
            pm.spawnLocations = Points(powerups, "PowerupSpawn", new Vector3(-30, 3, 30), new Vector3(30, 3, 30),
                new Vector3(-30, 3, -30), new Vector3(30, 3, -30));

            var fan = B.Go("SpinningFan", null, -36, 3, 0);
            var spinning = fan.AddComponent<SpinningFan>();
            spinning.spinningMesh = B.Go("FanBlades", fan);
            B.Mesh(spinning.spinningMesh);
            var currentGo = B.Go("FanCurrent", fan, 6, 0, 0);
            currentGo.AddComponent<BoxCollider>().size = new Vector3(10, 4, 16);
            var current = currentGo.AddComponent<Current>();
            current.targetForce = new Vector3(6, 0, 0);
            current.onlySubs = true;
            spinning.currents = new[] { current };

            foreach (var (name, x, z, sx, sz) in new[] { ("WallNorth", 0f, 41f, 84f, 2f), ("WallSouth", 0f, -41f, 84f, 2f),
                                                          ("WallEast", 41f, 0f, 2f, 84f), ("WallWest", -41f, 0f, 2f, 84f) }) {
                var wall = B.Go(name, null, x, 3, z);
                wall.layer = 8;
                wall.AddComponent<BoxCollider>().size = new Vector3(sx, 16, sz);
            }

            B.Go("DebugKeys").AddComponent<DebugKeys>();

            var water = B.Go("WaterProjector", null, 0, 30, 0);
            var projector = water.AddComponent<Projector>();
            projector.material = B.Mat();
            var wp = water.AddComponent<WaterProjector>();
            wp.projector = projector;
            wp.frames = Enumerable.Range(0, 4).Select(_ => new Texture2D(4, 4)).ToArray();
        }

        static void BuildUI()
        {
            var ui = B.Ui("UI");
            ui.AddComponent<UIController>();

            var hud = B.Ui("GameHUD", ui);
            var gh = hud.AddComponent<GameHUD>();
            gh.RoundHUD = B.Ui("RoundHUD", hud, false);
            gh.timeLabel = B.Txt("TimeLabel", gh.RoundHUD, "Time: 0.0");
            gh.scoreLabel = B.Txt("ScoreLabel", gh.RoundHUD, "Score: 0");
            gh.treasureLabel = B.Txt("TreasureLabel", gh.RoundHUD, "Treasure: 0");
            gh.CountdownHUD = B.Ui("CountdownHUD", hud); // the match opens with a countdown
            gh.countdownLabel = B.Txt("CountdownLabel", gh.CountdownHUD, "3...");
            gh.RoundOverHUD = B.Ui("RoundOverHUD", hud, false);
            B.Txt("RoundOverText", gh.RoundOverHUD, "Round Over!");
            gh.MatchOverHUD = B.Ui("MatchOverHUD", hud, false);
            B.Txt("MatchOverText", gh.MatchOverHUD, "Match Over!");
            var board = B.Ui("Leaderboard", hud);
            var lw = board.AddComponent<LeaderboardWidget>();
            B.Txt("LeaderboardTitle", board, "Leaderboard");
            B.Set(lw, "listContainer", B.Ui("LeaderboardList", board).transform);
            B.Set(lw, "entryPrefab", Prefabs.LeaderboardEntry);
            B.Set(lw, "numEntries", 4);

            var shop = B.Ui("ShopMenu", ui, false);
            var sm = shop.AddComponent<ShopMenu>();
            B.Set(sm, "_MenuBackground", shop.AddComponent<Image>());
            var main = B.Ui("MainShopSubMenu", shop);
            var mss = main.AddComponent<MainShopSubMenu>();
            B.Set(sm, "submenuShop", mss);
            B.Txt("ShopTitle", main, "UPGRADE SHOP");
            mss.treasureValue = B.Txt("ShopTreasureValue", main, "0");
            mss.timeValue = B.Txt("ShopTimeValue", main, "0.0");
            mss.readyButton = B.Btn("ShopReadyButton", main, "READY");
            UpgradeButton(main, "NetLengthButton", UpgradeType.NetLength, "Net Length");
            UpgradeButton(main, "TurnSpeedButton", UpgradeType.TurnSpeed, "Turn Speed");
            UpgradeButton(main, "SpeedUpButton", UpgradeType.SpeedUp, "Speed");
        }

        static void UpgradeButton(GameObject parent, string name, UpgradeType type, string title)
        {
            var g = B.Btn(name, parent, title).gameObject;
            var b = g.AddComponent<ShopUpgradeButton>();
            B.Set(b, "upgradeType", type);
            B.Set(b, "levelValue", B.Txt(name + "Level", g, "0"));
            var costArea = B.Ui(name + "CostArea", g);
            B.Set(b, "costValue", B.Txt(name + "Cost", costArea, "0"));
            B.Set(b, "hideForBottomText", costArea);
            B.Set(b, "bottomText", B.Txt(name + "BottomText", g, "", false));
        }

        static Upgrade Up(UpgradeType type, params (float mod, int cost)[] levels) => new Upgrade {
            UpgradeType = type,
            Levels = levels.Select(l => new Upgrade.UpgradeLevel { StatMod = l.mod, Cost = l.cost }).ToList()
        };

        static Transform[] Points(GameObject parent, string prefix, params Vector3[] positions) =>
            positions.Select((p, i) => B.Go(prefix + i, parent, p.x, p.y, p.z).transform).ToArray();
    }
}
