/*
 * Backs a modal dialog holding three editable integers, the round number and each team's win
 * count, seeded from the constructor arguments. The edited values live only in these bound
 * properties. Closing a confirmed dialog sets EditSessionGameDataResult to a plain success
 * carrying no data, so the caller reads the numbers back from the properties.
 */
using System.Collections.Generic;
using System.Windows;
using ObreFen.Common;
using ObreFen.Service;

namespace ObreFen.WPF
{
    public class EditSessionGameDataViewModel : BaseModalViewModel
    {
        private readonly IList<IPlayerDataContract> _statsPlayers;

        private int _roundNumber;
        public int RoundNumber
        {
            get { return _roundNumber; }
            set { SetField(ref _roundNumber, value, "RoundNumber"); }
        }

        private int _leftTeamWinsCount;
        public int LeftTeamWinsCount
        {
            get { return _leftTeamWinsCount; }
            set { SetField(ref _leftTeamWinsCount, value, "LeftTeamWinsCount"); }
        }

        private int _rightTeamWinsCount;
        public int RightTeamWinsCount
        {
            get { return _rightTeamWinsCount; }
            set { SetField(ref _rightTeamWinsCount, value, "RightTeamWinsCount"); }
        }

        public IResult EditSessionGameDataResult { get; private set; }

        public EditSessionGameDataViewModel(int roundNumber, int leftTeamWinsCount, int rightTeamWinsCount)
        {
            RoundNumber = roundNumber;
            LeftTeamWinsCount = leftTeamWinsCount;
            RightTeamWinsCount = rightTeamWinsCount;
        }
        
        protected override void BeforeClose(object commandParameter)
        {
            // When the dialog is not confirmed, the result is left unset (null).
            if (DialogResult)
            {
                EditSessionGameDataResult = Result.GenerateSuccess();
            }
        }
    }
}
