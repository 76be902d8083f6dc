/*
 * Fills a fixed list of credit entries, each a role title paired with one or more names, whenever
 * the view appears. GetNames runs on the main thread and replaces the whole collection, so the
 * setter's change notification refreshes any binding.
 */
using System;
using System.Collections.ObjectModel;
using Calendar.Models;
using FreshMvvm;
using Xamarin.Forms;

namespace Calendar.ViewModels
{
    public class CreditsViewModel : FreshBasePageModel
    {
        #region Prop
        private ObservableCollection<WorkGroup> _workGroup;
        public ObservableCollection<WorkGroup> WorkGroup
        {
            get
            {
                return _workGroup;
            }
            set
            {
                _workGroup = value;
                RaisePropertyChanged(nameof(WorkGroup));
            }
        }

        #endregion

        #region Override
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Queued to the main thread, so the list may be filled after base.ViewIsAppearing has
            // returned.
            Device.BeginInvokeOnMainThread(GetNames);
            base.ViewIsAppearing(sender, e);
        }
        #endregion

        #region Private
        /// <summary>
        /// Entries with several names separate them with &lt;br/&gt; inside one string.
        /// </summary>
        void GetNames()
        {
            WorkGroup = new ObservableCollection<WorkGroup>{
                new WorkGroup("Drejtuese Projekti:","Ana SHEMBULLI"),
                new WorkGroup("Koordinatore:","Besa SHEMBULLI"),
                new WorkGroup("Redaktor fetar:","DR. Dritan SHEMBULLI <br/>Ervin SHEMBULLI"),
                new WorkGroup("Redaktor gjuhësor:","Flora SHEMBULLI"),
                new WorkGroup("Dizajn dhe Kopertina:","Gentiana SHEMBULLI"),
                new WorkGroup("Bashkëpunuan:","Hana SHEMBULLI <br/>Ilira SHEMBULLI")
            };
        }
        #endregion
    }
}
