/*
 * Wraps a content control together with the form processor that reads it; FieldText stores nothing
 * and calls the processor's GetFieldText again on every access.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace EvmeDex.Platform.FormProc.OpenXml
{
    public class DocxConverterField : IConverterField
    {
        DocxBaseFormProc _formProc;

        public DocxConverterField(SdtElement control, DocxBaseFormProc formProc)
        {
            Control = control;
            _formProc = formProc;
        }

        public SdtElement Control { get; }

        public string FieldText
        {
            get
            {
                _formProc.GetFieldText(Control, out string fieldText);
                return fieldText;
            }
        }
    }
}
