/*
 * Lists every AchievementType value, in enum order, for a view that shows each achievement icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF {
	public class TestAchievementIconsViewModel {
		public TestAchievementIconsViewModel() {
			Achievements = Enum.GetValues(typeof(AchievementType)).Cast<AchievementType>().ToList();
		}

		public List<AchievementType> Achievements { get; set; }
	}
}
