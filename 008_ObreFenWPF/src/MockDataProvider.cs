/*
 * Builds one in-memory set of sample data the first time any member of the class is used: game
 * parameters, weapons, roles, scenarios, devices, ten days of session statistics and tournament
 * team cards. The static constructor fills everything in a fixed order, because weapons and roles
 * are linked to scenarios, scenarios take the finished roles and weapons, and team cards draw on
 * the tournaments, categories and teams and on the players cached by ObreFenMockSevice. Device ids
 * come from one counter shared by CreateDevices and the timed background task. Listeners get
 * devices through DeviceRegistered, raised by Subcribe for the prepared set and by the background
 * task for each new one.
 */
using ObreFen.Common;
using static ObreFen.Common.ParametersIdentity;
using ObreFen.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public static class MockDataProvider
    {
        /// <summary>
        /// Runs once, before the first use of any static member, so every list below is ready by
        /// the time a caller reads it.
        /// </summary>
        static MockDataProvider()
        {
            #region Initialize
            _roleCounter = 0;
            // Device ids start at 1; field devices take no id from this counter.
            _currentPlayerId = 1;

            #region Init params

            // The same paramId variable is passed by ref to every Create call, so any change
            // Create makes to it carries over to the next entry.
            byte paramId = 0;

            Parameters = new List<IParameterContractBase>
            {
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.TeamsCount, 2, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.HitPoints, 50, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.DeathPoints, 10, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.FragPoints, 25, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.KillTeammatePoints, 15, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.RevivePoints, 5, ParametersGroupContainerType.None),
            };
            #endregion

            Weapons = new List<IWeaponDataContract>();
            // One random weapon for each WeaponType value, in enum order.
            foreach (WeaponType type in Enum.GetValues(typeof(WeaponType)))
            {
                Weapons.Add(MockWeaponDataContract.CreateRandom(type));
            }

            // Roles must exist before the weapons and scenarios below are initialized, since both
            // draw on this list.
            Roles = Get();

            // Only the titles switch language; the descriptions and the third (key) argument are
            // the same either way.
            bool isRu = LanguageManager.Instance.CurrentLanguage.Name == "ru-RU";
            SystemScenarios = new List<IScenarioDataContract>()
            {
                MockScenarioDataContract.Create(true, isRu? "КОМАНДНАЯ БИТВА" : "TEAM DEATHMATCH", "TeamDeathMatch", "Игроки делятся на две команды. Цель – за время раунда обнаружить и уничтожить отряд противника. Деактивированные игроки ожидают конца раунда в установленном месте, возрождения запрещены. Победителем признаётся команда, в которой по окончании времени раунда осталось больше «живых» игроков."),
                MockScenarioDataContract.Create(true, isRu? "ЗАХВАТ КОНТРОЛЬНЫХ ТОЧЕК" : "CONTROL POINTS CAPTURE", "PointCapture", "Игроки делятся на команды. Задача - добраться до установленных на полигоне контрольных точек раньше соперника, захватить и удерживать их как можно дольше. По окончании раунда каждая точка начнёт мигать цветом команды, которая владела ею дольше других. Победителем признаётся команда, удерживавшая контрольные точки дольше соперника."),
                MockScenarioDataContract.Create(true, isRu? "КОРОЛЕВСКАЯ БИТВА" : "ROYAL BATTLE", "RoyalBattle", "Игроки начинают раунд без оружия - тагеры они должны найти на полигоне самостоятельно. Каждый сам за себя. Убитые игроки не возрождаются. С определённой периодичностью игровая зона уменьшается. Последний оставшийся в живых игрок становится победителем."),
                MockScenarioDataContract.Create(true, isRu? "ВОЙНА МИРОВ" : "WAR OF THE WORLDS", "WarOfTheWorlds", "Четыре команды, четыре мира. Цель твоей команды – обнаружение и уничтожение противника. Победителем признаётся команда, которая по окончании времени раунда набрала больше всех очков."),
                MockScenarioDataContract.Create(true, isRu? "ПОСЛЕДНИЙ ГЕРОЙ" : "LAST HERO", "LastHero", "Игроки с неактивированными игровыми комплектами разбегаются по полигону. Спустя установленное время происходит активация тагеров. Игра проходит в режиме «каждый сам за себя». Победителем становится последний оставшийся в живых боец."),
                MockScenarioDataContract.Create(true, isRu? "ВАМПИРЫ ПРОТИВ ЗОМБИ" : "VAMPIRES VS. ZOMBIES", "VampiresZombie", "Живые мертвецы и вурдалаки сошлись в битве за главенство над человечеством. Игроки делятся на две команды. Главная особенность сценария в том, что виртуально убитый игрок через некоторое время возрождается в команде соперника. Использование аптечек не предусмотрено. Игра длится до того момента, пока все участники не окажутся в одной команде."),
                MockScenarioDataContract.Create(true, isRu? "ВАМПИРЫ ПРОТИВ ОБОРОТНЕЙ" : "VAMPIRES VS. WEREWOLVES", "VampiresWerewolves", "Конфликт между двумя бессмертными расами вышел на новый уровень. Они не могут уничтожить друг друга, но могут обратить противника в себе подобного – после потери виртуальных очков здоровья игрок через некоторое время возрождается в команде соперника. Игра длится до того момента, пока все участники не окажутся в одной команде."),
                MockScenarioDataContract.Create(true, isRu? "ПРОТИВОСТОЯНИЕ. СПОРТИВНЫЙ РЕЖИМ" : "STANDOFF - SPORTS MODE", "Standoff", "Игроки делятся на две команды. У них одинаковое оружие с идентичными тактико-техническими характеристиками. Таким образом, исход игры зависит только от мастерства участников. Бойцы расходятся по базам и стартуют по сигналу. Победителем признаётся команда, которая по окончании времени раунда набрала больше всех очков."),
                MockScenarioDataContract.Create(true, isRu? "ГОЛОДНЫЕ ИГРЫ" : "HUNGER GAMES", "HungerGames", "В центре полигона размещается импровизированный склад с разнообразными игровыми комплектами. Тагеры находятся в неактивированном состоянии. Участники располагаются на одинаковом расстоянии от склада. По сигналу они разбирают игровые комплекты и прячутся на территории полигона. Спустя установленное время комплекты активируются. Игра проходит в режиме «каждый сам за себя». Задача - выжить самому и уничтожить всех соперников за время раунда.")
            };

            CustomScenarios = new List<IScenarioDataContract>();

            // ToList makes a separate list, so anything added to CustomScenarios later does not
            // show up in AllScenarios.
            AllScenarios = SystemScenarios.Concat(CustomScenarios).ToList();


            // Each weapon is linked to one random scenario and one random role and gets the shared
            // Parameters list; the cast assumes every weapon came from
            // MockWeaponDataContract.CreateRandom above.
            Weapons.ForEach(w => (w as MockWeaponDataContract).Initialize(
                    RandomProvider.GetRandomItemFromList(AllScenarios),
                    RandomProvider.GetRandomItemFromList(Roles),
                    Parameters));

            Roles.ForEach(w => (w as MockPlayerRoleDataContract).Initialize(RandomProvider.GetRandomItemFromList(AllScenarios), Parameters));

            // Each scenario gets its own fresh parameter list, differing only in team count, plus
            // all roles and all weapons.
            for (int i = 0; i < AllScenarios.Count; i++)
            {
                // Team counts run 4, 3, 2, 1 for the first four scenarios; from the fifth on, 4 -
                // i is zero or negative, so the ternary falls back to 4.
                int teamCount = 4 - i;

                List<IParameterContractBase> parameters = GetParametersForScenario(teamCount > 0 ? teamCount : 4);

                (AllScenarios[i] as MockScenarioDataContract).Initialize(Roles, Weapons, parameters);
            }


            // Called after the weapons exist; device ids start where _currentPlayerId stands, so
            // the background task later continues from the last id used here.
            CreateDevices();


            //Statistic

            GameSessions = new List<IGameSessionStatisticDataContract>();
            GameStatistic = new List<IGameStatisticDataContract>();
            // Ten sessions with ten random statistics each, 100 statistics in all.
            for (int g = 0; g < 10; g++)
            {
                // Session g runs from noon g + 1 days ago to 14:00 that day: g = 0 is yesterday, g
                // = 9 is ten days back.
                DateTime start = DateTime.Now.Date.AddHours(12).AddDays(-g - 1);
                DateTime finish = start.AddHours(2);

                MockGameSessionStatisticDataContract session = new MockGameSessionStatisticDataContract(g, start, finish);
                GameSessions.Add(session);
                List<IGameStatisticDataContract> statistic = new List<IGameStatisticDataContract>();

                for (int j = 0; j < 10; j++)
                {
                    statistic.Add(MockGameStatisticDataContract.CreateRandom(session));
                }

                GameStatistic.AddRange(statistic);
                // The session and the global GameStatistic list share the same statistic objects.
                session.GameStatistics = statistic;
            }


            #endregion

            CurrentSessionProvider = MockGameSessionInfoProvider.Create();


            Tournaments = new List<ITournamentDataContract>()
            {
                new MockTournamentModel(1 , "Open Renvilix Cup 2010"),
				new MockTournamentModel(2 , "Open Renvilix Cup 2011"), 
				new MockTournamentModel(3 , "Open Renvilix Cup 2012"), 
				new MockTournamentModel(4 , "Open Renvilix Cup 2013"), 
				new MockTournamentModel(5 , "Open Renvilix Cup 2014"), 
				new MockTournamentModel(6 , "Open Renvilix Cup 2015"), 
				new MockTournamentModel(7 , "Open Renvilix Cup 2016"), 
				new MockTournamentModel(8 , "Open Renvilix Cup 2017"), 
				new MockTournamentModel(9 , "Open Renvilix Cup 2018"), 
				new MockTournamentModel(10, "Open Renvilix Cup 2019"), 
				new MockTournamentModel(11, "Open Renvilix Cup 2020"), 
				new MockTournamentModel(12, "Open Renvilix Cup 2021"), 
            };

            Teams = new List<ITeamDataContract>()
            {
                new MockTeamModel(1 , "Scream Shadow"),
                new MockTeamModel(2 , "Noob Power"),
                new MockTeamModel(3 , "Alpha Impact"),
                new MockTeamModel(4 , "Dark Scatter"),
            };
            Categories = new List<ICategoryDataContract>()
            {
                new MockCategoryModel( 1 , "7-9"),
                new MockCategoryModel( 2 , "10-13"),
                new MockCategoryModel( 3 , "14-16"),
                new MockCategoryModel( 4 , "17-19"),
                new MockCategoryModel( 5 , "20+"),
            };

            // Must run last: it walks Tournaments, Categories and Teams, all of which are assigned
            // just above.
            CreateTeamCards_Test_3();
        }

        #region Tournaments

        /// <summary>
        /// Makes teamCardsCount cards with random tournament, category and team; players are taken
        /// from a shuffled pool and removed from it, so no player repeats until the pool runs dry
        /// and is refilled from CachedPlayers.
        /// </summary>
        private static void CreateTeamCards_Test_1(int teamCardsCount, int playersCount = 0)
        {
            List<IPlayerDataContract> players = new List<IPlayerDataContract>();

            // Refills the pool with a fresh shuffled copy of CachedPlayers; if that source is
            // empty, the cards get no players.
            void Update()
            {
                players = ObreFenMockSevice.CachedPlayers.ToList();
                players.Shuffle();
            }
            Update();

            TeamCards = new List<ITeamCardContract>();

            for (int i = 0; i < teamCardsCount; i++)
            {
                if (players.Count == 0) Update();

                ITournamentDataContract tournament = RandomProvider.GetRandomItemFromList(Tournaments);
                ICategoryDataContract category = RandomProvider.GetRandomItemFromList(Categories);
                ITeamDataContract team = RandomProvider.GetRandomItemFromList(Teams);

                List<IPlayerDataContract> tPlayers = new List<IPlayerDataContract>();

                // A playersCount of 0 means a random team size from RandomProvider.GetInt(2, 5);
                // if fewer players remain, Take returns only those left.
                if (playersCount == 0)
                {
                    tPlayers = players.Take(RandomProvider.GetInt(2, 5)).ToList();
                }
                else
                {
                    tPlayers = players.Take(playersCount).ToList();
                }

                // Removing the chosen players keeps them off later cards until the next refill.
                tPlayers.ForEach(p => players.Remove(p));

                TeamCards.Add(new MockTeamCard(i + 1, tournament, category, team, tPlayers.ToArray()));

                if (players.Count == 0) Update();
            }
        }

        /// <summary>
        /// Three cards in one random tournament with 7, 6 and 2 players taken in turn from one
        /// shuffled list, so no player appears twice; CachedPlayers must hold at least 15 players,
        /// or RemoveRange in CreateTournamentCard throws.
        /// </summary>
        private static void CreateTeamCards_Test_2()
        {
            List<IPlayerDataContract> players = ObreFenMockSevice.CachedPlayers.ToList();
            players.Shuffle();

            ITournamentDataContract tournament = RandomProvider.GetRandomItemFromList(Tournaments);

            TeamCards = new List<ITeamCardContract>
            {
                CreateTournamentCard(1, tournament, 7, players),
                CreateTournamentCard(2, tournament, 6, players),
                CreateTournamentCard(3, tournament, 2, players),
            };
        }

        /// <summary>
        /// Makes one card for every tournament, category and team: 12 × 5 × 4 = 240 cards with ids
        /// 1 to 240. Each card gets the first ten of a freshly reshuffled list, so a player can sit
        /// on many cards, and a card gets fewer than ten when CachedPlayers holds fewer.
        /// </summary>
        private static void CreateTeamCards_Test_3()
        {
            TeamCards = new List<ITeamCardContract>();

            List<IPlayerDataContract> players = ObreFenMockSevice.CachedPlayers.ToList();
            int id = 1;
            foreach (var tournament in Tournaments)
            {
                foreach (var category in Categories)
                {
                    foreach (var team in Teams)
                    {
                        players.Shuffle();
                        var selectedPlayers = players.Take(10);

                        // ToArray evaluates the lazy Take right away, before the next pass
                        // reshuffles the list.
                        MockTeamCard card = new MockTeamCard(id++, tournament, category, team, selectedPlayers.ToArray());
                        TeamCards.Add(card);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first playersCount players and removes them from the caller's list, so
        /// consecutive calls on one list hand out players that don't overlap.
        /// </summary>
        private static MockTeamCard CreateTournamentCard(int id, ITournamentDataContract tournament, int playersCount, List<IPlayerDataContract> players)
        {
            ICategoryDataContract category = RandomProvider.GetRandomItemFromList(Categories);
            ITeamDataContract team = RandomProvider.GetRandomItemFromList(Teams);
            List<IPlayerDataContract> tPlayers = players.Take(playersCount).ToList();
            players.RemoveRange(0, playersCount);

            return new MockTeamCard(id, tournament, category, team, tPlayers.ToArray());
        }

        public static List<ITournamentDataContract> Tournaments { get; set; }
        public static List<ITeamDataContract> Teams { get; set; }
        public static List<ICategoryDataContract> Categories { get; set; }

        public static List<ITeamCardContract> TeamCards { get; set; }

        #endregion


        /// <summary>
        /// Raised with each device by Subcribe and the background device task; no handler means
        /// nothing happens.
        /// </summary>
        public static event Action<IDeviceContract> DeviceRegistered;
        public static event Action<IDeviceContract> DeviceRemoved;

        /// <summary>
        /// Builds seven roles from the first seven names in _roles. Each call advances
        /// _roleCounter, so the first call numbers roles 1 to 7 and a second call 8 to 14.
        /// </summary>
        public static List<IPlayerRoleDataContract> Get()
        {
            // Arguments are evaluated left to right, so the number in the description and the
            // final argument are the same: the first role gets "Player Role Description #1" and 1.
            // ToList runs the lazy Select exactly once.
            var res = _roles.Take(7).Select(r => new MockPlayerRoleDataContract(null, "Default", r, $"Player Role Description #{++_roleCounter}", default, default, _roleCounter)).Cast<IPlayerRoleDataContract>();
            return res.ToList();
        }

        private static List <IParameterContractBase> GetParametersForScenario(int teamCount)
        {
            // paramId starts at 0 for every scenario's list, just as for the shared Parameters
            // list.
            byte paramId = 0;

            return new List<IParameterContractBase>
            {
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.TeamsCount, teamCount, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.HitPoints, 50, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.DeathPoints, 10, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.FragPoints, 25, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.KillTeammatePoints, 15, ParametersGroupContainerType.None),
                MockParameterContract<int>.Create(ref paramId, DeviceType.Undefined, ObreFen.Common.ParametersIdentity.Parameters.RevivePoints, 5, ParametersGroupContainerType.None),
            };
        }

        /// <summary>
        /// Adds four field devices, then one complex device per pair of weapon types, then one per
        /// single weapon type. Team colors cycle 0, 1, 2 across both loops; with four weapon types,
        /// the pair loop gives ids 1 and 2 with colors 0 and 1, and the single loop ids 3 to 6 with
        /// colors 2, 0, 1, 2.
        /// </summary>
        private static void CreateDevices()
        {
            List<IPlayableDeviceContract> devices = new List<IPlayableDeviceContract>();

            byte teamCounter = 0;
            int weaponCount = Enum.GetValues(typeof(WeaponType)).Length;
            devices.Add(CreateFieldDevice(DeviceType.DigitalFlag));
            devices.Add(CreateFieldDevice(DeviceType.CapturePoint));
            devices.Add(CreateFieldDevice(DeviceType.NuclearCase));
            devices.Add(CreateFieldDevice(DeviceType.BattleBase));


            // Steps by two, giving each device weapon types i and i + 1.
            for (Byte i = 0; i < weaponCount; i += 2)
            {
                var tColor = (TeamValue)teamCounter++;

                // Wraps the color counter back to 0 after the third color is handed out.
                if (teamCounter == 3)
                {
                    teamCounter = 0;
                }

                var deviceID = _currentPlayerId++;

                IPlayableDeviceContract device = CreateDevice(deviceID, DeviceType.Complex, tColor, (WeaponType)i, (WeaponType)(i + 1));
                devices.Add(device);
            }

            for (Byte i = 0; i < weaponCount; i++)
            {
                var tColor = (TeamValue)teamCounter++;

                if (teamCounter == 3)
                {
                    teamCounter = 0;
                }

                var deviceID = _currentPlayerId++;

                IPlayableDeviceContract device = CreateDevice(deviceID, DeviceType.Complex, tColor, (WeaponType)i);
                devices.Add(device);

            }

            // Devices is a fixed snapshot; devices made later by StartDeviceCreatingTask are not
            // added to it.
            Devices = devices.ToArray();
        }

        private static IPlayableDeviceContract CreateDevice(ushort playerId, DeviceType deviceType, TeamValue teamColor, WeaponType firstWeaponType, WeaponType? secondWeaponType = default)
        {
            return MockPlayableDeviceContract.Create(playerId, deviceType, teamColor, firstWeaponType, secondWeaponType);
        }

        private static IPlayableDeviceContract CreateFieldDevice(DeviceType deviceType)
        {
            return MockPlayableDeviceContract.CreateFieldDevice(deviceType);
        }

        public static List<IGameStatisticDataContract> GameStatistic { get; private set; }
        public static List<IGameSessionStatisticDataContract> GameSessions { get; private set; }

        public static List<IScenarioDataContract> SystemScenarios { get; private set; }
        public static List<IScenarioDataContract> CustomScenarios { get; private set; }
        public static List<IScenarioDataContract> AllScenarios { get; private set; }

        public static List<IPlayerRoleDataContract> Roles { get; private set; }
        public static List<IWeaponDataContract> Weapons { get; private set; }
        public static List<IParameterContractBase> Parameters { get; private set; }

        public static IPlayableDeviceContract[] Devices { get; private set; }

        public static MockGameSessionInfoProvider CurrentSessionProvider { get; set; }

        /// <summary>
        /// Raises DeviceRegistered once for each device in Devices, so handlers must be attached
        /// before the call.
        /// </summary>
        public static void Subcribe()
        {
            foreach(var device in  Devices)
            {
                DeviceRegistered?.Invoke(device);
            }
        }

        /// <summary>
        /// Starts a task that makes one complex device every ten seconds, with two random weapon
        /// types (possibly the same) and team color Red. It raises DeviceRegistered from that task,
        /// not from the caller's thread. It stops once _currentPlayerId reaches 255, so the last id
        /// handed out is 254.
        /// </summary>
        public static void StartDeviceCreatingTask()
        {
            Task.Factory.StartNew(() =>
            {
                while (_currentPlayerId < 255)
                {
                    Thread.Sleep(10_000);
                    var deviceID = _currentPlayerId++;
                    var teamColor = TeamValue.Red;
                    var weaponType = RandomProvider.GetEnum<WeaponType>();
                    var secondWeaponType = RandomProvider.GetEnum<WeaponType>();

                    var device = CreateDevice(deviceID, DeviceType.Complex, teamColor, weaponType, secondWeaponType);

                    DeviceRegistered?.Invoke(device);
                }
            });
        }

        /// <summary>
        /// Get takes only the first seven entries.
        /// </summary>
        static string[] _roles = new[]
        {
            "SNIPER",
            "STORM TROOPER",
            "SCOUT",
            "MACHINE-GUNN",
            "COMMANDER",
            "ENGINEER",
            "MEDIC",

            "СНАЙПЕР",
            "ШТУРМОВИК",
            "РАЗВЕДЧИК",
            "ПУЛЕМЕТЧИК",
            "КОМАНДИР",
            "ИНЖЕНЕР",
            "МЕДИК",
        };


        /// <summary>
        /// Counts roles made by Get; each role's number and description suffix come from it.
        /// </summary>
        static int _roleCounter;
        /// <summary>
        /// Next device id, shared by CreateDevices and the background device task.
        /// </summary>
        static ushort _currentPlayerId;
    }
}
