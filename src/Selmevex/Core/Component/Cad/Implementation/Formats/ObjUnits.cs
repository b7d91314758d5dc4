/*
 * Enumerates length units, numbered from zero for micrometers upward in declaration order.
 */
namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public enum ObjUnits
  {
    MICROMETERS = 0,
    MILLIMETERS,
    CENTIMETERS,
    DECIMETERS,
    METERS,
    KILOMETERS,
    MILS,
    INCHES,
    FEET,
    YARDS,
    MILES,
    POINTS,
    PICAS
  };
}
