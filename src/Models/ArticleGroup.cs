/*
 * Row shape for article groups read from the ARTIKELGROUP table.
 */
namespace EdTax.Models;

public class ArticleGroup
{
    public int Id { get; set; }
    public string Name { get; set; }
}
