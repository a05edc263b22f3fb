/*
 * Holds a date filter and a running flag for a history view, with the page as its own binding
 * context so the XAML can bind to IsRunning and NotIsRunning.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace MelleZo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoricoPage : ContentPage
    {
        private bool _isrunning;
        public StoricoPage()
        {
            InitializeComponent();

            // Sets the start date to the last day of the previous month: the first of the current
            // month, minus one day.
            datadal.Date = new DateTime(DateTime.Today.Year,DateTime.Today.Month,1).AddDays(-1);
            this.AddCommonToolbar();
            this.BindingContext = this;
        }
        public bool IsRunning
        {
            get { return _isrunning; }
            set {
                _isrunning = value;
                OnPropertyChanged("IsRunning");
                // NotIsRunning is derived from the same field, so it has to be notified as well.
                OnPropertyChanged("NotIsRunning");
            }
        }
        public bool NotIsRunning { get => !_isrunning; }
    }
}
