/*
 * Backs a modal dialog for editing a list of email strings. Users can add the typed CurrentEmail,
 * remove entries, or import addresses from the player records passed in. Every add path skips
 * empty strings and values already present, so the list never gains duplicates. Only a confirmed
 * dialog publishes the list as EditEmailsListResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class EditEmailsListViewModel : BaseModalViewModel
    {
        /// <summary>
        /// Player records supplied by the caller; read only by the import command.
        /// </summary>
        private readonly IList<IPlayerDataContract> _statsPlayers;

        public RelayCommand AddEmailCommand { get; set; }
        public RelayCommand DeleteEmailCommand { get; set; }
        public RelayCommand ImportFromStatsCommand { get; set; }

        private string _currentEmail;
        public string CurrentEmail
        {
            get { return _currentEmail; }
            set { SetField(ref _currentEmail, value, "CurrentEmail"); }
        }

        private WpfObservableRangeCollection<string> _emailsList;
        public WpfObservableRangeCollection<string> EmailsList
        {
            get { return _emailsList; }
            set { SetField(ref _emailsList, value, "EmailsList"); }
        }

        public IResult EditEmailsListResult { get; private set; }

        public EditEmailsListViewModel(IList<IPlayerDataContract> players)
        {
            _statsPlayers = players;

            EmailsList = new WpfObservableRangeCollection<string>(true, null);     
            DeleteEmailCommand = new RelayCommand(this.DeleteEmail, null);
            ImportFromStatsCommand = new RelayCommand(this.ImportEmailsFromStats, null);
            AddEmailCommand = new RelayCommand(this.AddEmail, null);
        }

        private void ImportEmailsFromStats(object obj)
        {
            // Null and empty emails are collected too and filtered out below; Contains also sees
            // entries added earlier in this loop, so repeated emails collapse to one.
            var emails = _statsPlayers.Select(x => x.Email).ToList();
            foreach (var email in emails)
            {
                if (!string.IsNullOrEmpty(email) && !EmailsList.Contains(email))
                {
                    EmailsList.Add(email);
                }
            }
        }

        public void AddEmail(object input)
        {
            if (string.IsNullOrEmpty(CurrentEmail)) return;
            if (!EmailsList.Contains(CurrentEmail))
            {
                EmailsList.Add(CurrentEmail);
            }
            // Clears the input even when the email was a duplicate and was not added.
            CurrentEmail = "";
        }

        public void DeleteEmail(object input)
        {
            // The command parameter must be a string or null; any other type throws on this cast.
            var email = (string)input;
            EmailsList.Remove(email);
        }

        protected override void BeforeClose(object commandParameter)
        {
            // Keeps a typed but not yet added email, whether or not the dialog is confirmed.
            if (!string.IsNullOrEmpty(CurrentEmail) && !EmailsList.Contains(CurrentEmail))
            {
                EmailsList.Add(CurrentEmail);
            }

            if (DialogResult)
            {
                EditEmailsListResult = ObjectResult.GenerateSuccess(EmailsList);
            }
        }
    }
}
