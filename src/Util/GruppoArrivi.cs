using System.Collections.Generic;
using System.ComponentModel;
using MelleZo.Models;

namespace MelleZo.Util
{
    /// <summary>
    /// arrivi di un fornitore (o di un cliente per i resi) da scegliere per un documento
    /// </summary>
    public class GruppoArrivi : List<SelectArrivi>, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the whole-group tick; the items keep their own flags.
        /// </summary>
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string IdFornitore { get; set; }

        /// <summary>
        /// il primo arrivo del gruppo (l'intestazione mostra il suo fornitore o cliente)
        /// </summary>
        public Arrivo Gruppo => Count > 0 ? this[0].Arrivo : null;

        /// <summary>
        /// A return's IdFornitore is read as a client id from Clienti; an empty group has no
        /// Causale, so it falls through to Fornitori.
        /// </summary>
        public string FornitoreName => Gruppo?.Causale == CausaleArrivo.Reso
            ? AppManager.Clienti.GetItem(IdFornitore)?.Nome
            : AppManager.Fornitori.GetItem(IdFornitore)?.Nome;

        /// <summary>
        /// tutto il gruppo selezionato
        /// </summary>
        public bool Selected
        {
            get => _selected;
            // Only the group flag changes and is announced; the items' Selected values stay as
            // they are.
            set { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
        }
    }

    /// <summary>
    /// One arrival and its own tick.
    /// </summary>
    public class SelectArrivi : INotifyPropertyChanged
    {
        private bool _selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public Arrivo Arrivo { get; set; }

        public bool Selected
        {
            get => _selected;
            set { _selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected))); }
        }
    }
}
