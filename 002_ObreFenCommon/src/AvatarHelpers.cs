/*
 * The two avatar pools: players' and scenarios' images, each in its own folder, with a default
 * image shipped in the program's Resources folder.
 */
using System;
using System.IO;

namespace ObreFen.Common
{
    public class PlayerAvatarHelper : AvatarHelper
    {
        public static PlayerAvatarHelper Instance { get; } = new PlayerAvatarHelper();

        private PlayerAvatarHelper()
            : base(PathManager.ObrefenPlayerAvatarsDirectory, Path.Combine(AppContext.BaseDirectory, PathManagerVariables.ResourcePath, "DefaultPlayerAvatar.jpg"))
        {
        }
    }

    public class ScenarioAvatarHelper : AvatarHelper
    {
        public static ScenarioAvatarHelper Instance { get; } = new ScenarioAvatarHelper();

        private ScenarioAvatarHelper()
            : base(PathManager.ObrefenScenarioAvatarsDirectory, Path.Combine(AppContext.BaseDirectory, PathManagerVariables.ResourcePath, "DefaultScenarioAvatar.jpg"))
        {
        }
    }
}
