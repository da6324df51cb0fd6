/*
 * Names the daily timetable events, numbered from zero in listed order.
 */
namespace SalaahTimes.AppCode.Enums
{
    public enum EventTypes
    {
        Sehri = 0,
        Fajr,
        Sunrise,
        Eid,
        Zohar,
        Asar,
        Magrib,
        Esha
    }
}
