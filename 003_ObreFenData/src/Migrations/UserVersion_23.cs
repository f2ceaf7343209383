/*
 * Rebuilds each scenario's image path by keeping only its file name and placing it in the scenario
 * avatars directory. The relative form produced by ScenarioAvatarHelper is then stored.
 */
namespace ObreFen.Data.Migrations
{
    using System;
    using System.IO;

    using ObreFen.Common;
    using ObreFen.Data.Database.Enities;

    [MigrationVersion(23)]
    public class UserVersion_23 : MigrationBase
    {
        protected override void ApplyInner()
        {
            foreach (var scenario in ScenarioData.GetList())
            {
                var path = scenario.ImagePath;
                // With no '/' in the path, LastIndexOf gives -1, so the whole path is kept;
                // "a/b/c.png" yields "c.png".
                var fileName = path.Substring(path.LastIndexOf('/') + 1);

                var rawAbsolutePath = Path.Combine(PathManager.ObrefenScenarioAvatarsDirectory, fileName);

                scenario.ImagePath = ScenarioAvatarHelper.Instance.ToRelativePath(rawAbsolutePath);

                ScenarioData.Update(scenario);
            }
        }
    }
}
