// Stand-in for the native attribution plug-in that reads the device's advertising ID. There is no
// device here, so it reports the all-zero ID that a device with ad tracking limited reports.
public static class AttributionID
{
    public static string GetAdId()
    {
        return "00000000-0000-0000-0000-000000000000";
    }
}
