// Stand-in for the FatturaElettronica package (not served here): the main FatturaPA checks, on FluentValidation as the package does.
using FluentValidation;
using FatturaElettronica.Ordinaria;
using FatturaElettronica.Ordinaria.BodyElements;

namespace FatturaElettronica.Validators
{
    /// <summary>
    /// Checks only a few header and body fields; the FatturaElettronica package's own validator
    /// enforces many more FatturaPA rules, so a document passing here may fail there.
    /// </summary>
    public class FatturaOrdinariaValidator : AbstractValidator<FatturaOrdinaria>
    {
        public FatturaOrdinariaValidator()
        {
            RuleFor(x => x.FatturaElettronicaHeader.DatiTrasmissione.ProgressivoInvio).NotEmpty();
            RuleFor(x => x.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdPaese).NotEmpty().Length(2);
            RuleFor(x => x.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.IdFiscaleIVA.IdCodice).NotEmpty();
            RuleFor(x => x.FatturaElettronicaHeader.CedentePrestatore.DatiAnagrafici.Anagrafica.Denominazione).NotEmpty();
            RuleFor(x => x.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici.Anagrafica.Denominazione).NotEmpty();
            RuleFor(x => x.FatturaElettronicaHeader.CessionarioCommittente.DatiAnagrafici)
                .Must(o => !string.IsNullOrEmpty(o.IdFiscaleIVA?.IdCodice) || !string.IsNullOrEmpty(o.CodiceFiscale))
                .WithMessage("Indicare la partita IVA o il codice fiscale del cessionario/committente");
            RuleFor(x => x.FatturaElettronicaBody).NotEmpty();
            RuleForEach(x => x.FatturaElettronicaBody).SetValidator(new BodyValidator());
        }
    }

    public class BodyValidator : AbstractValidator<FatturaElettronicaBody>
    {
        public BodyValidator()
        {
            RuleFor(x => x.DatiGenerali.DatiGeneraliDocumento.TipoDocumento).NotEmpty();
            RuleFor(x => x.DatiGenerali.DatiGeneraliDocumento.Numero).NotEmpty();
            RuleFor(x => x.DatiBeniServizi.DettaglioLinee).NotEmpty();
            RuleFor(x => x.DatiBeniServizi.DatiRiepilogo).NotEmpty();
        }
    }
}
