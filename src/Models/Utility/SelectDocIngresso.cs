using System.ComponentModel;
using MelleZo.Models.Documenti;

namespace MelleZo.Models.Utility
{
    // Un documento di acquisto da scegliere (AssociaDocPage): l'interruttore della riga è Selected
    public class SelectDocIngresso : INotifyPropertyChanged
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public DocumentoIngresso Documento { get; set; }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
        }
    }
}
