 /*
  * Countries with numeric codes; each Description holds a localized display name, read through
  * reflection, not by ToString.
  */
 using System.ComponentModel;

namespace zaltelin.Payments.PePUDP.Enums
{
    public enum Country
    {
        [Description("Arabia Saudyjska")]
        SaudiArabia = 682,
        [Description("Polska")]
        Poland = 616,
        [Description("Niemcy")]
        Germany = 276,
    }

}
