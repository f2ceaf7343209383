/*
 * Exposes every AchievementType value except OutOfRangePlaceHolder for binding. The list is built
 * once in the constructor, ordered by underlying value as Enum.GetValues returns them.
 */
using ObreFen.Common;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class AchievementsLegendViewModel : BaseViewModel
    {
        private List<AchievementType> _achievemetsList;
        public AchievementsLegendViewModel()
        {
            AchievemetsList = ((AchievementType[])System.Enum.GetValues(typeof(AchievementType))).Where(x => x != AchievementType.OutOfRangePlaceHolder).ToList();
        }

        public List<AchievementType> AchievemetsList
        {
            get => _achievemetsList;
            set => SetField(ref _achievemetsList, value);
        }
    }
}
