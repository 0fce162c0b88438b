/*
 * VAT option row whose display name and weight depend on Id.
 */
using Avalonia.Media;

namespace EdTax.Models;

public class NdsType
{
    public int Id { get; set; }
    public string Name { get; set; }
    public double NDS { get; set; }
    public string VatCode { get; set; }

    /// <summary>
    /// Any Id but -1 appends the VAT code in angle brackets.
    /// </summary>
    public string ViewName => Id != -1 ? Name + " <" + VatCode + ">" : Name;
    public FontWeight FontWeight => Id != -1 ?  FontWeight.Bold : FontWeight.Normal;
}
