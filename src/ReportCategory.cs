/// <summary>
/// The report section a configured item is listed under, in the order of the PDF's sections.
/// </summary>
public enum ReportCategory
{
    Wall,
    Floor,
    Ceiling,
    Coating,
    Furniture
}
