// Stand-in for the host application's data library (namespace DentalData): the polygon selection that
// the host hands a scanner, and that the scanner base serializes as XML.
namespace DentalData
{
    public class PolygonSelectionGroup
    {
    }
}
