/*
 * Mirrors the load progress of an ILodingItems model as bindable Item properties. When built with
 * show true, it subscribes to the model's PropertyChanged. On each PercentualeLoaded change it
 * copies the value into Loading, derives InProgress and a status text, and raises notifications
 * for all three. With show false it only sets InProgress to false and never updates.
 */
using System;

namespace MelleZo.Util
{
    public class LoadingItem : Item
    {
        ILodingItems _model;
        public LoadingItem(ILodingItems model, Boolean show = false)
        {
            if (show)
                model.PropertyChanged += model_PropertyChanged;
            else
                InProgress = false;

            _model = model;
        }

        void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PercentualeLoaded")
            {
                Loading = _model.PercentualeLoaded;
                // Loading is a fraction, so 0.4 gives InProgress true and 1 or more gives false.
                InProgress = Loading < 1;
                if (InProgress)
                    Caricamento = "Caricamento in corso ...";
                else
                    Caricamento = "Caricamento completato";
                
                OnPropertyChanged("Loading");
                OnPropertyChanged("InProgress");
                OnPropertyChanged("Caricamento");
            }
        }
      

        public String Caricamento { get; set; }
        public Double Loading { get; set; }
        public Boolean InProgress { get; set; }
    }
}
