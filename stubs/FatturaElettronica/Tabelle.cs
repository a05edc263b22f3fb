// Stand-in for the FatturaElettronica package (not served here): the code tables MelleZo reads (Tabelle.Provincia).
using System.Linq;

namespace FatturaElettronica.Tabelle
{
    public class IdNome
    {
        public IdNome(string codice, string nome)
        {
            Codice = codice;
            Nome = nome;
        }

        public string Codice { get; }
        public string Nome { get; }
    }

    public abstract class Tabella
    {
        public abstract IdNome[] List { get; }

        public string[] Codici => List.Select(o => o.Codice).ToArray();
    }

    // Le province italiane per sigla
    public class Provincia : Tabella
    {
        static readonly IdNome[] _list =
        {
            new IdNome("AG", "Agrigento"), new IdNome("AL", "Alessandria"), new IdNome("AN", "Ancona"), new IdNome("AO", "Aosta"),
            new IdNome("AP", "Ascoli Piceno"), new IdNome("AQ", "L'Aquila"), new IdNome("AR", "Arezzo"), new IdNome("AT", "Asti"),
            new IdNome("AV", "Avellino"), new IdNome("BA", "Bari"), new IdNome("BG", "Bergamo"), new IdNome("BI", "Biella"),
            new IdNome("BL", "Belluno"), new IdNome("BN", "Benevento"), new IdNome("BO", "Bologna"), new IdNome("BR", "Brindisi"),
            new IdNome("BS", "Brescia"), new IdNome("BT", "Barletta-Andria-Trani"), new IdNome("BZ", "Bolzano"), new IdNome("CA", "Cagliari"),
            new IdNome("CB", "Campobasso"), new IdNome("CE", "Caserta"), new IdNome("CH", "Chieti"), new IdNome("CI", "Carbonia-Iglesias"),
            new IdNome("CL", "Caltanissetta"), new IdNome("CN", "Cuneo"), new IdNome("CO", "Como"), new IdNome("CR", "Cremona"),
            new IdNome("CS", "Cosenza"), new IdNome("CT", "Catania"), new IdNome("CZ", "Catanzaro"), new IdNome("EN", "Enna"),
            new IdNome("FC", "Forlì-Cesena"), new IdNome("FE", "Ferrara"), new IdNome("FG", "Foggia"), new IdNome("FI", "Firenze"),
            new IdNome("FM", "Fermo"), new IdNome("FR", "Frosinone"), new IdNome("GE", "Genova"), new IdNome("GO", "Gorizia"),
            new IdNome("GR", "Grosseto"), new IdNome("IM", "Imperia"), new IdNome("IS", "Isernia"), new IdNome("KR", "Crotone"),
            new IdNome("LC", "Lecco"), new IdNome("LE", "Lecce"), new IdNome("LI", "Livorno"), new IdNome("LO", "Lodi"),
            new IdNome("LT", "Latina"), new IdNome("LU", "Lucca"), new IdNome("MB", "Monza e della Brianza"), new IdNome("MC", "Macerata"),
            new IdNome("ME", "Messina"), new IdNome("MI", "Milano"), new IdNome("MN", "Mantova"), new IdNome("MO", "Modena"),
            new IdNome("MS", "Massa-Carrara"), new IdNome("MT", "Matera"), new IdNome("NA", "Napoli"), new IdNome("NO", "Novara"),
            new IdNome("NU", "Nuoro"), new IdNome("OG", "Ogliastra"), new IdNome("OR", "Oristano"), new IdNome("OT", "Olbia-Tempio"),
            new IdNome("PA", "Palermo"), new IdNome("PC", "Piacenza"), new IdNome("PD", "Padova"), new IdNome("PE", "Pescara"),
            new IdNome("PG", "Perugia"), new IdNome("PI", "Pisa"), new IdNome("PN", "Pordenone"), new IdNome("PO", "Prato"),
            new IdNome("PR", "Parma"), new IdNome("PT", "Pistoia"), new IdNome("PU", "Pesaro e Urbino"), new IdNome("PV", "Pavia"),
            new IdNome("PZ", "Potenza"), new IdNome("RA", "Ravenna"), new IdNome("RC", "Reggio Calabria"), new IdNome("RE", "Reggio Emilia"),
            new IdNome("RG", "Ragusa"), new IdNome("RI", "Rieti"), new IdNome("RM", "Roma"), new IdNome("RN", "Rimini"),
            new IdNome("RO", "Rovigo"), new IdNome("SA", "Salerno"), new IdNome("SI", "Siena"), new IdNome("SO", "Sondrio"),
            new IdNome("SP", "La Spezia"), new IdNome("SR", "Siracusa"), new IdNome("SS", "Sassari"), new IdNome("SU", "Sud Sardegna"),
            new IdNome("SV", "Savona"), new IdNome("TA", "Taranto"), new IdNome("TE", "Teramo"), new IdNome("TN", "Trento"),
            new IdNome("TO", "Torino"), new IdNome("TP", "Trapani"), new IdNome("TR", "Terni"), new IdNome("TS", "Trieste"),
            new IdNome("TV", "Treviso"), new IdNome("UD", "Udine"), new IdNome("VA", "Varese"), new IdNome("VB", "Verbano-Cusio-Ossola"),
            new IdNome("VC", "Vercelli"), new IdNome("VE", "Venezia"), new IdNome("VI", "Vicenza"), new IdNome("VR", "Verona"),
            new IdNome("VS", "Medio Campidano"), new IdNome("VT", "Viterbo"), new IdNome("VV", "Vibo Valentia"), new IdNome("EE", "Estero"),
        };

        public override IdNome[] List => _list;
    }
}
