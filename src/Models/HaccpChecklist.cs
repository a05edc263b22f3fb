/*
 * Records the answers of an HACCP inspection. The staff, suppliers, storage, refrigeration,
 * premises, hygiene, pest control, record sheets, lot tracing and changes sections each have their
 * own flags and a free-text note. Most flags are bool? so an item can stay unset as well as yes or
 * no; Variazioni is a plain bool and is never unset. Idoneo and NonIdoneo present a single stored
 * verdict.
 */
namespace MelleZo.Models
{
    public class HaccpChecklist
    {
        public int Addetti { get; set; }
        public string InFormazione { get; set; }
        public string NotePersonale { get; set; }
        public bool? ElencoDitte { get; set; }
        public bool? Autocertificazioni { get; set; }
        public string NoteDitte { get; set; }
        public bool? Dispensa { get; set; }
        public bool? Pavimento { get; set; }
        public bool? Magazzino { get; set; }
        public string NoteStoccaggio { get; set; }
        public bool? Attrezzature { get; set; }
        public bool? Separazione { get; set; }
        public bool? Contenitori { get; set; }
        public string NoteFrigo { get; set; }
        public bool? Lavorazione { get; set; }
        public bool? Cottura { get; set; }
        public bool? Lavaggio { get; set; }
        public bool? Somministrazione { get; set; }
        public bool? Prodotti { get; set; }
        public string NoteLocali { get; set; }
        public bool? Personale { get; set; }
        public bool? Norme { get; set; }
        public bool? Divise { get; set; }
        public string NoteIgienePersonale { get; set; }
        public bool? Trappole { get; set; }
        public bool? Planimetria { get; set; }
        public bool? Periodico { get; set; }
        public bool? Schede { get; set; }
        public string NoteDisifestazione { get; set; }
        public bool? SchedaMerci { get; set; }
        public bool? SchedaTemperatura { get; set; }
        public bool? SchedaSanificazione { get; set; }
        public bool? SchedaRifiuto { get; set; }
        public bool? SchedaNonConforme { get; set; }
        public bool? SchedaMonitoraggio { get; set; }
        public string NoteSchede { get; set; }
        public bool? Ingredienti { get; set; }
        public bool? Lotto { get; set; }
        public string NoteLotto { get; set; }
        public bool Variazioni { get; set; }
        public string NoteVariazioni { get; set; }
        /// <summary>
        /// The single backing field for the verdict. It starts false, so a new checklist reads
        /// NonIdoneo until it is set.
        /// </summary>
        private bool _idoneo;
        public bool Idoneo {
            get
            {
                return _idoneo;
            }
            set
            {
                _idoneo = value;
            }
        }
        /// <summary>
        /// Always the inverse of Idoneo. Setting it stores the negated value, so either property
        /// can be bound and both stay consistent.
        /// </summary>
        public bool NonIdoneo 
        { 
            get
            {
                return !_idoneo;
            }
            set
            {
                _idoneo = !value;
            }
        }

    }
}
