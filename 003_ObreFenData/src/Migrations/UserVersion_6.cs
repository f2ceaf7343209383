/*
 * Replaces the Russian description text of nine built-in scenarios. Each block queries the
 * scenarios whose LocalizationCode is "ru-Ru" and whose Code names one scenario. It overwrites
 * Description on every match and saves that match with Update. No other field is touched, and a
 * code with no matching scenario changes nothing. Each block filters on a different Code, so the
 * blocks touch disjoint records and their order does not affect the result.
 */
using ObreFen.Data.Database.Enities;
using ObreFen.Data.Processing.Security;
using LiteDB;

namespace ObreFen.Data.Migrations {
    [MigrationVersion(6)]
    public class UserVersion_6 : MigrationBase {
        protected override void ApplyInner() {
            //TDM
            var scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "TeamDeathMatch")));
            // Team deathmatch text: two teams, no respawns, and the team with more players still
            // alive at round end wins.
            foreach (var scenario in scenarios)
            {
                scenario.Description = "Игроки делятся на две команды. Цель – за время раунда обнаружить и уничтожить отряд противника. Деактивированные игроки ожидают конца раунда в установленном месте, возрождения запрещены. Победителем признаётся команда, в которой по окончании времени раунда осталось больше «живых» игроков.";
                // Each match is saved separately inside the loop, so a failure partway leaves the
                // earlier matches already updated.
                ScenarioData.Update(scenario);
            }
            //PointCapture
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "PointCapture")));
            // Point capture text: teams race to control points and hold them. At round end each
            // point flashes the colour of the team that held it longest, and the longest total
            // hold wins.
            foreach (var scenario in scenarios) {
                scenario.Description = "Игроки делятся на команды. Задача - добраться до установленных на полигоне контрольных точек раньше соперника, захватить и удерживать их как можно дольше. По окончании раунда каждая точка начнёт мигать цветом команды, которая владела ею дольше других. Победителем признаётся команда, удерживавшая контрольные точки дольше соперника.";
                ScenarioData.Update(scenario);
            }
            //RoyalBattle
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "RoyalBattle")));
            // Royal battle text: players start unarmed and must find taggers on the field. It is
            // every player for themselves with no respawns, the zone shrinks periodically, and the
            // last survivor wins.
            foreach (var scenario in scenarios) {
                scenario.Description = "Игроки начинают раунд без оружия - тагеры они должны найти на полигоне самостоятельно. Каждый сам за себя. Убитые игроки не возрождаются. С определённой периодичностью игровая зона уменьшается. Последний оставшийся в живых игрок становится победителем.";
                ScenarioData.Update(scenario);
            }
            //WarOfTheWorlds
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "WarOfTheWorlds")));
            // War of the Worlds text: four teams, and the team with the most points at round end
            // wins.
            foreach (var scenario in scenarios) {
                scenario.Description = "Четыре команды, четыре мира. Цель твоей команды – обнаружение и уничтожение противника. Победителем признаётся команда, которая по окончании времени раунда набрала больше всех очков.";
                ScenarioData.Update(scenario);
            }
            //LastHero
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "LastHero")));
            // Last hero text: players scatter with deactivated kits, and the taggers switch on
            // after a set time. It is every player for themselves, and the last survivor wins.
            foreach (var scenario in scenarios) {
                scenario.Description = "Игроки с деактивированными игровыми комплектами разбегаются по полигону. Спустя установленное время происходит активация тагеров. Игра проходит в режиме «каждый сам за себя». Победителем становится последний оставшийся в живых боец.";
                ScenarioData.Update(scenario);
            }
            //VampireZombie
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "VampiresZombies")));
            // The query uses the stored code "VampiresZombies". Text: two teams, no medkits, and a
            // killed player respawns on the opposing team after a while. The game ends when
            // everyone is on one team.
            foreach (var scenario in scenarios) {
                scenario.Description = "Живые мертвецы и вурдалаки сошлись в битве за главенство над человечеством. Игроки делятся на две команды. Главная особенность сценария в том, что виртуально убитый игрок через некоторое время возрождается в команде соперника. Использование аптечек не предусмотрено. Игра длится до того момента, пока все участники не окажутся в одной команде.";
                ScenarioData.Update(scenario);
            }
            //VampireWerewolves
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "VampiresWerewolves")));
            // Vampires and werewolves text: the same team-switching rule, triggered by losing
            // virtual health points. It also ends when everyone is on one team.
            foreach (var scenario in scenarios) {
                scenario.Description = "Конфликт между двумя бессмертными расами вышел на новый уровень. Они не могут уничтожить друг друга, но могут обратить противника в себе подобного – после потери виртуальных очков здоровья игрок через некоторое время возрождается в команде соперника. Игра длится до того момента, пока все участники не окажутся в одной команде.";
                ScenarioData.Update(scenario);
            }
            //Standoff
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "StandoffSport")));
            // The query uses the stored code "StandoffSport". Text: two teams with identical
            // weapons start from their bases on a signal, and the most points at round end wins.
            foreach (var scenario in scenarios) {
                scenario.Description = "Игроки делятся на две команды. У них одинаковое оружие с идентичными тактико-техническими характеристиками. Таким образом, исход игры зависит только от мастерства участников. Бойцы расходятся по базам и стартуют по сигналу. Победителем признаётся команда, которая по окончании времени раунда набрала больше всех очков.";
                ScenarioData.Update(scenario);
            }
            //Hunger Games
            scenarios = ScenarioData.GetList(Query.And(
                Query.EQ("LocalizationCode", "ru-Ru"),
                Query.EQ("Code", "HungerGames")));
            // Hunger games text: kits wait deactivated at a central depot. Players grab them on a
            // signal and hide, the kits activate after a set time, and the goal is to survive and
            // eliminate everyone else.
            foreach (var scenario in scenarios) {
                scenario.Description = "В центре полигона размещается импровизированный склад с разнообразными игровыми комплектами. Тагеры находятся в деактивированном состоянии. Участники располагаются на одинаковом расстоянии от склада. По сигналу они разбирают игровые комплекты и прячутся на территории полигона. Спустя установленное время комплекты активируются. Игра проходит в режиме «каждый сам за себя». Задача - выжить самому и уничтожить всех соперников за время раунда.";
                ScenarioData.Update(scenario);
            }
        }
    }
}
