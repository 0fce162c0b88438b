/*
 * Immutable tax-system option; every Id except -1 is shown in bold.
 */
using Avalonia.Media;

namespace EdTax.Models;

public class TaxSystem
{
    public int Id { get; init; }
    public string Name { get; init; }
    public int TaxNumber { get; init; }
    
    public FontWeight FontWeight => Id != -1 ?  FontWeight.Bold : FontWeight.Normal;
}
