// Stand-in for Syncfusion's licensing (paid, not used here): the licence call the app makes, accepted unchecked.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
