/*
 * Describes one road element through getters that each return one value by out parameter. Codes
 * and flags come back as raw ints or strings.
 */
namespace MeldaNia.COM
{
    using System.Runtime.InteropServices;

    [ComImportAttribute()]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    [GuidAttribute("F218B40B-CB13-4e33-A382-70A097792DCF")]
    public interface IComRoadElement
    {
       void GetFormOfWay(out int formOfWay);
       void GetAttributes(out int attributes);
       /// <summary>
       /// IsPlural and IsPedestrian return an int rather than a bool.
       /// </summary>
       void IsPlural(out int isPlural);
       void GetPluralType(out int pluralType);
       void GetRoadName(out string roadName);
       void GetRouteName(out string routeName);
       void GetSpeedLimit(out int speedLimit);
       void GetAverageSpeed(out int averageSpeed);
       void GetNumberOfLanes(out int number);
       void IsPedestrian(out int isPedestrian);
    }
}
