/*
 * Declares two enumerations: calendar spans from day up to year, and ten kinds of measured
 * quantity.
 */
namespace PriraLor.Core;

public enum CalendarScope { Day, Week, Month, Year }

public enum UnitKind { Length, Mass, Area, Volume, Temperature, Speed, Data, Energy, Pressure, Angle }
